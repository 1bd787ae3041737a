/*
 * Axis-aligned box helpers built on Revit BoundingBoxXYZ and Outline: transforming a box,
 * intersecting two boxes, listing corners, and testing overlap, containment and point inclusion.
 * CreateTransfom and Intersect both enumerate the eight corners through Vertexes and take per-axis
 * extents of the resulting points. The test methods wrap each box's Min and Max in a temporary
 * Outline and delegate to Outline's own test with the given tolerance.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitGeometryUtil
{
    public static class BoundingBoxUtils
    {
        /// <summary>
        /// All eight corners are transformed and their extents taken, so that under a rotation the
        /// result still encloses the original box.
        /// </summary>
        public static BoundingBoxXYZ CreateTransfom(BoundingBoxXYZ box, Transform transfom)
        {
            if(box == null) return null;

            // Corners come from Min and Max as stored; box.Transform is not applied, and the
            // result is a fresh BoundingBoxXYZ.
            List<XYZ> pts = Vertexes(box).Select(v => transfom.OfPoint(v)).ToList();
            // Example: a box 2 long in X and 1 in Y, rotated 90° about Z, gives corners whose X
            // range is 1 and Y range is 2, so the result is 1 by 2.
            XYZ ptMin = new XYZ(pts.Min(v => v.X), pts.Min(v => v.Y), pts.Min(v => v.Z));
            XYZ ptMax = new XYZ(pts.Max(v => v.X), pts.Max(v => v.Y), pts.Max(v => v.Z));
            
            BoundingBoxXYZ res = new BoundingBoxXYZ();
            res.Min = ptMin;
            res.Max = ptMax;
            return res;
        }

        /// <summary>
        /// Returns an empty BoundingBoxXYZ when the boxes do not overlap.
        /// </summary>
        public static BoundingBoxXYZ Intersect(BoundingBoxXYZ left, BoundingBoxXYZ right, double tolerance = 0)
        {
            BoundingBoxXYZ box = new BoundingBoxXYZ();
            Outline o1 = new Outline(left.Min, left.Max);
            Outline o2 = new Outline(right.Min, right.Max);

            // With a positive tolerance, boxes separated by a gap smaller than the tolerance still
            // count as intersecting. For left X 0–10 and right X 10.001–20, the clamping below
            // puts every right corner at X 10, giving a box of zero thickness in X.
            bool bIsect = o1.Intersects(o2, tolerance);
            if (bIsect)
            {
                List<XYZ> listPt = new List<XYZ>();
                // Each corner of right is clamped into left, and corners of left lying inside right
                // are added; their extents give the overlap, also where the boxes cross without a
                // corner inside.
                XYZ lMin = o1.MinimumPoint;
                XYZ lMax = o1.MaximumPoint;
                foreach (XYZ v in BoundingBoxUtils.Vertexes(o2))
                {
                    // For left (0,0,0)–(10,10,10) and right (5,5,5)–(15,15,15), the clamped
                    // corners of right span (5,5,5)–(10,10,10), which is the overlap.
                    listPt.Add(new XYZ(Math.Min(Math.Max(v.X, lMin.X), lMax.X), Math.Min(Math.Max(v.Y, lMin.Y), lMax.Y), Math.Min(Math.Max(v.Z, lMin.Z), lMax.Z)));
                }

                foreach (XYZ v in BoundingBoxUtils.Vertexes(o1))
                {
                    if (o2.Contains(v, tolerance))
                    {
                        listPt.Add(v);
                    }
                }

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

                // Sorting each axis list lets First and Last serve as the minimum and maximum.
                x.Sort();
                y.Sort();
                z.Sort();
                box.Min = new XYZ(x.First(), y.First(), z.First());
                box.Max = new XYZ(x.Last(), y.Last(), z.Last());
            }
            
            return box;
        }

        /// <summary>
        /// Corner order is minimum, maximum, then the six mixed corners; the BoundingBoxXYZ
        /// overload uses the same order.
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

        /// <summary>
        /// Reads Min and Max in the box's own coordinates, without applying box.Transform.
        /// </summary>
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

            // The Outlines exist only for this test and are disposed once the result is taken.
            lBox.Dispose();
            rBox.Dispose();

            return isIn;
        }

        /// <summary>
        /// Returns true when left contains right, with the tolerance passed to
        /// Outline.ContainsOtherOutline; swapping the arguments tests the reverse.
        /// </summary>
        public static bool BoxInside(BoundingBoxXYZ left, BoundingBoxXYZ right, double tolerance = 0)
        {
            Outline lBox = new Outline(left.Min, left.Max);
            Outline rBox = new Outline(right.Min, right.Max);

            bool isIn = lBox.ContainsOtherOutline(rBox, tolerance);

            lBox.Dispose();
            rBox.Dispose();

            return isIn;
        }

        /// <summary>
        /// The using block disposes the temporary Outline even if Contains throws.
        /// </summary>
        public static bool PointInside(BoundingBoxXYZ box, XYZ point, double tolerance = 0)
        {
            using (Outline lBox = new Outline(box.Min, box.Max))
            {
                return lBox.Contains(point, tolerance);
            }
        }
    }
}
