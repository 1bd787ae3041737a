/*
 * Wraps an XYZ so that == and != compare points with Revit's IsAlmostEqualTo tolerance rather than
 * by reference.
 */
using Autodesk.Revit.DB;

namespace RevitGeometryUtil
{
    public class FuzzyPoint
    {
        public XYZ m_Point;
        public XYZ Point()
        {
            return m_Point;
        }
        public FuzzyPoint(XYZ pt)
        {
            m_Point = pt;
        }
        public static bool operator ==(FuzzyPoint first, FuzzyPoint second)
        {
            // Casting to object makes these null checks compare references; comparing the
            // FuzzyPoint operands directly would call this operator again and recurse.
            var firstNull = (object)first;
            var secondNull = (object)second;
            if (firstNull == null)
            {
                if (secondNull == null) return true;
                else return false;
            }
            else if (secondNull == null) return false;

            // Both points are non-null here, but a wrapped null m_Point would throw on this call.
            if (false == first.Point().IsAlmostEqualTo(second.Point()))
                return false;

            return true;
        }
        public static bool operator !=(FuzzyPoint first, FuzzyPoint second)
        {
            return !(first == second);
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return (object)this == obj;
        }

        public override int GetHashCode()
        {
            // Worked example: for (1, 2, 3) the sum is 6, and 6 * 10000 + 0.3142 = 60000.3142
            // floors to 60000.
            double num = this.Point().X + this.Point().Y + this.Point().Z;
            return (System.Math.Floor(num * 10000 + 0.3142)).GetHashCode();
        }
    }
}
