/*
 * Static helpers for Revit lines and arcs: projecting points, checking end-point connection,
 * building bounding boxes from tessellated points, and trimming one curve to another's projection.
 * Further helpers flatten curves to the XY plane, run parallel tests and distances, reorder loops,
 * and convert to lists. Several methods handle only Line and Arc and otherwise throw or return
 * null, -1 or the input. GetXYPlaneCurve is the shared flattening step used by
 * IsParallerCurveInXYPlane and CalParallerCurveXYDistance. The curve-based CalCurvesBoundingBox
 * overloads tessellate and pass their points to the XYZ overload.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitGeometryUtil
{
    public static class CurveUtils
    {
        /// <summary>
        ///计算投影的交点.
        /// </summary>
        public static XYZ GetProjectIntersectPt(XYZ pt, Curve right)
        {
            if (pt == null || right == null)
            {
                return null;
            }

            Curve cvsProj = null;
            //--1--创建投影对象
            if (right is Line)
            {
                // The line is copied into the horizontal plane at pt's elevation, so the
                // projection below measures distance in plan only.
                XYZ lopt = right.GetEndPoint(0);
                XYZ lept = right.GetEndPoint(1);

                lopt = new XYZ(lopt.X, lopt.Y, pt.Z);
                lept = new XYZ(lept.X, lept.Y, pt.Z);

                cvsProj = Line.CreateBound(lopt, lept);
            }
            else if(right is Arc)
            {
                XYZ lopt = right.GetEndPoint(0);
                XYZ lept = right.GetEndPoint(1);
                // Arc.Create takes the two ends and a point on the arc, so the normalized midpoint
                // fixes which side the flattened arc bulges to.
                XYZ lmpt = right.Evaluate(0.5, true);

                lopt = new XYZ(lopt.X, lopt.Y, pt.Z);
                lept = new XYZ(lept.X, lept.Y, pt.Z);
                lmpt = new XYZ(lmpt.X, lmpt.Y, pt.Z);

                cvsProj = Arc.Create(lopt, lept, lmpt);
            }
            else
            {
                throw new InvalidOperationException("求取投影交点，只支持直线与弧线");
            }

            //--2--计算投影交点
            IntersectionResult res = cvsProj.Project(pt);
            XYZ ptIntersect = res.XYZPoint;

            // A vertical unbound line through the plan point is intersected with the original
            // curve to recover the matching point at the curve's own elevation.
            Line line = Line.CreateUnbound(ptIntersect, XYZ.BasisZ);
            //--3--根据交点计算出之前的圆弧之间的交点
            IntersectionResultArray array;
            line.Intersect(right, out array);

            if (array != null && array.Size > 0)
            {
                // The loop returns on its first result, so only the first intersection is used; no
                // intersection gives null.
                foreach (IntersectionResult result in array)
                {
                    return result.XYZPoint;
                }
            }

            return null;
        }

        public static bool IsConnect(Curve left, Curve right)
        {
            if (left == null || right == null)
            {
                return false;
            }

            XYZ lopt = left.GetEndPoint(0);
            XYZ lept = left.GetEndPoint(1);
            XYZ ropt = right.GetEndPoint(0);
            XYZ rept = right.GetEndPoint(1);

            // A shared end in either orientation counts, using the default tolerance of
            // XYZ.IsAlmostEqualTo; curves touching only at interior points are not connected.
            if (lopt.IsAlmostEqualTo(ropt) || lopt.IsAlmostEqualTo(rept) ||
                lept.IsAlmostEqualTo(ropt) || lept.IsAlmostEqualTo(rept))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 计算轮廓的最大最小的表面界限.
        /// </summary>
        public static BoundingBoxXYZ CalCurvesBoundingBox(CurveArray array)
        {
            if(array.Size < 1) return null;
            
            List<XYZ> xyzs = new List<XYZ>();

            foreach (Curve cv in array)
            {
                // The box encloses the tessellation points, which for arcs are samples along the
                // curve.
                xyzs.AddRange(cv.Tessellate());
            }

            return CalCurvesBoundingBox(xyzs);
        }

        /// <summary>
        /// 计算轮廓的最大最小的表面界限.
        /// </summary>
        public static BoundingBoxXYZ CalCurvesBoundingBox(IList<Curve> array)
        {
            if (array.Count < 1) return null;

            List<XYZ> xyzs = new List<XYZ>();

            foreach (Curve cv in array)
            {
                xyzs.AddRange(cv.Tessellate());
            }

            return CalCurvesBoundingBox(xyzs);
        }

        /// <summary>
        ///计算轮廓的最大最小的表面界限.
        /// </summary>
        public static BoundingBoxXYZ CalCurvesBoundingBox(IEnumerable<XYZ> xyzs)
        {
            if (xyzs.Count() < 1) return null;

            List<double> x = new List<double>();
            List<double> y = new List<double>();
            List<double> z = new List<double>();
            foreach (XYZ xyz in xyzs)
            {
                x.Add(xyz.X);
                y.Add(xyz.Y);
                z.Add(xyz.Z);
            }

            // After sorting, First and Last are each axis's minimum and maximum; points (1,5,0)
            // and (3,2,4) give Min (1,2,0) and Max (3,5,4).
            x.Sort();
            y.Sort();
            z.Sort();

            BoundingBoxXYZ box = new BoundingBoxXYZ();
            box.Min = new XYZ(x.First(), y.First(), z.First());
            box.Max = new XYZ(x.Last(), y.Last(), z.Last());

            return box;
        }

        /// <summary>
        /// Builds the stretch of right lying under left's end points, projected onto right, as a
        /// new curve of the same kind. A null curve, or curves of different kinds, return the other
        /// curve or left.
        /// </summary>
        public static Curve InterceptCurve(Curve left, Curve right)
        {
            //若left为null,着返回right
            if(left == null)
            {
                return right;
            }

            //若right为null,则返回left
            if(right == null)
            {
                return left;
            }

            //如果类型不是一样的类型,则返回left
            if(left.GetType() != right.GetType())
            {
                return left;
            }
            
            if (left is Line)
            {
                XYZ ptPrev = XYZ.Zero;
                XYZ ptNext = XYZ.Zero;
                XYZ ptLeftPrev = left.GetEndPoint(0);
                XYZ ptLeftNext = left.GetEndPoint(1);
                // Projection is done on a clone, leaving right untouched. If both ends project to
                // the same point, for example when left is perpendicular to right,
                // Line.CreateBound throws and the catch returns right whole.
                Line cvsProj = right.Clone() as Line;

                IntersectionResult res = cvsProj.Project(ptLeftPrev);
                ptPrev = res.XYZPoint;
                IntersectionResult res2 = cvsProj.Project(ptLeftNext);
                ptNext = res2.XYZPoint;
                
                try
                {
                    return Line.CreateBound(ptPrev, ptNext);
                }
                catch
                {
                    return right;
                }
            }

            if(left is Arc)
            {
                XYZ ptPrev = left.GetEndPoint(0);
                XYZ ptNext = left.GetEndPoint(1);
                
                IntersectionResult res = right.Project(ptPrev);
                ptPrev = res.XYZPoint;
                IntersectionResult res2 = right.Project(ptNext);
                ptNext = res2.XYZPoint;
                
                //是一个点
                if(ptPrev.IsAlmostEqualTo(ptNext))
                {
                    return right;
                }
                else
                {
                    //获取中心点,需考虑弧线平行的情况
                    XYZ ptMid = (ptPrev + ptNext) / 2;
                    // When the chord midpoint falls on the centre the three points would not
                    // define an arc, so left's own midpoint is projected instead.
                    if (ptMid.IsAlmostEqualTo((right as Arc).Center))
                    {
                        ptMid = left.Evaluate(0.5, true);
                    }
                    //计算投影的值
                    res2 = right.Project(ptMid);
                    ptMid = res2.XYZPoint;

                    try
                    {
                        return Arc.Create(ptPrev, ptNext, ptMid);
                    }
                    catch
                    {
                        return right;
                    }
                }
            }

            // Curve kinds other than Line and Arc come back as left unchanged.
            return left;
        }

        /// <summary>
        /// 获取曲线的方向.
        /// </summary>
        /// <param name="curve">需要计算方向的曲线.</param>
        /// <returns>曲线的方向.</returns>
        public static XYZ GetCurveDirection(Curve curve)
        {
            if (curve == null)
            {
                throw new InvalidOperationException();
            }

            if (curve is Line)
            {
                // Lines use their stored unit direction; other curves use the normalized chord
                // from start to end, which for an arc is not its tangent at either end.
                return (curve as Line).Direction;
            }

            return (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
        }

        /// <summary>
        ///计算曲线重叠的长度.
        /// </summary>
        public static double CalCurveOverlayLength(Curve left, Curve right)
        {
            // The overlap is the straight distance between left's end points projected onto right,
            // so for arcs it is a chord length. If both ends project to the same point of right,
            // the result is 0.
            XYZ ptFr = left.GetEndPoint(0);
            XYZ ptTo = left.GetEndPoint(1);

            XYZ _ptFr = right.Project(ptFr).XYZPoint;
            XYZ _ptTo = right.Project(ptTo).XYZPoint;

            if (_ptFr.IsAlmostEqualTo(_ptTo))
            {
                return 0f;
            }
            else
            {
                return _ptFr.DistanceTo(_ptTo);
            }
        }

        /// <summary>
        /// 判断曲线在XY平面上是否平行.
        /// </summary>
        public static bool IsParallerCurveInXYPlane(Curve left, Curve right)
        {
            if (left == null || right == null)
            {
                return false;
            }

            if (left.GetType() != right.GetType())
            {
                return false;
            }

            //先判断是否平行
            if (left is Line)
            {
                //转投射到XY平面上.计算
                Line lline = GetXYPlaneCurve(left) as Line;
                Line rline = GetXYPlaneCurve(right) as Line;

                // Only the flattened directions reach GeometryUtil.IsParallel, so the Z change
                // along each line plays no part.
                return GeometryUtil.IsParallel(lline.Direction, rline.Direction, 0.05235987755982988);
            }
            else if(left is Arc)
            {
                Arc larc = GetXYPlaneCurve(left) as Arc;
                Arc rarc = GetXYPlaneCurve(right) as Arc;

                // Arcs count as parallel when their flattened centres lie within 1e-4 of each
                // other, whatever their radii or spans.
                if (larc.Center.DistanceTo(rarc.Center) < Math.Pow(10, -4))
                {
                    return true;
                }
            }
            

            return false;
        }

        /// <summary>
        /// 把轮廓转化为首位相连接的轮廓.
        /// </summary>
        public static CurveArray ConnectLoop(CurveArray loop)
        {
            // Rebuilds the loop so that each curve starts where the previous one ends, reversing
            // curves that point the wrong way. If not every curve can be chained, the original
            // array is returned.
            CurveArray lpNew = new CurveArray();
            //建立列表副本
            List<Curve> slbs = new List<Curve>();
            foreach (Curve curve in loop)
            {
                slbs.Add(curve);
            }

            //添加首选的直线
            Curve curveTmp = slbs[0];
            lpNew.Append(curveTmp);

            int nSize = slbs.Count;
            while (slbs.Count > 0)
            {
                // nSize allows one fewer pass than there are curves, and each pass appends at most
                // one curve. A pass that finds no match still counts, so the loop always ends. For
                // three curves, passes run with nSize 2 and 1 and stop at 0.
                nSize = nSize - 1;
                //操作此时的数量已经大于原始的数量,退出循环
                if (nSize < 1)
                {
                    break;
                }

                for (int i = 0; i < slbs.Count; i++)
                {
                    //--1--如果有相同的对象,移除
                    if (curveTmp == slbs[i])
                    {
                        //移除相同的元素
                        slbs.RemoveAt(i);
                        //进入下一轮循环
                        i--;
                        continue;
                    }
                    
                    XYZ ptLops = curveTmp.GetEndPoint(1);
                    // End points count as meeting within 0.001.
                    if (ptLops.IsAlmostEqualTo(slbs[i].GetEndPoint(0), 0.001))
                    {
                        //从列表中寻找到下一个线段
                        curveTmp = slbs[i];
                        lpNew.Append(curveTmp);
                        slbs.RemoveAt(i);
                        break;
                    }
                    
                    if (ptLops.IsAlmostEqualTo(slbs[i].GetEndPoint(1), 0.001))
                    {
                        //从列表中寻找到下一个线段
                        curveTmp = slbs[i].CreateReversed();
                        lpNew.Append(curveTmp);
                        slbs.RemoveAt(i);
                        break;
                    }
                }
            }

            // Equal sizes mean every curve was chained; a gap or branch leaves curves out, and the
            // caller gets the input array back.
            return lpNew.Size == loop.Size ? lpNew : loop;
        }
        
        /// <summary>
        /// 线段切分.
        /// </summary>
        public static IList<XYZ> Tessellate(Line line, int count = 100)
        {
            // The result starts with the line's own tessellation points, then adds count points
            // stepping Length/count from Origin; with count 4 on a line of length 8, these lie at
            // 0, 2, 4 and 6 along it.
            XYZ dirt = line.Direction; //计算出单元方向
            XYZ poin = line.Origin;     //开始点

            List<XYZ> pts = new List<XYZ>();
            pts.AddRange(line.Tessellate());
            for (int i = 0; i < count; i++)
            {
                XYZ _pt = poin + (line.Length / (count * 1d)) * i * dirt;
                pts.Add(_pt);
            }

            return pts;
        }

        /// <summary>
        ///把曲线转化为投射到XY平面上的曲线.
        /// </summary>
        public static Curve GetXYPlaneCurve(Curve curve)
        {
            if (curve == null) return null;

            XYZ ptPrev = curve.GetEndPoint(0);
            XYZ ptNext = curve.GetEndPoint(1);
            
            //转直线
            if (curve is Line)
            {
                // Both end points drop to Z = 0; a vertical line collapses to one point, which
                // Line.CreateBound rejects by throwing.
                return Line.CreateBound(new XYZ(ptPrev.X, ptPrev.Y, 0), new XYZ(ptNext.X, ptNext.Y, 0));
            }

            if(curve is Arc)
            {
                //转圆弧
                XYZ ptMid = curve.Evaluate(0.5, true);
                return Arc.Create(new XYZ(ptPrev.X, ptPrev.Y, 0), 
                    new XYZ(ptNext.X, ptNext.Y, 0),
                    new XYZ(ptMid.X, ptMid.Y, 0));
            }

            return null;
        }

        /// <summary>
        /// 计算两条线之间的距离.
        /// </summary>
        public static double CalParallerCurveXYDistance(Curve left, Curve right)
        {
            // -1 marks curves of different kinds, and kinds other than Line and Arc, since a real
            // distance is never negative.
            if (left.GetType() != right.GetType())
            {
                return -1 ;
            }

            if(left is Line)
            {
                Line lline = GetXYPlaneCurve(left) as Line;
                // Unbinding makes the projection measure to the whole infinite line, not clamped
                // to its ends; only right's start point is measured.
                lline.MakeUnbound();

                XYZ rpt = right.GetEndPoint(0);
                IntersectionResult res = lline.Project(new XYZ(rpt.X, rpt.Y, 0));

                return res.Distance;
            }
            else if(left is Arc)
            {
                Arc larc = GetXYPlaneCurve(left) as Arc;

                XYZ lpt = larc.GetEndPoint(0);
                XYZ rpt = larc.GetEndPoint(1);
                XYZ mpt = larc.Evaluate(0.5, true);

                // lend is the circle point opposite left's midpoint, so larc2 runs from left's end
                // back to its start around the other side, and the two arcs cover the full circle.
                XYZ lend = mpt + (larc.Center - mpt) * 2;

                Arc larc2 = Arc.Create(rpt, lpt, lend);
                XYZ pt = right.GetEndPoint(0);
                // The smaller distance is the gap from right's flattened start to the whole
                // circle; for a radius-10 circle centred at the origin and a start at (13,0), it
                // is 3.
                return Math.Min(larc.Project(new XYZ(pt.X, pt.Y, 0)).Distance,  larc2.Project(new XYZ(pt.X, pt.Y, 0)).Distance  );
            }

            return -1;
        }

        /// <summary>
        ///获取曲线的中心点.
        /// </summary>
        public static XYZ GetCurveCenter(Curve curve)
        {
            //middle位置
            double dUnt = System.Math.Floor(Convert.ToDouble(curve.Tessellate().Count / 2));
            int nMid = System.Convert.ToInt32(dUnt);
            XYZ pt = curve.Tessellate()[nMid];
            return pt;
        }
        
        public static IList<Curve> ToCurves(EdgeArray edgeArray)
        {
            List<Curve> curves = new List<Curve>();
            foreach (Edge edge in edgeArray)
            {
                // Each edge becomes its own curve via Edge.AsCurve, in the array's order.
                curves.Add(edge.AsCurve());
            }

            return curves;
        }

        /// <summary>
        ///把曲线集合转换为列表.
        /// </summary>
        public static IList<Curve> ToCurves(CurveArray array)
        {
            List<Curve> curves = new List<Curve>();
            foreach (Curve cv in array)
            {
                curves.Add(cv);
            }

            return curves;
        }

    }
}
