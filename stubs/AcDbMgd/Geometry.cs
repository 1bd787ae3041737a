// Stand-in for AutoCAD's geometry library (acdbmgd.dll, not available here): the value types that
// the add-in's geometry code converts to and from. Holds only the members called; they compute for real.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>Tolerances for comparing vectors (as an angle, radians) and points (as a distance).</summary>
    public struct Tolerance
    {
        readonly double equalVector, equalPoint;
        public Tolerance(double equalVector, double equalPoint) { this.equalVector = equalVector; this.equalPoint = equalPoint; }
        internal double EqualVector { get { return equalVector; } }
        internal static Tolerance Global { get { return new Tolerance(1e-10, 1e-10); } }
    }

    public struct Vector3d
    {
        readonly double x, y, z;
        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double Z { get { return z; } }

        /// <summary>Angle between the lines of the two vectors, in [0, π/2]; NaN when either is zero.</summary>
        double LineAngle(Vector3d v)
        {
            double cx = y * v.z - z * v.y, cy = z * v.x - x * v.z, cz = x * v.y - y * v.x;
            double cross = Math.Sqrt(cx * cx + cy * cy + cz * cz), dot = Math.Abs(x * v.x + y * v.y + z * v.z);
            return cross == 0 && dot == 0 ? double.NaN : Math.Atan2(cross, dot);
        }

        /// <summary>Same or opposite direction within tolerance.EqualVector (an angle); a zero vector is parallel to nothing.</summary>
        public bool IsParallelTo(Vector3d vector, Tolerance tolerance)
        {
            return LineAngle(vector) <= tolerance.EqualVector;
        }

        /// <summary>At a right angle within the global vector tolerance.</summary>
        public bool IsPerpendicularTo(Vector3d vector)
        {
            return Math.PI / 2 - LineAngle(vector) <= Tolerance.Global.EqualVector;
        }
    }

    public struct Vector2d
    {
        readonly double x, y;
        public Vector2d(double x, double y) { this.x = x; this.y = y; }
        public double X { get { return x; } }
        public double Y { get { return y; } }
    }

    public struct Point2d
    {
        readonly double x, y;
        public Point2d(double x, double y) { this.x = x; this.y = y; }
        public double X { get { return x; } }
        public double Y { get { return y; } }
    }

    public struct Point3d
    {
        readonly double x, y, z;
        public Point3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double Z { get { return z; } }
    }

    /// <summary>4x4 matrix, row-major; a default value is the zero matrix.</summary>
    public struct Matrix3d
    {
        readonly double[] data;
        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16) throw new ArgumentException("A matrix needs 16 values.", "data");
            this.data = (double[])data.Clone();
        }
        public static Matrix3d Identity { get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); } }
        public double get_ElementAt(int row, int column) { return data == null ? 0 : data[row * 4 + column]; }
    }

    public class Plane
    {
        readonly Point3d origin;
        readonly Vector3d normal;
        public Plane(Point3d origin, Vector3d normal) { this.origin = origin; this.normal = normal; }
    }

    public class Point3dCollection
    {
        readonly List<Point3d> items = new List<Point3d>();
        /// <summary>Returns the index of the added point.</summary>
        public int Add(Point3d value) { items.Add(value); return items.Count - 1; }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    using Autodesk.AutoCAD.Geometry;

    /// <summary>Axis-aligned extents; a default value spans the origin alone, and AddPoint grows it.</summary>
    public struct Extents3d
    {
        Point3d min, max;
        public Extents3d(Point3d min, Point3d max) { this.min = min; this.max = max; }
        public Point3d MinPoint { get { return min; } }
        public Point3d MaxPoint { get { return max; } }
        public void AddPoint(Point3d point)
        {
            min = new Point3d(Math.Min(min.X, point.X), Math.Min(min.Y, point.Y), Math.Min(min.Z, point.Z));
            max = new Point3d(Math.Max(max.X, point.X), Math.Max(max.Y, point.Y), Math.Max(max.Z, point.Z));
        }
    }
}
