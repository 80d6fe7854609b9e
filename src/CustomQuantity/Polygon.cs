using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace CustomQuantity
{
    /// <summary>
    /// A closed polygon in the XY plane of the current work plane. Z is ignored, and a point closer
    /// than the tolerance to a line counts as lying on it.
    /// </summary>
    public class Polygon
    {
        /// <summary>
        /// In model units, as the calculator's own tolerance.
        /// </summary>
        internal const double Tolerance = 0.5;

        public Polygon(IEnumerable<Point> vertices)
        {
            Vertices = new List<Point>(vertices);
        }

        public List<Point> Vertices { get; private set; }

        public double PerimeterLength()
        {
            double result = 0;
            Point previous = Vertices[Vertices.Count - 1];
            foreach (Point current in Vertices)
            {
                result += Distance(previous, current);
                previous = current;
            }
            return result;
        }

        /// <summary>
        /// True when no vertex lies farther than the tolerance on each side of the line through
        /// start and end, so the edge lies on this polygon's convex hull.
        /// </summary>
        public bool IsConvexEdge(Point start, Point end)
        {
            double tolerance = Tolerance * Distance(start, end);
            bool left = false, right = false;
            foreach (Point vertex in Vertices)
            {
                double side = Cross(start, end, vertex);
                left |= side > tolerance;
                right |= side < -tolerance;
            }
            return !(left && right);
        }

        /// <summary>
        /// The least i whose edge from the previous vertex to vertex i is convex, or -1.
        /// </summary>
        public int GetIndexOfFirstConvexEdge()
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (IsConvexEdge(Vertices[i > 0 ? i - 1 : Vertices.Count - 1], Vertices[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Clips the segment to this convex polygon, its boundary counting as inside. An end that
        /// lies inside comes back as the same Point object. When nothing remains both refs are
        /// set to null and the result is false.
        /// </summary>
        public bool TrimLineByConvexHull(Point start, Point end, ref Point trimmedStart, ref Point trimmedEnd)
        {
            // The segment is start + t * (end - start). Each edge keeps the t on its inner side.
            double inward = SignedArea(Vertices) > 0 ? 1 : -1;
            double lowest = 0, highest = 1;
            Point previous = Vertices[Vertices.Count - 1];
            foreach (Point current in Vertices)
            {
                double tolerance = Tolerance * Distance(previous, current);
                double startSide = inward * Cross(previous, current, start);
                double endSide = inward * Cross(previous, current, end);
                if (startSide < -tolerance && endSide < -tolerance)
                {
                    lowest = 1;
                    highest = 0;
                }
                else if (startSide < -tolerance)
                {
                    lowest = Math.Max(lowest, Math.Min(1, startSide / (startSide - endSide)));
                }
                else if (endSide < -tolerance)
                {
                    highest = Math.Min(highest, Math.Max(0, startSide / (startSide - endSide)));
                }
                previous = current;
            }

            if (lowest > highest)
            {
                trimmedStart = trimmedEnd = null;
                return false;
            }
            trimmedStart = lowest > 0 ? PointAt(start, end, lowest) : start;
            trimmedEnd = highest < 1 ? PointAt(start, end, highest) : end;
            return true;
        }

        /// <summary>
        /// The length of this convex polygon's boundary from one point on it forward, in vertex
        /// order, to another; points gets the path.
        /// </summary>
        public double GetPerimeterAlongConvexHull(Point from, Point to, ref List<Point> points)
        {
            int fromEdge = GetIndexOfNearestEdge(from);
            int toEdge = GetIndexOfNearestEdge(to);
            points = new List<Point> { from };
            // Edge i runs from vertex i to vertex i + 1. The path goes around unless to lies on
            // the same edge ahead of from.
            if (fromEdge != toEdge || Distance(Vertices[fromEdge], from) > Distance(Vertices[fromEdge], to))
            {
                int i = fromEdge;
                do
                {
                    i = (i + 1) % Vertices.Count;
                    points.Add(Vertices[i]);
                } while (i != toEdge);
            }
            points.Add(to);

            double result = 0;
            for (int i = 1; i < points.Count; i++)
            {
                result += Distance(points[i - 1], points[i]);
            }
            return result;
        }

        #region Helpers

        /// <summary>
        /// Twice the area, positive when the vertices run counter-clockwise.
        /// </summary>
        internal static double SignedArea(List<Point> vertices)
        {
            double result = 0;
            Point previous = vertices[vertices.Count - 1];
            foreach (Point current in vertices)
            {
                result += previous.X * current.Y - current.X * previous.Y;
                previous = current;
            }
            return result;
        }

        /// <summary>
        /// The distance of point to the left of the line from start to end, times the length of
        /// that line.
        /// </summary>
        internal static double Cross(Point start, Point end, Point point)
        {
            return (end.X - start.X) * (point.Y - start.Y) - (end.Y - start.Y) * (point.X - start.X);
        }

        internal static double Distance(Point first, Point second)
        {
            return Math.Sqrt((second.X - first.X) * (second.X - first.X) + (second.Y - first.Y) * (second.Y - first.Y));
        }

        private static Point PointAt(Point start, Point end, double t)
        {
            return new Point(start.X + t * (end.X - start.X), start.Y + t * (end.Y - start.Y), start.Z + t * (end.Z - start.Z));
        }

        private int GetIndexOfNearestEdge(Point point)
        {
            int result = 0;
            double nearest = double.MaxValue;
            for (int i = 0; i < Vertices.Count; i++)
            {
                Point start = Vertices[i], end = Vertices[(i + 1) % Vertices.Count];
                double length = Distance(start, end);
                double t = Math.Max(0, Math.Min(1, ((point.X - start.X) * (end.X - start.X) + (point.Y - start.Y) * (end.Y - start.Y)) / (length * length)));
                double distance = Distance(point, PointAt(start, end, t));
                if (distance < nearest)
                {
                    nearest = distance;
                    result = i;
                }
            }
            return result;
        }

        #endregion
    }
}
