using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitGeometryUtil
{
    /// <summary>
    /// Axis-aligned box helpers built on Revit Outline.
    /// </summary>
    public static class BoundingBoxUtils
    {
        /// <summary>
        /// Only the two corners are transformed; under a rotation the result can have Min above Max
        /// on some axis and need not enclose the original box.
        /// </summary>
        public static BoundingBoxXYZ CreateTransfom(BoundingBoxXYZ box, Transform transfom)
        {
            // A null box yields null instead of throwing.
            if(box == null) return null;

            XYZ ptMin = transfom.OfPoint(box.Min);
            XYZ ptMax = transfom.OfPoint(box.Max);
            
            BoundingBoxXYZ res = new BoundingBoxXYZ();
            res.Min = ptMin;
            res.Max = ptMax;
            return res;
        }

        /// <summary>
        /// Returns an empty BoundingBoxXYZ when the boxes do not overlap or fewer than two corners
        /// fall inside the other box.
        /// </summary>
        public static BoundingBoxXYZ Intersect(BoundingBoxXYZ left, BoundingBoxXYZ right, double tolerance = 0)
        {
            BoundingBoxXYZ box = new BoundingBoxXYZ();
            Outline o1 = new Outline(left.Min, left.Max);
            Outline o2 = new Outline(right.Min, right.Max);

            bool bIsect = o1.Intersects(o2, tolerance);
            if (bIsect)
            {
                List<XYZ> listPt = new List<XYZ>();
                // Corners of each box lying inside the other are gathered; their extents give the
                // overlap when a corner is inside.
                foreach (XYZ v in BoundingBoxUtils.Vertexes(o2))
                {
                    if (o1.Contains(v, tolerance))
                    {
                        listPt.Add(v);
                    }
                }

                foreach (XYZ v in BoundingBoxUtils.Vertexes(o1))
                {
                    if (o2.Contains(v, tolerance))
                    {
                        listPt.Add(v);
                    }
                }

                // With fewer than two points no volume can be spanned, so the empty box is
                // returned.
                if (listPt.Count < 2) return box;
                List<double> x = new List<double>();
                List<double> y = new List<double>();
                List<double> z = new List<double>();
                foreach (XYZ v in listPt)
                {
                    x.Add(v.X);
                    y.Add(v.Y);
                    z.Add(v.Z);
                }

                // After sorting, the first and last entries are the minimum and maximum per axis.
                x.Sort();
                y.Sort();
                z.Sort();
                box.Min = new XYZ(x.First(), y.First(), z.First());
                box.Max = new XYZ(x.Last(), y.Last(), z.Last());
            }
            
            return box;
        }

        /// <summary>
        /// The eight corners of the outline: the two extremes plus the six mixed combinations.
        /// </summary>
        public static List<XYZ> Vertexes(Outline outline)
        {
            XYZ min =outline.MinimumPoint;
            XYZ max= outline.MaximumPoint;
            
            return new List<XYZ>()
            {
                outline.MinimumPoint,
                outline.MaximumPoint,

                new XYZ(min.X,max.Y,min.Z),
                new XYZ(max.X,min.Y,min.Z),
                new XYZ(max.X,max.Y,min.Z),

                new XYZ(min.X,min.Y,max.Z),
                new XYZ(min.X,max.Y,max.Z),
                new XYZ(max.X,min.Y,max.Z)
            };
        }

        public static List<XYZ> Vertexes(BoundingBoxXYZ box)
        {
            XYZ min = box.Min;
            XYZ max = box.Max;

            return new List<XYZ>()
            {
                box.Min,
                box.Max,

                new XYZ(min.X,max.Y,min.Z),
                new XYZ(max.X,min.Y,min.Z),
                new XYZ(max.X,max.Y,min.Z),

                new XYZ(min.X,min.Y,max.Z),
                new XYZ(min.X,max.Y,max.Z),
                new XYZ(max.X,min.Y,max.Z)
            };
        }

        public static bool BoxIntersect(BoundingBoxXYZ left, BoundingBoxXYZ right, double tolerance = 0)
        {
            Outline lBox = new Outline(left.Min, left.Max);
            Outline rBox = new Outline(right.Min, right.Max);
            
            bool isIn = lBox.Intersects(rBox, tolerance);

            // Outline wraps a native object, so it is disposed right after the test.
            lBox.Dispose();
            rBox.Dispose();

            return isIn;
        }

        public static bool BoxInside(BoundingBoxXYZ left, BoundingBoxXYZ right, double tolerance = 0)
        {
            Outline lBox = new Outline(left.Min, left.Max);
            Outline rBox = new Outline(right.Min, right.Max);

            // True when right lies inside left, within tolerance.
            bool isIn = lBox.ContainsOtherOutline(rBox, tolerance);

            lBox.Dispose();
            rBox.Dispose();

            return isIn;
        }

        public static bool PointInside(BoundingBoxXYZ box, XYZ point, double tolerance = 0)
        {
            using (Outline lBox = new Outline(box.Min, box.Max))
            {
                return lBox.Contains(point, tolerance);
            }
        }
    }
}
