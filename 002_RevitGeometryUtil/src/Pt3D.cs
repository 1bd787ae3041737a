/*
 * Mutable 3D point whose ordering and equality apply the relative tolerance of
 * MathUtil.IsAlmostEqual per coordinate.
 */
using Autodesk.Revit.DB;

namespace RevitGeometryUtil
{
    public class Pt3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Pt3D()
        {
            X = 0.0;
            Y = 0.0;
            Z = 0.0;
        }

        public Pt3D(double dX, double dY, double dZ)
        {
            X = dX;
            Y = dY;
            Z = dZ;
        }

        /// <summary>
        /// Lexicographic: X decides unless almost equal, then Y, then Z compared exactly. Example:
        /// (1, 2, 0) &lt; (1.0000001, 3, 0) is true because X counts as equal and Y is smaller.
        /// </summary>
        public static bool operator <(Pt3D pt1, Pt3D pt2)
        {
            if (MathUtil.IsAlmostEqual(pt1.X, pt2.X, MathUtil.Eps))
            {
                if (MathUtil.IsAlmostEqual(pt1.Y, pt2.Y, MathUtil.Eps))
                {
                    return pt1.Z < pt2.Z;
                }
                return pt1.Y < pt2.Y;
            }
            return pt1.X < pt2.X;
        }

        public static bool operator >(Pt3D pt1, Pt3D pt2)
        {
            if (MathUtil.IsAlmostEqual(pt1.X, pt2.X, MathUtil.Eps))
            {
                if (MathUtil.IsAlmostEqual(pt1.Y, pt2.Y, MathUtil.Eps))
                {
                    return pt1.Z > pt2.Z;
                }
                return pt1.Y > pt2.Y;
            }
            return pt1.X > pt2.X;
        }

        /// <summary>
        /// No == operator is defined, so == between two Pt3D compares references; Equals gives the
        /// tolerant test.
        /// </summary>
        public override bool Equals(object obj)
        {
            Pt3D myPt = obj as Pt3D;
            if (myPt == null)
            {
                return false;
            }
            else
            {
                return MathUtil.IsAlmostEqual(X, myPt.X, MathUtil.Eps)
                        && MathUtil.IsAlmostEqual(Y, myPt.Y, MathUtil.Eps)
                        && MathUtil.IsAlmostEqual(Z, myPt.Z, MathUtil.Eps);
            }
        }

        public override int GetHashCode()
        {
            // Equals allows a relative tolerance, which no coordinate hash can follow, so equal
            // points share one hash.
            return 0;
        }

        /// <summary>
        /// Same per-coordinate test as Equals, against a Revit XYZ.
        /// </summary>
        public bool IsAlmostEqual(XYZ xyz)
        {
            return MathUtil.IsAlmostEqual(X, xyz.X, MathUtil.Eps)
                        && MathUtil.IsAlmostEqual(Y, xyz.Y, MathUtil.Eps)
                        && MathUtil.IsAlmostEqual(Z, xyz.Z, MathUtil.Eps);
        }
    }
}
