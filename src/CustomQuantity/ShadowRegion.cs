using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace CustomQuantity
{
    /// <summary>
    /// The section of a part in the XY plane of the current work plane: one area polygon for each
    /// loop, an exterior contour with its holes.
    /// </summary>
    public class ShadowRegion
    {
        public ShadowRegion()
        {
            AreaPolygons = new List<AreaPolygon>();
        }

        public List<AreaPolygon> AreaPolygons { get; private set; }

        /// <summary>
        /// The exterior areas less their holes, whatever the contours' orientation.
        /// </summary>
        public double GetArea()
        {
            double result = 0;
            foreach (var areaPolygon in AreaPolygons)
            {
                result += Math.Abs(Polygon.SignedArea(areaPolygon.ExteriorContour.Vertices));
                foreach (var contour in areaPolygon.InteriorContours)
                {
                    result -= Math.Abs(Polygon.SignedArea(contour.Vertices));
                }
            }
            return result * 0.5;
        }

        /// <summary>
        /// The convex hull of every exterior contour, clockwise and without collinear vertices.
        /// </summary>
        public Polygon GetConvexHull()
        {
            var points = new List<Point>();
            foreach (var areaPolygon in AreaPolygons)
            {
                points.AddRange(areaPolygon.ExteriorContour.Vertices);
            }
            points.Sort((first, second) => first.X != second.X ? first.X.CompareTo(second.X) : first.Y.CompareTo(second.Y));

            // The lower chain from left to right, then the upper one back, counter-clockwise. A
            // vertex that does not stand out beyond the tolerance is dropped.
            var hull = new List<Point>();
            for (int pass = 0; pass < 2; pass++)
            {
                int chainStart = hull.Count;
                foreach (Point point in points)
                {
                    while (hull.Count >= chainStart + 2 &&
                           Polygon.Cross(hull[hull.Count - 2], point, hull[hull.Count - 1]) >= -Polygon.Tolerance * Polygon.Distance(hull[hull.Count - 2], point))
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(point);
                }
                hull.RemoveAt(hull.Count - 1);
                points.Reverse();
            }
            hull.Reverse();
            return new Polygon(hull);
        }

        public class AreaPolygon
        {
            public AreaPolygon()
            {
                InteriorContours = new List<Contour>();
            }

            public Contour ExteriorContour { get; set; }
            public List<Contour> InteriorContours { get; private set; }
        }

        public class Contour
        {
            public Contour()
            {
                Vertices = new List<Point>();
            }

            public List<Point> Vertices { get; private set; }
        }
    }
}
