/*
 * Plain holder for a 3D box given by two Pt3D corners; the two-argument constructor takes Max
 * before Min.
 */
using Autodesk.Revit.DB;

namespace RevitGeometryUtil
{
    public class Box3D
    {
        /// <summary>
        /// Max
        /// </summary>
        public Pt3D Max { get; set; }

        /// <summary>
        /// Min
        /// </summary>
        public Pt3D Min { get; set; }

        public Box3D() { }

        public Box3D(Pt3D max, Pt3D min)
        {
            Max = max;
            Min = min;
        }
    }
}
