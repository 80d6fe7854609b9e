/*
 * Measures a hollow-core cast unit by switching the model work plane to a slab-aligned system and
 * slicing part solids with planes into polygon regions. Areas, opening and recess perimeters,
 * sawing lengths and insulation-removal length are then derived from those polygons and their
 * convex hull. CalculateAllQuantities is the only public method and fills the read-only
 * properties; an instance keeps one result set, overwritten on each call. The work plane is
 * restored afterward even if a step throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CustomQuantity;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Polygon = CustomQuantity.Polygon;

namespace HollowCoreQuantities
{
    public class HollowCoreQuantityCalculator
    {
        /// <summary>
        /// Serves two roles: a distance allowance when comparing coordinates, and in
        /// CalculateSawings a threshold on unit-vector components, where 0.5 marks edges more than
        /// 30 degrees off the X axis.
        /// </summary>
        private const double DimensionTolerance = 0.5; //all dimensions on the drawings seem to be made in nice round numbers :)
        /// <summary>
        /// Needed only for its work plane handler, which this class changes and restores during a
        /// calculation.
        /// </summary>
        private readonly Model Model;

        public HollowCoreQuantityCalculator(Model model)
        {
            Model = model;
        }

        /// <summary>
        /// Combined X extent of all concrete parts times the main part's Y extent; openings are not
        /// subtracted.
        /// </summary>
        public double GrossArea { get; private set; }
        public double NetArea { get; private set; }
        public double PerimeterOfOpenings { get; private set; }
        public double PerimeterOfRecesses { get; private set; }
        public double LengthOfSideSawing { get; private set; }
        public double LengthOfEndSawing { get; private set; }
        public double LengthOfInsulationRemovals { get; private set; }
        public int NumberOfEndSawings { get; private set; }

        /// <summary>
        /// Order matters here. The work plane must be set before any solid is read, because every
        /// GetSolid and slice plane afterward is in that plane. The level from
        /// GetSlabOriginalWidthAndSlicingZ then decides where the main shadow is cut.
        /// </summary>
        public void CalculateAllQuantities(Assembly castUnit)
        {
            //get the part
            var castUnitMainPart = castUnit.GetMainPart() as Part;
            // Clearing before the null check means a reused instance never reports stale values
            // when the main part is not a Part.
            ClearAllQuantities();

            if (castUnitMainPart != null)
            {
                //save the current work plane
                var savedWorkPlane = Model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
                Model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(GetHollowCoreSlabCoordinateSystem(castUnitMainPart)));
                try
                {
                    List<Part> parts; List<Part> insulations;
                    CollectCastUnitParts(castUnit, castUnitMainPart, out parts, out insulations);
                
                    //slice the main part and get the original width and the slicing level
                    double minY, maxY;
                    double sliceLevelZ = GetSlabOriginalWidthAndSlicingZ(castUnitMainPart, out minY, out maxY);

                    //calculate the gross area
                    var extrema = GetSlabExtrema(parts);
                    // For example, an X span of 6000 and a main-part Y span of 1200 give a gross
                    // area of 7 200 000 square units.
                    var width = extrema.MaxPoint.X - extrema.MinPoint.X;
                    GrossArea = width * (maxY - minY);
                
                    //slice the tendon-cut part and get a hold of the notches and openings
                    var tendonCutsShadow = GetShadowRegionBySlicingPart(castUnitMainPart, sliceLevelZ);
                    if (tendonCutsShadow != null)
                    {
                        //calculate the net area
                        var outerConvexHull = tendonCutsShadow.GetConvexHull();
                        // With several separate area polygons, the hull of all of them stands in
                        // for the outer edge. With only one, its own exterior contour is used,
                        // which stays concave where notches are cut.
                        var outerContour = tendonCutsShadow.AreaPolygons.Count > 1 
                            ? outerConvexHull 
                            : new Polygon(tendonCutsShadow.AreaPolygons[0].ExteriorContour.Vertices);
                        NetArea = tendonCutsShadow.GetArea();

                        //calculate the perimeter of openings
                        PerimeterOfOpenings = 0;
                        PerimeterOfOpenings += CalculatePerimeterOfExteriorOpenings(outerContour, outerConvexHull);
                        PerimeterOfOpenings += CalculatePerimeterOfInteriorOpenings(tendonCutsShadow);

                        //calculate the perimeter of recesses
                        PerimeterOfRecesses = CalculatePerimeterOfRecesses(castUnitMainPart, extrema.MinPoint.Z, extrema.MaxPoint.Z, outerConvexHull);
                    
                        //calculate the sawings
                        CalculateSawings(minY, maxY, outerContour);

                        LengthOfInsulationRemovals = CalculateLengthOfInsulationRemovals(insulations, outerConvexHull);
                    }
                }
                finally
                {
                    //restore the original work plane
                    Model.GetWorkPlaneHandler().SetCurrentTransformationPlane(savedWorkPlane);
                }
            }
        }

        private void ClearAllQuantities()
        {
            GrossArea = 0;
            NetArea = 0;
            PerimeterOfOpenings = 0;
            PerimeterOfRecesses = 0;
            LengthOfEndSawing = 0;
            LengthOfSideSawing = 0;
            LengthOfInsulationRemovals = 0;
            NumberOfEndSawings = 0;
        }

        /// <summary>
        /// Slices each insulation part at its mid height and trims each outline edge to the slab
        /// hull. The trimmed length is added only for segments that IsConvexEdge does not report as
        /// lying on the hull, so only edges crossing the slab interior count.
        /// </summary>
        private double CalculateLengthOfInsulationRemovals(List<Part> insulations, Polygon convexHull)
        {
            double result = 0;
            Point starting = null, ending = null;
            foreach (Part insulation in insulations)
            {
                var solid = insulation.GetSolid();
                var extentShadow = GetShadowRegionBySlicingPart(insulation, (solid.MinimumPoint.Z + solid.MaximumPoint.Z) * 0.5);
                if (extentShadow != null)
                {
                    foreach (var areaPolygon in extentShadow.AreaPolygons)
                    {
                        var contour = areaPolygon.ExteriorContour;
                        // Starting from the last vertex makes the first step cover the closing
                        // edge from the last vertex back to the first.
                        Point extContourCurrPt = contour.Vertices[contour.Vertices.Count - 1];
                        foreach (Point extContourNewPt in contour.Vertices)
                        {
                            convexHull.TrimLineByConvexHull(extContourCurrPt, extContourNewPt, ref starting, ref ending);
                            if (starting != null && ending != null && !convexHull.IsConvexEdge(starting, ending))
                            {
                                Vector sawingVector = new Vector(ending - starting);
                                result += Math.Sqrt(sawingVector.Dot(sawingVector));
                            }
                            extContourCurrPt = extContourNewPt;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Classifies each outer-contour edge that IsConvexEdge accepts. For example, an edge from
        /// (0,0) to (300,600) has length about 670.8, normalized Y about 0.894 and dx 300, so it
        /// adds one end sawing. An edge from (0,0) to (0,1200) has dx 0 and adds nothing. An edge
        /// from (0,100) to (5000,100) is a side sawing unless Y 100 lies within 0.5 of minY or
        /// maxY.
        /// </summary>
        private void CalculateSawings(double minimumY, double maximumY, Polygon polygon)
        {
            NumberOfEndSawings = 0;
            LengthOfEndSawing = LengthOfSideSawing = 0;
            Point first = polygon.Vertices[polygon.Vertices.Count - 1];
            foreach (Point second in polygon.Vertices)
            {
                Vector vector = new Vector(second - first);
                if (polygon.IsConvexEdge(first, second))
                {
                    var length = Math.Sqrt(vector.Dot(vector));
                    // dx is kept before Normalize rescales the vector in place, so its tolerance
                    // test stays in length units while vector.Y below is a unit component.
                    double dx = vector.X;
                    vector.Normalize();
                    if (Math.Abs(vector.Y) > DimensionTolerance)
                    {
                        if (Math.Abs(dx) > DimensionTolerance)
                        {
                            LengthOfEndSawing += length;
                            NumberOfEndSawings += 1;
                        }
                    }
                    else
                    {
                        // The edge's midpoint is tested against the full-width edges. An edge
                        // sitting on the original minY or maxY line is the uncut slab side.
                        if (Math.Abs((first.Y + second.Y) * 0.5 - minimumY) > DimensionTolerance && 
                            Math.Abs((first.Y + second.Y) * 0.5 - maximumY) > DimensionTolerance)
                        {
                            LengthOfSideSawing += length;
                        }
                    }
                }
                first = second;
            }
        }
        
        /// <summary>
        /// Handles only Boolean children whose operative solid starts more than 0.5 above the
        /// slab's lowest Z, leaving full-depth cuts to the opening figures. Each one is sliced just
        /// under the highest Z, and the parts of its outline inside the hull are summed. Where the
        /// outline leaves the hull and later re-enters, the path along the hull between the exit
        /// and entry points is added.
        /// </summary>
        private double CalculatePerimeterOfRecesses(Part mainPart, double minZ, double maxZ, Polygon convexHull)
        {
            double result = 0;
            ModelObjectEnumerator children = mainPart.GetChildren();
            Point edgeStarting = null, edgeEnding = null;
            foreach (var child in children)
            {
                if (child is BooleanPart)
                {
                    var operativePart = ((BooleanPart) child).OperativePart;
                    Solid solid = operativePart.GetSolid();
                    if (solid.MinimumPoint.Z > minZ + DimensionTolerance)
                    {
                        ShadowRegion recessShadow = GetShadowRegionBySlicingPart(operativePart, maxZ - DimensionTolerance);
                        if (recessShadow != null && recessShadow.AreaPolygons.Count > 0)
                        {
                            // Only the first area polygon's exterior is measured; other polygons
                            // or holes in the recess slice are not counted.
                            var contour = recessShadow.AreaPolygons[0].ExteriorContour;
                            Point recessContourCurrPt = contour.Vertices[contour.Vertices.Count-1];
                            Point recessContourCurrDetourPt = null;
                            foreach (Point recessContourNextPt in contour.Vertices)
                            {
                                if (convexHull.TrimLineByConvexHull(recessContourCurrPt, recessContourNextPt, ref edgeStarting, ref edgeEnding) &&
                                    edgeStarting != null && edgeEnding != null)
                                {
                                    // The edge was clipped at its start, so the outline re-enters
                                    // the hull here; a pending exit point is joined to this entry
                                    // along the hull.
                                    if (edgeStarting != recessContourCurrPt)
                                    {
                                        if (recessContourCurrDetourPt != null)
                                        {
                                            //add the perimeter of the detour
                                            List<Point> detourPoints = null;
                                            result += convexHull.GetPerimeterAlongConvexHull(recessContourCurrDetourPt, edgeStarting, ref detourPoints);
                                            recessContourCurrDetourPt = null;
                                        }
                                    }
                                    if (edgeEnding != recessContourNextPt)
                                    {
                                        // The edge was clipped at its end, so the outline leaves
                                        // the hull here; this exit point waits for the next
                                        // re-entry.
                                        recessContourCurrDetourPt = edgeEnding;
                                    }
                                }
                                // The trim sets edgeStarting and edgeEnding to null when no
                                // part of the edge lies inside the hull.
                                if (edgeStarting != null && edgeEnding != null)
                                {
                                    //add the length of the trimmed edge
                                    Vector edgeVector = new Vector(edgeEnding - edgeStarting);
                                    result += Math.Sqrt(edgeVector.Dot(edgeVector));
                                }
                                recessContourCurrPt = recessContourNextPt;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Interior contours are holes lying fully inside the slice, so each one's whole perimeter
        /// counts.
        /// </summary>
        private double CalculatePerimeterOfInteriorOpenings(ShadowRegion shadow)
        {
            double result = 0; 
            foreach (var areaPolygon in shadow.AreaPolygons)
            {
                foreach (var contour in areaPolygon.InteriorContours)
                {
                    var polygon = new Polygon(contour.Vertices);
                    result += polygon.PerimeterLength();
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the outer contour starting at the edge index from GetIndexOfFirstConvexEdge and
        /// adds the length of each edge that is off the hull. When the walk returns to the hull, it
        /// adds the hull path from where the detour began. For example, a 100 deep by 200 wide
        /// notch adds 100+200+100, plus the 200 hull span if that call returns the straight path,
        /// giving 600.
        /// </summary>
        private double CalculatePerimeterOfExteriorOpenings(Polygon exteriorContour, Polygon convexHull)
        {
            int firstEdge = exteriorContour.GetIndexOfFirstConvexEdge();
            if (firstEdge < 0)
            {
                return 0;
            }
            
            // The vertex before firstEdge, wrapping to the last vertex when firstEdge is 0, so the
            // first step covers the edge that ends at firstEdge.
            Point contourCurrPt = exteriorContour.Vertices[firstEdge > 0 ? firstEdge-1 : exteriorContour.Vertices.Count-1];
            Point contourDetourPt = null;
            double result = 0;
            List<Point> detourPoints = null;
            for (int i = firstEdge; i < firstEdge + exteriorContour.Vertices.Count + 1; i++)
            {
                //to stop looping on the first edge plus one which is practically the same since the first edge can be the first item
                Point nextpt = exteriorContour.Vertices[i % exteriorContour.Vertices.Count];
                if (!convexHull.IsConvexEdge(contourCurrPt, nextpt))
                {
                    Vector sawingVect = new Vector(nextpt - contourCurrPt);
                    result += Math.Sqrt(sawingVect.Dot(sawingVect));
                    if (contourDetourPt == null)
                    {
                        contourDetourPt = contourCurrPt;
                    }
                }
                else if (contourDetourPt != null)
                {
                    result += convexHull.GetPerimeterAlongConvexHull(contourDetourPt, contourCurrPt, ref detourPoints);
                    contourDetourPt = null;
                }
                contourCurrPt = nextpt;
            }
            return result;
        }

        /// <summary>
        /// minY and maxY come from the solid's bounding box and give the original width. The solid
        /// is then cut with the plane X = middle of its X extent, looking for an edge with dy
        /// within 0.5 that lies within 0.5 of maxY. That edge's mid-height becomes the slicing
        /// level. If no such edge is found, the level is 0.5 above the solid's lowest Z.
        /// </summary>
        private double GetSlabOriginalWidthAndSlicingZ(Part mainPart, out double minY, out double maxY)
        {
            Solid solid = mainPart.GetSolid(Solid.SolidCreationTypeEnum.NORMAL);
            minY = solid.MinimumPoint.Y;
            maxY = solid.MaximumPoint.Y;
            double middleOfWidth = (solid.MaximumPoint.X + solid.MinimumPoint.X) * 0.5;
            IEnumerator loopEnumerator = solid.IntersectAllFaces(new Point(middleOfWidth, 0, 0), new Point(middleOfWidth, 1000, 0), new Point(middleOfWidth, 0, 1000));
            while (loopEnumerator.MoveNext())
            {
                IEnumerator contourEnumerator = ((ArrayList) loopEnumerator.Current).GetEnumerator();
                while (contourEnumerator.MoveNext())
                {
                    ArrayList faceContour = (contourEnumerator.Current as ArrayList);
                    Point startPoint = (Point) faceContour[faceContour.Count - 1];
                    foreach (Point currentPoint in faceContour)
                    {
                        double dy = currentPoint.Y - startPoint.Y;
                        if (Math.Abs(dy) < DimensionTolerance)
                        {
                            if (Math.Abs(currentPoint.Y - maxY) < DimensionTolerance)
                            {
                                // Returns on the first match; for example, an edge from Z 20 to Z
                                // 180 gives 100.
                                return (currentPoint.Z + startPoint.Z) * 0.5;
                            }
                        }
                        startPoint = currentPoint;
                    }
                }
            }
            return solid.MinimumPoint.Z + DimensionTolerance;
        }

        /// <summary>
        /// Cuts the solid with the plane Z = sliceLevelZ. Each loop becomes one area polygon, with
        /// its first contour as the exterior and any further contours as holes. Returns null only
        /// when the intersection gives no enumerator; with no loops, the region is returned empty.
        /// </summary>
        private ShadowRegion GetShadowRegionBySlicingPart(Part part, double sliceLevelZ)
        {
            Solid solid = part.GetSolid();
            IEnumerator loopEnumerator = solid.IntersectAllFaces(new Point(0, 0, sliceLevelZ), new Point(1000, 0, sliceLevelZ), new Point(0, 1000, sliceLevelZ));
            if (loopEnumerator == null)
            {
                return null;
            }

            var shadow = new ShadowRegion(); 
            while (loopEnumerator.MoveNext())
            {
                IEnumerator contourEnumerator = ((ArrayList)loopEnumerator.Current).GetEnumerator();
                var areaPolygon = new ShadowRegion.AreaPolygon();
                shadow.AreaPolygons.Add(areaPolygon);
                while (contourEnumerator.MoveNext())
                {
                    ArrayList faceContour = (contourEnumerator.Current as ArrayList);
                    var contour = new ShadowRegion.Contour();
                    foreach (Point point in faceContour)
                    {
                        contour.Vertices.Add(point);
                    }
                    contour.Vertices.Reverse();
                    if (areaPolygon.ExteriorContour == null)
                        areaPolygon.ExteriorContour = contour;
                    else
                        areaPolygon.InteriorContours.Add(contour);
                }
            }
            return shadow;
        }
        
        /// <summary>
        /// Grows a box by the bounding-box corners of every part's solid, giving their combined
        /// extent in the current work plane.
        /// </summary>
        private AABB GetSlabExtrema(List<Part> parts)
        {
            var result = new AABB();
            foreach (var part in parts)
            {
                Solid solid = part.GetSolid();
                result += solid.MinimumPoint;
                result += solid.MaximumPoint;
            }
            return result;
        }
        
        /// <summary>
        /// The main part always comes first in parts. A secondary whose MATERIAL_TYPE starts with
        /// CONCRETE is added to parts. One starting with MISC becomes insulation if its
        /// MATERIAL.PLATE_DENSITY reads above 0 and below 150. Any other secondary, or one whose
        /// property cannot be read, is ignored.
        /// </summary>
        private void CollectCastUnitParts(Assembly castUnit, Part mainPart, out List<Part> parts, out List<Part> insulations)
        {
            parts = new List<Part>();
            insulations = new List<Part>();
            parts.Add(mainPart);
            var secondaries = castUnit.GetSecondaries();
            foreach (Part secondary in secondaries)
            {
                string materialType = string.Empty;
                var density = 0d;
                if (secondary.GetReportProperty("MATERIAL_TYPE", ref materialType))
                {
                    if (materialType.StartsWith("CONCRETE"))
                    {
                        parts.Add(secondary);
                    }
                    else if (materialType.StartsWith("MISC"))
                    {
                        if (secondary.GetReportProperty("MATERIAL.PLATE_DENSITY", ref density))
                        {
                            if (density > 0 && density < 150)
                            {
                                insulations.Add(secondary);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the part's origin and X axis and takes the negated normal of its XY plane as the
        /// new Y axis; the factor 1000 affects length only. The local Z, X cross Y, then points
        /// along the part's Y axis when the part axes are perpendicular, so constant-Z slices cut
        /// across that direction.
        /// </summary>
        private CoordinateSystem GetHollowCoreSlabCoordinateSystem(Part mainPart)
        {
            CoordinateSystem partCoord = mainPart.GetCoordinateSystem();
            Point originOnTop = partCoord.Origin;
            Vector unitX = partCoord.AxisX;
            Vector unitY = partCoord.AxisY;
            Vector viewPlaneNormal = 1000.0 * (unitX.Cross(unitY).GetNormal());
            return new CoordinateSystem(originOnTop, unitX, -1.0 * viewPlaneNormal);
        }
    }

}
