using System.Collections.Generic;

namespace RevitGeometryUtil
{
    /// <summary>
    /// Orders loops by where their end points sit along the first loop's normal (all entries share
    /// it); end points level along it compare equal.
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
            int nRet = 0;
            // -1 when pt2 lies further along the normal than pt1, 1 when it lies before it, 0 when
            // both are level along it.
            double dAlong = vecIn12.X * normal.X + vecIn12.Y * normal.Y;
            if(MathUtil.IsAlmostZero(dAlong))
            {
                nRet = 0;
            }
            else
            {
                nRet = dAlong > 0 ? -1 : 1;
            }
            return nRet;
        }
    }
}
