using System.Collections.Generic;

namespace RevitGeometryUtil
{
    /// <summary>
    /// Orders loops by where their end points sit along the first loop's normal; the direction used
    /// is always x.normal, so swapping arguments need not negate the result.
    /// </summary>
    public class EndPointWidthLoopComparer : IComparer<EndPointWidthLoop>
    {
        public int Compare(EndPointWidthLoop x, EndPointWidthLoop y)
        {
            Pt3D xEndPoint = x.EndPoint();
            Pt3D yEndPoint = y.EndPoint();
            if (MathUtil.IsAlmostEqual(xEndPoint.X, yEndPoint.X, 1e-06)
                && MathUtil.IsAlmostEqual(xEndPoint.Y, yEndPoint.Y, 1e-06))
            {
                Pt3D xOtherEnd = x.OtherEnd();
                Pt3D yOtherEnd = y.OtherEnd();
                // When both end points coincide in XY within 1e-06, the other ends decide the
                // order instead.
                return ComparePtWidthNormal(xOtherEnd, yOtherEnd, x.normal);
            }
            else
            {
                return ComparePtWidthNormal(xEndPoint, yEndPoint, x.normal);
            }
        }
        private int ComparePtWidthNormal(Pt3D pt1, Pt3D pt2, Pt2D normal)
        {
            Pt2D vecIn12 = new Pt2D(pt2.X-pt1.X, pt2.Y-pt1.Y);
            vecIn12.NormalSelf();
            int nRet = 0;
            // Returns -1 only when the unit vector from pt1 to pt2 matches the normal; any other
            // direction, including equal points, gives 1, so Compare never returns 0.
            if(MathUtil.IsAlmostEqual(vecIn12.X, normal.X, 1e-06)
                && MathUtil.IsAlmostEqual(vecIn12.Y, normal.Y, 1e-06))
            {
                nRet = -1;
            }
            else
            {
                nRet = 1;
            }
            return nRet;
        }
    }
}
