// Stand-in for Revit's API (the host program, not available here): value and maths types (XYZ, UV,
// Transform, BoundingBoxXYZ, Outline, Plane, Color). Holds only the members the add-in calls; they
// compute for real. Lengths are in feet, angles in radians, as in the host.
using System;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        internal const double Eps = 1e-9;
        readonly double x, y, z;
        public XYZ() { }
        public XYZ(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public static XYZ Zero { get { return new XYZ(); } }
        public static XYZ BasisX { get { return new XYZ(1, 0, 0); } }
        public static XYZ BasisY { get { return new XYZ(0, 1, 0); } }
        public static XYZ BasisZ { get { return new XYZ(0, 0, 1); } }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double Z { get { return z; } }
        public double this[int idx] { get { return idx == 0 ? x : idx == 1 ? y : idx == 2 ? z : throw new ArgumentOutOfRangeException("idx"); } }

        public XYZ Add(XYZ source) { return new XYZ(x + source.x, y + source.y, z + source.z); }
        public XYZ Subtract(XYZ source) { return new XYZ(x - source.x, y - source.y, z - source.z); }
        public XYZ Multiply(double value) { return new XYZ(x * value, y * value, z * value); }
        public XYZ Negate() { return new XYZ(-x, -y, -z); }
        public double DotProduct(XYZ source) { return x * source.x + y * source.y + z * source.z; }
        public XYZ CrossProduct(XYZ s) { return new XYZ(y * s.z - z * s.y, z * s.x - x * s.z, x * s.y - y * s.x); }
        public double GetLength() { return Math.Sqrt(x * x + y * y + z * z); }
        public double DistanceTo(XYZ source) { return Subtract(source).GetLength(); }
        /// <summary>Unit vector; the zero vector stays zero.</summary>
        public XYZ Normalize() { double l = GetLength(); return l < 1e-300 ? new XYZ() : Multiply(1.0 / l); }
        /// <summary>Angle in [0, π].</summary>
        public double AngleTo(XYZ source) { return Math.Atan2(CrossProduct(source).GetLength(), DotProduct(source)); }
        public bool IsAlmostEqualTo(XYZ source) { return IsAlmostEqualTo(source, Eps); }
        /// <summary>Each coordinate differs by at most the tolerance.</summary>
        public bool IsAlmostEqualTo(XYZ source, double tolerance)
        {
            return Math.Abs(x - source.x) <= tolerance && Math.Abs(y - source.y) <= tolerance && Math.Abs(z - source.z) <= tolerance;
        }

        public static XYZ operator +(XYZ a, XYZ b) { return a.Add(b); }
        public static XYZ operator -(XYZ a, XYZ b) { return a.Subtract(b); }
        public static XYZ operator *(XYZ a, double b) { return a.Multiply(b); }
        public static XYZ operator *(double a, XYZ b) { return b.Multiply(a); }
        public static XYZ operator /(XYZ a, double b) { return a.Multiply(1.0 / b); }
    }

    public class UV
    {
        readonly double u, v;
        public UV(double u, double v) { this.u = u; this.v = v; }
        public double U { get { return u; } }
        public double V { get { return v; } }
        public double DistanceTo(UV source) { double du = u - source.u, dv = v - source.v; return Math.Sqrt(du * du + dv * dv); }
        public bool IsAlmostEqualTo(UV source) { return Math.Abs(u - source.u) <= XYZ.Eps && Math.Abs(v - source.v) <= XYZ.Eps; }
    }

    /// <summary>Affine map: point p goes to Origin + p.X*BasisX + p.Y*BasisY + p.Z*BasisZ.</summary>
    public class Transform
    {
        internal Transform(XYZ bx, XYZ by, XYZ bz, XYZ origin) { BasisX = bx; BasisY = by; BasisZ = bz; Origin = origin; }
        public Transform(Transform source) : this(source.BasisX, source.BasisY, source.BasisZ, source.Origin) { }

        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ Origin { get; set; }

        /// <summary>A new identity transform each time (callers modify it).</summary>
        public static Transform Identity { get { return new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, XYZ.Zero); } }

        public static Transform CreateTranslation(XYZ vector)
        {
            return new Transform(XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, vector);
        }

        /// <summary>Right-handed rotation by angle about the axis through origin.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            Func<XYZ, XYZ> rot = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            return new Transform(rot(XYZ.BasisX), rot(XYZ.BasisY), rot(XYZ.BasisZ), origin - rot(origin));
        }

        public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }
        public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }

        public Transform Inverse
        {
            get
            {
                // Rows of the inverse 3x3 are the cross products of the columns over the determinant.
                double det = BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
                if (Math.Abs(det) < 1e-300) throw new InvalidOperationException("Transform is not invertible.");
                XYZ r0 = BasisY.CrossProduct(BasisZ) / det, r1 = BasisZ.CrossProduct(BasisX) / det, r2 = BasisX.CrossProduct(BasisY) / det;
                Transform inv = new Transform(new XYZ(r0.X, r1.X, r2.X), new XYZ(r0.Y, r1.Y, r2.Y), new XYZ(r0.Z, r1.Z, r2.Z), XYZ.Zero);
                inv.Origin = inv.OfVector(Origin).Negate();
                return inv;
            }
        }

        /// <summary>(left * right).OfPoint(p) == left.OfPoint(right.OfPoint(p)).</summary>
        public static Transform operator *(Transform left, Transform right)
        {
            return new Transform(left.OfVector(right.BasisX), left.OfVector(right.BasisY), left.OfVector(right.BasisZ), left.OfPoint(right.Origin));
        }
    }

    public class BoundingBoxXYZ
    {
        public BoundingBoxXYZ() { Min = XYZ.Zero; Max = XYZ.Zero; Transform = Transform.Identity; }
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
        /// <summary>
        /// The setter is internal in this stub, so add-in code cannot assign a transform, unlike
        /// Revit's BoundingBoxXYZ.Transform, which has a public setter.
        /// </summary>
        public Transform Transform { get; internal set; }
    }

    public class Outline : IDisposable
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public XYZ MinimumPoint { get; private set; }
        public XYZ MaximumPoint { get; private set; }
        /// <summary>True when the minimum exceeds the maximum on some axis.</summary>
        public bool IsEmpty { get { return MinimumPoint.X > MaximumPoint.X || MinimumPoint.Y > MaximumPoint.Y || MinimumPoint.Z > MaximumPoint.Z; } }

        public void AddPoint(XYZ point)
        {
            if (IsEmpty) { MinimumPoint = point; MaximumPoint = point; return; }
            MinimumPoint = new XYZ(Math.Min(MinimumPoint.X, point.X), Math.Min(MinimumPoint.Y, point.Y), Math.Min(MinimumPoint.Z, point.Z));
            MaximumPoint = new XYZ(Math.Max(MaximumPoint.X, point.X), Math.Max(MaximumPoint.Y, point.Y), Math.Max(MaximumPoint.Z, point.Z));
        }

        public bool Contains(XYZ point, double tolerance)
        {
            for (int i = 0; i < 3; i++)
                if (point[i] < MinimumPoint[i] - tolerance || point[i] > MaximumPoint[i] + tolerance) return false;
            return !IsEmpty;
        }

        public bool ContainsOtherOutline(Outline other, double tolerance)
        {
            return Contains(other.MinimumPoint, tolerance) && Contains(other.MaximumPoint, tolerance);
        }

        public bool Intersects(Outline other, double tolerance)
        {
            if (IsEmpty || other.IsEmpty) return false;
            for (int i = 0; i < 3; i++)
                if (other.MinimumPoint[i] > MaximumPoint[i] + tolerance || other.MaximumPoint[i] < MinimumPoint[i] - tolerance) return false;
            return true;
        }

        /// <summary>
        /// Dispose has an empty body in this stub, whereas Revit's Outline releases its native
        /// object when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class Plane
    {
        internal Plane(XYZ normal, XYZ origin) { Normal = normal.Normalize(); Origin = origin; }
        public XYZ Normal { get; private set; }
        public XYZ Origin { get; private set; }
    }

    /// <summary>Only named by a using-alias in the add-in.</summary>
    public class Color
    {
    }
}
