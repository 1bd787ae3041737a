/*
 * Stores a 2D region as a list of point loops plus a separate 3D insert point. The class compares
 * regions within a tolerance, measures their X and Y extents, and maps them through a Revit
 * Transform into another Boundary2D. Equals checks the insert point first and then walks loops and
 * points in stored order. GetWidth and GetHeight scan every point of every loop. TransBoundary
 * maps each point at zero elevation and writes the results into the target.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitGeometryUtil
{
    /// <summary>
    /// 表示一个二维的边界域，带有一个插入点偏移量.
    /// </summary>
    public class Boundary2D : List<List<Pt2D>>
    {
        /// <summary>
        /// Offset point of the region, set through SetInsert and read through GetInsert; none of
        /// these methods adds it to the loop points.
        /// </summary>
        private Pt3D m_ptInsert;

        /// <summary>
        /// 判断是否带有相同的基点及外轮廓的边界域.
        /// </summary>
        public bool Equals(Boundary2D cvs)
        {
            bool b = true;

            // The insert points must match on all three axes within MathUtil.IsAlmostEqual
            // tolerance before the loops are compared at all.
            if (!MathUtil.IsAlmostEqual(m_ptInsert.X, cvs.GetInsert().X) || !MathUtil.IsAlmostEqual(m_ptInsert.Y, cvs.GetInsert().Y) || !MathUtil.IsAlmostEqual(m_ptInsert.Z, cvs.GetInsert().Z))
            {
                return false;
            }

            // Loops are matched by position, so the same loops in another order, or a loop
            // starting at a different vertex, compare as unequal.
            if(cvs.Count != this.Count) return false;
            for (int i = 0; i < cvs.Count; i++)
            { 
                List<Pt2D> curveArray = cvs[i];
                List<Pt2D> curveArray2 = this[i];
                if (!(curveArray.Count() == curveArray2.Count()))
                {
                    return false;
                }

                for (int j = 0; j < curveArray.Count(); j++)
                {
                    Pt2D pt = curveArray[j];
                    Pt2D pt2 = curveArray2[j];
                    // Only X and Y are compared for each point, within the same tolerance used for
                    // the insert point.
                    if (!MathUtil.IsAlmostEqual(pt.X, pt2.X) || !MathUtil.IsAlmostEqual(pt.Y, pt2.Y))
                    {
                        return false;
                    }
                }
            }
            
            return b;
        }

        /// <summary>
        ///设置该边界域的插入点.
        /// </summary>
        public void SetInsert(Pt3D ptInsert)
        {
            this.m_ptInsert = ptInsert;
        }

        /// <summary>
        ///获取该边界域的插入点.
        /// </summary>
        public Pt3D GetInsert()
        {
            return this.m_ptInsert;
        }

        /// <summary>
        /// 获取转相为标准的坐标原点后的边界域的宽度.
        /// </summary>
        /// <param name="dMax">最大的x值.</param>
        /// <param name="dMin">最小的x值</param>
        /// <returns>获取转相为标准的坐标原点后的边界域的宽度.</returns>
        public double GetWidth(double dMax, double dMin)
        {
            // The scan starts from the first point of the first loop, so the boundary needs at
            // least one loop with at least one point, or the list indexer throws. For X values 2,
            // 5 and -1 the scan ends with max 5 and min -1 and returns 6.
            dMin = this[0][0].X;
            dMax = dMin;
            for (int i = 0; i < this.Count(); i++)
            {
                List<Pt2D> curveArray = this[i];
                foreach (Pt2D p in curveArray)
                {
                    if (p.X > dMax)
                    {
                        dMax = p.X;
                    }

                    if (p.X < dMin)
                    {
                        dMin = p.X;
                    }
                }
            }

            return dMax - dMin;
        }

        /// <summary>
        /// 获取转相为标准的坐标原点后的边界域的高度.
        /// </summary>
        /// <param name="dMax">最大的y值.</param>
        /// <param name="dMin">最小的y值.</param>
        /// <returns>获取转相为标准的坐标原点后的边界域的高度.</returns>
        public double GetHeight(double dMax, double dMin)
        {
            // Same scan as GetWidth, but on Y; for Y values 0, 3 and 7 the result is 7.
            dMin = this[0][0].Y;
            dMax = dMin;
            for (int i = 0; i < this.Count(); i++)
            {
                List<Pt2D> curveArray = this[i];
                foreach (Pt2D p in curveArray)
                {
                    if (p.Y > dMax)
                    {
                        dMax = p.Y;
                    }

                    if (p.Y < dMin)
                    {
                        dMin = p.Y;
                    }
                }
            }

            return dMax - dMin;
        }

        /// <summary>
        /// 把该边界域转换为标准坐标系边界域.
        /// </summary>
        /// <param name="trans">变换系统.</param>
        /// <param name="outPut">一个引用当前的边界域,作为输出结果.</param>
        public void TransBoundary(Transform trans, Boundary2D outPut)
        {
            for (int i = 0; i < this.Count(); i++)
            {
                List<Pt2D> curveArray = this[i];
                List<Pt2D> curveArray2 = new List<Pt2D>();
                foreach (Pt2D p in curveArray)
                {
                    // Points are lifted to Z = 0 before transforming and the transformed Z is
                    // dropped, so any part of the transform that moves points out of the XY plane
                    // is lost for loop points.
                    XYZ xyz = new XYZ(p.X, p.Y, 0);
                    xyz = trans.OfPoint(xyz);
                    curveArray2.Add(new Pt2D(xyz.X, xyz.Y));
                }

                // Loops are appended, so any loops already in outPut stay in front of the
                // transformed ones.
                outPut.Add(curveArray2);
            }
            
            //Insert
            XYZ ptOffset = new XYZ(this.GetInsert().X, this.GetInsert().Y, this.GetInsert().Z);
            // Unlike the loop points, the insert point keeps its Z through the transform, and it
            // replaces outPut's insert point.
            ptOffset = trans.OfPoint(ptOffset);
            outPut.SetInsert(new Pt3D(ptOffset.X, ptOffset.Y, ptOffset.Z));
        }
    }
}
