// Stand-in of the host program's API (Tekla.Structures), not the real assembly: only the members
// that the plug-ins call.
using System;

namespace Tekla.Structures.Geometry3d
{
    public class Point
    {
        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// X, Y and Z are properties in this stub, but public fields in Tekla's Point, so code that
        /// passes a coordinate by ref or writes through a struct-like copy compiles against Tekla
        /// but not here.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point operator -(Point first, Point second)
        {
            return new Point(first.X - second.X, first.Y - second.Y, first.Z - second.Z);
        }
    }

    public class Vector : Point
    {
        public Vector(double x, double y, double z) : base(x, y, z)
        {
        }

        public Vector(Point point) : base(point.X, point.Y, point.Z)
        {
        }

        public double Dot(Vector other)
        {
            return X * other.X + Y * other.Y + Z * other.Z;
        }

        public Vector Cross(Vector other)
        {
            return new Vector(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);
        }

        /// <summary>
        /// Returns a unit vector of the same direction and leaves this one as it is.
        /// </summary>
        public Vector GetNormal()
        {
            var normal = new Vector(this);
            normal.Normalize();
            return normal;
        }

        public void Normalize()
        {
            double length = Math.Sqrt(Dot(this));
            X /= length;
            Y /= length;
            Z /= length;
        }

        public static Vector operator *(double factor, Vector vector)
        {
            return new Vector(factor * vector.X, factor * vector.Y, factor * vector.Z);
        }
    }

    public class CoordinateSystem
    {
        public CoordinateSystem(Point origin, Vector axisX, Vector axisY)
        {
            Origin = origin;
            AxisX = axisX;
            AxisY = axisY;
        }

        public Point Origin { get; set; }
        public Vector AxisX { get; set; }
        public Vector AxisY { get; set; }
    }

    /// <summary>
    /// An axis-aligned box. A new box is empty and grows with each point added to it.
    /// </summary>
    public class AABB
    {
        public AABB()
        {
            MinPoint = new Point(double.MaxValue, double.MaxValue, double.MaxValue);
            MaxPoint = new Point(double.MinValue, double.MinValue, double.MinValue);
        }

        public Point MinPoint { get; set; }
        public Point MaxPoint { get; set; }

        public static AABB operator +(AABB box, Point point)
        {
            var result = new AABB();
            result.MinPoint = new Point(Math.Min(box.MinPoint.X, point.X), Math.Min(box.MinPoint.Y, point.Y), Math.Min(box.MinPoint.Z, point.Z));
            result.MaxPoint = new Point(Math.Max(box.MaxPoint.X, point.X), Math.Max(box.MaxPoint.Y, point.Y), Math.Max(box.MaxPoint.Z, point.Z));
            return result;
        }
    }
}
