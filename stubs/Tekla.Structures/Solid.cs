// Stand-in of the host program's API (Tekla.Structures), not the real assembly: only the members
// that the plug-ins call. A solid is a prism of plan regions, each an outer contour followed by
// its holes in global x, y, between global Z bottom and top.
using System;
using System.Collections;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    /// <summary>
    /// Answers in the work plane that was current when the part's GetSolid() was called.
    /// </summary>
    public class Solid
    {
        public enum SolidCreationTypeEnum
        {
            NORMAL
        }

        private const double Epsilon = 1e-9;
        private readonly double[][][][] regions;
        private readonly double bottom, top;
        private readonly TransformationPlane plane;

        internal Solid(double[][][][] regions, double bottom, double top, TransformationPlane plane)
        {
            this.regions = regions;
            this.bottom = bottom;
            this.top = top;
            this.plane = plane;
            var box = new AABB();
            foreach (double[][] contour in Contours())
            {
                foreach (double[] xy in contour)
                {
                    box += plane.ToLocal(new Point(xy[0], xy[1], bottom));
                    box += plane.ToLocal(new Point(xy[0], xy[1], top));
                }
            }
            MinimumPoint = box.MinPoint;
            MaximumPoint = box.MaxPoint;
        }

        public Point MinimumPoint { get; private set; }
        public Point MaximumPoint { get; private set; }

        /// <summary>
        /// Cuts the solid with the plane through the three points. Returns null when the plane
        /// misses it, else an enumerator of loops, each an ArrayList of contours (the outer one
        /// first), each an ArrayList of Point.
        /// </summary>
        public IEnumerator IntersectAllFaces(Point point1, Point point2, Point point3)
        {
            Point origin = plane.ToGlobal(point1);
            Vector normal = new Vector(plane.ToGlobal(point2) - origin).Cross(new Vector(plane.ToGlobal(point3) - origin)).GetNormal();
            ArrayList loops;
            if (Math.Abs(normal.Z) > 1 - Epsilon)
            {
                loops = SectionAcross(origin.Z, normal.Z);
            }
            else if (Math.Abs(normal.Z) < Epsilon)
            {
                loops = SectionAlong(origin, normal);
            }
            else
            {
                throw new NotSupportedException("The stand-in cuts its prisms only across or along them.");
            }
            return loops.Count > 0 ? loops.GetEnumerator() : null;
        }

        /// <summary>
        /// The regions at the given height, each outer contour counter-clockwise and each hole
        /// clockwise about the plane's normal.
        /// </summary>
        private ArrayList SectionAcross(double height, double normalZ)
        {
            var loops = new ArrayList();
            if (height < bottom || height > top) { return loops; }

            foreach (double[][][] region in regions)
            {
                var loop = new ArrayList();
                for (int i = 0; i < region.Length; i++)
                {
                    var contour = new ArrayList();
                    double signedArea = 0;
                    double[] previous = region[i][region[i].Length - 1];
                    foreach (double[] xy in region[i])
                    {
                        signedArea += previous[0] * xy[1] - xy[0] * previous[1];
                        contour.Add(plane.ToLocal(new Point(xy[0], xy[1], height)));
                        previous = xy;
                    }
                    if (signedArea * normalZ > 0 != (i == 0))
                    {
                        contour.Reverse();
                    }
                    loop.Add(contour);
                }
                loops.Add(loop);
            }
            return loops;
        }

        /// <summary>
        /// For each stretch where the vertical plane's trace runs inside the regions, the
        /// rectangle of that stretch from bottom to top.
        /// </summary>
        private ArrayList SectionAlong(Point origin, Vector normal)
        {
            var crossings = new List<double>();
            foreach (double[][] contour in Contours())
            {
                double[] previous = contour[contour.Length - 1];
                foreach (double[] xy in contour)
                {
                    double previousSide = normal.X * (previous[0] - origin.X) + normal.Y * (previous[1] - origin.Y);
                    double side = normal.X * (xy[0] - origin.X) + normal.Y * (xy[1] - origin.Y);
                    if (previousSide > 0 != side > 0)
                    {
                        double t = previousSide / (previousSide - side);
                        double x = previous[0] + t * (xy[0] - previous[0]) - origin.X;
                        double y = previous[1] + t * (xy[1] - previous[1]) - origin.Y;
                        crossings.Add(-normal.Y * x + normal.X * y);
                    }
                    previous = xy;
                }
            }
            crossings.Sort();

            var loops = new ArrayList();
            for (int i = 0; i + 1 < crossings.Count; i += 2)
            {
                var contour = new ArrayList();
                foreach (var corner in new[] { new[] { crossings[i], bottom }, new[] { crossings[i + 1], bottom }, new[] { crossings[i + 1], top }, new[] { crossings[i], top } })
                {
                    contour.Add(plane.ToLocal(new Point(origin.X - normal.Y * corner[0], origin.Y + normal.X * corner[0], corner[1])));
                }
                loops.Add(new ArrayList { contour });
            }
            return loops;
        }

        private IEnumerable<double[][]> Contours()
        {
            foreach (double[][][] region in regions)
            {
                foreach (double[][] contour in region)
                {
                    yield return contour;
                }
            }
        }
    }
}
