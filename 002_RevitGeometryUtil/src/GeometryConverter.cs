/*
 * Extension methods that carry points, vectors, planes, transforms and bounding boxes between
 * Revit and AutoCAD types by copying components one to one, and that read a bracketed,
 * comma-separated string back into an XYZ. The methods hold no state. Null input gives null for
 * point lists and strings, identity for transforms and a default Extents3d for boxes.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Revit.DB;
using Plane = Autodesk.AutoCAD.Geometry.Plane;

namespace RevitGeometryUtil
{
    public static class GeometryConverter
    {
        #region Point
        public static Point2d ToCadPoint2d(this UV rvtPoint)
        {
            return new Point2d(rvtPoint.U, rvtPoint.V);
        }
        public static UV ToRvtPoint2d(this Point2d cadPoint)
        {
            return new UV(cadPoint.X, cadPoint.Y);
        }
        public static Point3d ToCadPoint3d(this XYZ rvtPoint)
        {
            return new Point3d(rvtPoint.X, rvtPoint.Y, rvtPoint.Z);
        }
        public static XYZ ToRvtPoint3d(this Point3d cadPoint)
        {
            return new XYZ(cadPoint.X, cadPoint.Y, cadPoint.Z);
        }
        /// <summary>
        /// A null or empty list returns null rather than an empty collection, so callers must check
        /// for null before iterating.
        /// </summary>
        public static Point3dCollection ToCadPoint3dCollection(this IList<XYZ> rvtPoints)
        {
            Point3dCollection points = null;
            if (rvtPoints == null || rvtPoints.Count == 0)
                return points;

            points = new Point3dCollection();
            foreach (var point in rvtPoints)
            { points.Add(point.ToCadPoint3d()); }
            return points;
        }
        #endregion

        #region Vector
        public static Vector2d ToCadVector2d(this UV rvtVec2d)
        {
            return new Vector2d(rvtVec2d.U, rvtVec2d.V);
        }
        public static UV ToRvtVector2d(this Vector2d cadVec2d)
        {
            return new UV(cadVec2d.X, cadVec2d.Y);
        }
        public static Vector3d ToCadVector3d(this XYZ rvtVec3d)
        {
            return new Vector3d(rvtVec3d.X, rvtVec3d.Y, rvtVec3d.Z);
        }
        public static XYZ ToRvtVector3d(this Vector3d cadVec3d)
        {
            return new XYZ(cadVec3d.X, cadVec3d.Y, cadVec3d.Z);
        }
        #endregion

        #region Geometry
        public static Plane ToCadPlane(this Autodesk.Revit.DB.Plane rvtPlane)
        {
            return new Plane(
                rvtPlane.Origin.ToCadPoint3d(),
                rvtPlane.Normal.ToCadVector3d());
        }

        /// <summary>
        /// Fills the 16 values row by row: columns one to three hold BasisX, BasisY and BasisZ,
        /// column four holds Origin, and the last row is 0, 0, 0, 1. For example, an identity basis
        /// with Origin (5, 2, 0) gives element (0, 3) = 5 and element (1, 3) = 2, a pure
        /// translation.
        /// </summary>
        public static Matrix3d ToCadMatrix3d(this Transform rvtMat3d)
        {
            if (null == rvtMat3d)
                return Matrix3d.Identity;

            XYZ x = rvtMat3d.BasisX;
            XYZ y = rvtMat3d.BasisY; 
            XYZ z = rvtMat3d.BasisZ;
            XYZ o = rvtMat3d.Origin;

            double[] vec = new double[]{
                  x[0]  ,   y[0]    ,   z[0]    ,   o[0]
                , x[1]  ,   y[1]    ,   z[1]    ,   o[1]
                , x[2]  ,   y[2]    ,   z[2]    ,   o[2]
                , 0.0   ,   0.0     ,   0.0     ,   1.0
            };

            Matrix3d mat = new Matrix3d(vec);
            return mat;
        }
        /// <summary>
        /// Reverses ToCadMatrix3d by reading columns: columns 0 to 2 become the basis vectors and
        /// column 3 becomes the origin. The bottom row is never read, so any values there are
        /// dropped.
        /// </summary>
        public static Transform ToRvtMatrix3d(this Matrix3d cadMat3d)
        {
            Transform rvtMat3d;
            rvtMat3d = Transform.Identity;

            rvtMat3d.BasisX = new XYZ(cadMat3d.get_ElementAt(0, 0), cadMat3d.get_ElementAt(1, 0), cadMat3d.get_ElementAt(2, 0));
            rvtMat3d.BasisY = new XYZ(cadMat3d.get_ElementAt(0, 1), cadMat3d.get_ElementAt(1, 1), cadMat3d.get_ElementAt(2, 1));
            rvtMat3d.BasisZ = new XYZ(cadMat3d.get_ElementAt(0, 2), cadMat3d.get_ElementAt(1, 2), cadMat3d.get_ElementAt(2, 2));
            rvtMat3d.Origin = new XYZ(cadMat3d.get_ElementAt(0, 3), cadMat3d.get_ElementAt(1, 3), cadMat3d.get_ElementAt(2, 3));
            return rvtMat3d;
        }
        #endregion

        #region Extend
        /// <summary>
        /// The box's own Transform is never read, so Min and Max are used exactly as they are
        /// stored.
        /// </summary>
        public static Extents3d ToCadBoundingBox(this BoundingBoxXYZ rvtExtent)
        {
            Extents3d extent3Ds = new Extents3d();
            if (null == rvtExtent)
                return extent3Ds;

            // A default Extents3d holds the origin, so the extents start at Min and adding Max grows
            // them to cover both.
            extent3Ds = new Extents3d(rvtExtent.Min.ToCadPoint3d(), rvtExtent.Min.ToCadPoint3d());
            extent3Ds.AddPoint(rvtExtent.Max.ToCadPoint3d());
            return extent3Ds;
        }
        #endregion

        #region fuzzyPoint
        /// <summary>
        /// use after string str = pt.ToString("G17");
        /// </summary>
        /// <param name="str">e.g. (0.2, 0.8, 0.5)</param>
        public static XYZ ToRvtPoint3d(this string str)
        {
            // Any failure is caught and leaves pt null. This includes a null string, fewer than
            // three parts, or text that does not parse as a number.
            XYZ pt = null;
            try
            {
                // Trimming one character from each end strips the brackets, so "(0.2, 0.8, 0.5)"
                // becomes "0.2, 0.8, 0.5". Splitting that gives " 0.8" with a leading space, which
                // Double.Parse accepts. Any parts after the third are ignored.
                str = str.Remove(str.Length - 1);//remove the last character
                str = str.Remove(0, 1);//remove the first character
                string[] strs = str.Split(',');
                pt = new XYZ(System.Double.Parse(strs[0])
                , System.Double.Parse(strs[1])
                , System.Double.Parse(strs[2]));
            }
            catch (System.Exception)
            {
            }
            return pt;
        }
        #endregion
    }
    
}
