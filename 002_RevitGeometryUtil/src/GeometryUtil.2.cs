/*
 * Geometry helpers for Revit elements. They merge and test bounding boxes, measure point, line and
 * face distances, and turn curve and point loops into 2D point lists in millimetres, reversed
 * where needed so they run counterclockwise. They also gather the solids inside an element's
 * geometry. Curve loops go through OrderCurves, which chains the curves end to end and orients the
 * chain with GetNormal; ConvertCurves2D then tessellates each curve in that order. Element boxes
 * come from GetElemSolids, which uses CollectSolidMeshGeometry, and each straight edge end point
 * then widens the box through JudgeBox3D. Nothing is stored between calls, and results go into
 * lists or references the caller supplies.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BraneDor;

namespace RevitGeometryUtil
{
    public partial class GeometryUtil
    {
        /// <summary>
        /// Merges the world-space boxes of all elements into one box, widened on every side by
        /// tolerance. Each axis's minimum and maximum values share one list, so the smallest entry
        /// after sorting is the overall minimum and the largest is the overall maximum.
        /// </summary>
        public static BoundingBoxXYZ GetBoundingBox(IEnumerable<Element> elements, double tolerance = 0)
        {
            if (null == elements) return null;
            BoundingBoxXYZ resBox = new BoundingBoxXYZ();
            // Despite the names, each list gets both the Min and the Max coordinate of every
            // element box, two entries per element.
            List<double> listMinX = new List<double>();
            List<double> listMinY = new List<double>();
            List<double> listMinZ = new List<double>();
            foreach (Element e in elements)
            {
                BoundingBoxXYZ tmp = e.get_BoundingBox(null);
                listMinX.Add(tmp.Min.X);
                listMinY.Add(tmp.Min.Y);
                listMinZ.Add(tmp.Min.Z);
                listMinX.Add(tmp.Max.X);
                listMinY.Add(tmp.Max.Y);
                listMinZ.Add(tmp.Max.Z);
            }
            // No elements give no box.
            if (listMinX.Count == 0) return null;
            // After sorting, index 0 holds the overall minimum and the last index holds the
            // overall maximum. Example: boxes (0,0,0)-(1,1,1) and (2,-1,0)-(3,0,5) give X values
            // {0,1,2,3}, so X spans 0 to 3.
            listMinX.Sort();
            listMinY.Sort();
            listMinZ.Sort();
            // With tolerance 0.1, the example above gives Min.X -0.1 and Max.X 3.1. A negative
            // tolerance shrinks the box instead.
            XYZ xyzMin = new XYZ(listMinX[0] - tolerance, listMinY[0] - tolerance, listMinZ[0] - tolerance);
            XYZ xyzMax = new XYZ(listMinX[listMinX.Count - 1] + tolerance, listMinY[listMinY.Count - 1] + tolerance, listMinZ[listMinZ.Count - 1] + tolerance);
            resBox.Min = xyzMin;
            resBox.Max = xyzMax;
            return resBox;
        }

        public static double Distance(XYZ pt1, XYZ pt2)
        {
            // -1 marks a missing point, since a real distance is never negative.
            if (null == pt1 || null == pt2) return -1;
            return pt1.DistanceTo(pt2);
        }

        /// <summary>
        /// Plane Euclidean distance. Example: (0,0) to (3,4) gives 5.
        /// </summary>
        public static double Distance(double X1, double Y1, double X2, double Y2)
        {
            return Math.Sqrt((X1 - X2) * (X1 - X2) + (Y1 - Y2) * (Y1 - Y2));
        }

        public static double Distance(double X1, double Y1, double Z1,
                                     double X2, double Y2, double Z2)
        {
            return Math.Sqrt((X1 - X2) * (X1 - X2) + (Y1 - Y2) * (Y1 - Y2) + (Z1 - Z2) * (Z1 - Z2));
        }

        /// <summary>
        /// Perpendicular distance from pt to the infinite line through the line's end point 0,
        /// measured in the XY plane only, since Z is dropped from both vectors.
        /// </summary>
        public static double DistanceToLine2D(XYZ pt, Line line)
        {
            Pt2D ptBase = GeometryUtil.XYZ3DTo2D(line.Direction);
            Pt2D ptVec = GeometryUtil.XYZ3DTo2D(pt.Subtract(GetEndPoint(line, 0)));
            // The cross product of the direction with the offset, divided by the direction's
            // length, is the perpendicular offset. Multiplying by 304.8 turns feet, Revit's
            // internal length unit, into millimetres. Example: a line along X through the origin
            // and pt (0,2,5) give |1*2-0*0|/1*304.8 = 609.6.
            return Math.Abs(GeometryUtil.CrossProduct2D(ptBase, ptVec) / ptBase.Length()) * 304.8;
        }

        /// <summary>
        /// Returns the length of the longest straight edge, over all loops of the face, that
        /// IsPerpendicular accepts against xyzNormal. Curved edges are skipped. A null face, or a
        /// face with no accepted edge, gives 0.
        /// </summary>
        public static double Distance(PlanarFace pPlanarFace, XYZ xyzNormal)
        {
            if (pPlanarFace == null)
                return 0;
            // True until the first accepted edge, which sets the starting maximum. Later edges
            // only replace it when they are longer.
            bool bIsLongest = true;
            double dLongestDist = 0;
            EdgeArrayArray loops = pPlanarFace.EdgeLoops;
            for (int i = 0; i < loops.Size; i++)
            {
                foreach (Edge edge in loops.get_Item(i))
                {
                    Curve curve = edge.AsCurve();
                    if (null != curve)
                    {
                        if (curve is Line)
                        {
                            XYZ ptVec = GetEndPoint(curve, 1).Subtract(GetEndPoint(curve, 0));
                            ///判断的标准应该是垂直
                            if (IsPerpendicular(ptVec, xyzNormal))
                            {
                                double dLen = ptVec.GetLength();
                                if (bIsLongest == true)
                                {
                                    dLongestDist = dLen;
                                    bIsLongest = false;
                                }
                                else
                                {
                                    if (dLen > dLongestDist)
                                        dLongestDist = dLen;
                                }
                            }
                        }
                    }
                }
            }
            return dLongestDist;
        }

        public static double Distance(XYZ pt, PlanarFace pPlanFace)
        {
            // Here -1 marks a missing input. A point lying on the plane gives 0.
            if (null == pt || null == pPlanFace)
                return -1;
            XYZ ptVec = pPlanFace.Origin.Subtract(pt);
            // The distance to the face's plane: the offset along its unit normal.
            double dProject = ptVec.DotProduct(MultiVersionFunctions.GetPlanceFaceNormal(pPlanFace).Normalize());
            // The sign only shows which side of the plane the point lies on, so it is dropped.
            // Example: origin (0,0,3), normal (0,0,2) and point (5,5,1) give the offset (-5,-5,2),
            // dotted with (0,0,1), which is 2.
            return Math.Abs(dProject);
        }

        /// <summary>
        /// Normal of the turn at pt2, from the unit edges pt2→pt1 and pt2→pt3. The result is not
        /// normalized: its length is the sine of the angle between the edges, and it is zero for
        /// collinear points.
        /// </summary>
        public static XYZ GetNormal(XYZ pt1, XYZ pt2, XYZ pt3)
        {
            if (null == pt1 || null == pt2 || null == pt3)
                return null;
            XYZ ptEdge1 = pt1.Subtract(pt2).Normalize();
            XYZ ptEdge2 = pt3.Subtract(pt2).Normalize();
            // The order ptEdge2 × ptEdge1 makes Z negative for a clockwise turn in XY. Example:
            // pt1 (1,0,0), pt2 origin and pt3 (0,1,0) give (0,1,0)×(1,0,0) = (0,0,-1).
            XYZ ptNor = ptEdge2.CrossProduct(ptEdge1);
            return ptNor;
        }

        /// <summary>
        /// Finds the two straight edges that IsPerpendicular accepts against pt. It returns the
        /// vector between their midpoints, pointing the same way as pt. It returns null for a null
        /// face, when the count of such edges is not exactly two, or when the vector is not
        /// parallel to pt.
        /// </summary>
        public static XYZ GetMid(PlanarFace pPlanarFace, XYZ pt)
        {
            if (pPlanarFace == null)
                return null;
            IList<XYZ> ptMidLst = new List<XYZ>();
            EdgeArrayArray loops = pPlanarFace.EdgeLoops;
            for (int i = 0; i < loops.Size; i++)
            {
                foreach (Edge edge in loops.get_Item(i))
                {
                    Curve curve = edge.AsCurve();
                    if (null != curve)
                        if (curve is Line)
                        {
                            XYZ ptVec = GetEndPoint(curve, 1).Subtract(GetEndPoint(curve, 0));
                            ///判断的标准应该是垂直
                            if (IsPerpendicular(ptVec, pt))
                            {
                                // Stores the sum of the end points, which is twice the midpoint.
                                // The halving happens after the count check.
                                ptMidLst.Add(GetEndPoint(curve, 1).Add(GetEndPoint(curve, 0)));
                            }
                        }
                }
            }
            // Exactly two matching edges are needed, such as the two opposite sides of a
            // rectangle. Any other count gives no answer.
            if (ptMidLst.Count != 2)
                return null;
            XYZ ptMid1 = new XYZ(ptMidLst[0].X * 0.5, ptMidLst[0].Y * 0.5, ptMidLst[0].Z * 0.5);
            XYZ ptMid2 = new XYZ(ptMidLst[1].X * 0.5, ptMidLst[1].Y * 0.5, ptMidLst[1].Z * 0.5);
            // Of the two opposite vectors, the one whose unit direction matches pt is returned.
            // Example: sides with midpoints (0,1,0) and (4,1,0) and pt (1,0,0) give ptMid2-ptMid1
            // = (4,0,0).
            if (pt.Normalize().IsAlmostEqualTo(ptMid1.Subtract(ptMid2).Normalize()))
                return ptMid1.Subtract(ptMid2);
            else if (pt.Normalize().IsAlmostEqualTo(ptMid2.Subtract(ptMid1).Normalize()))
                return ptMid2.Subtract(ptMid1);
            return null;
        }

        /// <summary>
        /// 计算叉积大小。注意该叉积的结果不是一个2D向量，而是结果中只有叉积的大小（因为其方向是垂直于这个2D平面的一个3D向量)
        /// </summary>
        /// <param name="vec1">2D向量1</param>
        /// <param name="vec2">2D向量2</param>
        /// <returns>返回两个向量的叉积结果</returns>
        public static double CrossProduct2D(Pt2D vec1, Pt2D vec2)
        {
            // Positive when vec2 turns counterclockwise from vec1, and negative when it turns
            // clockwise. Example: (1,0) and (0,1) give 1*1-0*0 = 1.
            return vec1.X * vec2.Y - vec2.X * vec1.Y;
        }

        /// <summary>
        /// Keeps X and Y unchanged, drops Z and does no unit scaling.
        /// </summary>
        public static Pt2D XYZ3DTo2D(XYZ pt)
        {
            Pt2D ptFinal = new Pt2D(pt.X, pt.Y);
            return ptFinal;
        }

        /// <summary>
        /// Appends one millimetre point list per curve to boundary2D, after applying trans. A
        /// single curve forms a closed loop by itself and is oriented from its own first three
        /// tessellated points. Several curves are first chained and oriented by OrderCurves.
        /// </summary>
        public static void ConvertCurves2D(CurveArray curveAry, ref Boundary2D boundary2D, Transform trans)
        {
            if (curveAry.Size == 1)
            {
                Curve curve = curveAry.get_Item(0).CreateTransformed(trans);
                List<Pt2D> pts = new List<Pt2D>();
                IList<XYZ> ptAry = curve.Tessellate();
                // Too few points to judge a turn, so nothing is added to boundary2D.
                if (ptAry.Count < 3)
                    return;
                XYZ ptNormal = GetNormal(ptAry[0], ptAry[1], ptAry[2]);
                // A clockwise turn at the second point reverses the point order, so the stored
                // loop runs counterclockwise. Each coordinate is scaled from feet to millimetres.
                if (ptNormal.Z < 0)
                {
                    int nCount = ptAry.Count;
                    for (int j = nCount - 1; j >= 0; j--)
                    {
                        XYZ pt = ptAry[j];
                        pts.Add(new Pt2D(pt.X * 304.8, pt.Y * 304.8));
                    }
                }
                else
                {
                    int nCount = ptAry.Count;
                    for (int j = 0; j < nCount; j++)
                    {
                        XYZ pt = ptAry[j];
                        pts.Add(new Pt2D(pt.X * 304.8, pt.Y * 304.8));
                    }
                }
                boundary2D.Add(pts);
            }
            else
            {
                List<int> orders = new List<int>();
                // orders receives signed 1-based curve indices. If OrderCurves cannot chain every
                // curve, it leaves a partial list or none, and only those curves are added.
                OrderCurves(curveAry, orders, trans);
                for (int i = 0; i < orders.Count; i++)
                {
                    // Magnitude minus one turns the 1-based entry back into a CurveArray index.
                    Curve curve = curveAry.get_Item(Math.Abs(orders[i]) - 1).CreateTransformed(trans);
                    List<Pt2D> pts = new List<Pt2D>();
                    IList<XYZ> ptAry = curve.Tessellate();
                    // A negative entry means the curve runs against the chain, so its tessellated
                    // points are taken in reverse order.
                    if (orders[i] < 0)
                    {
                        int nCount = ptAry.Count;
                        for (int j = nCount - 1; j >= 0; j--)
                        {
                            XYZ pt = ptAry[j];
                            pts.Add(new Pt2D(pt.X * 304.8, pt.Y * 304.8));
                        }
                    }
                    else
                    {
                        int nCount = ptAry.Count;
                        for (int j = 0; j < nCount; j++)
                        {
                            XYZ pt = ptAry[j];
                            pts.Add(new Pt2D(pt.X * 304.8, pt.Y * 304.8));
                        }
                    }
                    boundary2D.Add(pts);
                }
            }
        }

        /// <summary>
        /// Fills the empty list orders with signed 1-based indices that chain the curves end to
        /// end. +k means curve k is walked from end 0 to end 1, and -k means it is walked the other
        /// way. Matching uses the untransformed curves. trans is used only for the final
        /// orientation check.
        /// </summary>
        public static void OrderCurves(CurveArray curveAry, List<int> orders, Transform trans)
        {
            if (curveAry.Size < 2)
                return;
            for (int i = 0; i < curveAry.Size; i++)
            {
                if (i == 0)
                {
                    // Curve 1, walked forward, always starts the chain.
                    orders.Add(1);
                    continue;
                }
                // The previous pass found no curve joining the chain, so the order stays partial
                // and the orientation step is skipped.
                if (orders.Count != i)
                {
                    return;
                }
                Curve curveSelf = curveAry.get_Item(Math.Abs(orders[i - 1]) - 1);
                XYZ ptLinkSelf = null;
                // The free end of the previous curve is where the chain continues: end 1 if it was
                // walked forward, end 0 if reversed.
                if (orders[i - 1] < 0)
                    ptLinkSelf = GetEndPoint(curveSelf, 0);
                else
                    ptLinkSelf = GetEndPoint(curveSelf, 1);
                // j starts at 1 because curve 1 (index 0) is already first. Curves already in
                // orders, in either direction, are skipped.
                for (int j = 1; j < curveAry.Size; j++)
                {
                    if (orders.Contains(j + 1))
                        continue;
                    if (orders.Contains(-j - 1))
                        continue;

                    //两条边连接起来
                    Curve curveBiger = curveAry.get_Item(j);
                    XYZ ptLinkBig0 = GetEndPoint(curveBiger, 0);
                    XYZ ptLinkBig1 = GetEndPoint(curveBiger, 1);
                    // A start that touches the free end keeps the direction (+j+1). An end that
                    // touches it reverses the curve (-(j+1)). The first match wins.
                    if (ptLinkBig0.IsAlmostEqualTo(ptLinkSelf))
                    {
                        orders.Add(j + 1);
                        break;
                    }
                    if (ptLinkBig1.IsAlmostEqualTo(ptLinkSelf))
                    {
                        orders.Add(-j - 1);
                        break;
                    }
                }
            }
            // Covers a failure to place the last curve, which the check inside the loop cannot
            // catch.
            if (orders.Count != curveAry.Size)
                return;
            // Orientation is judged from the turn at the vertex shared by the first two chained
            // curves: start of curve 1, shared point, far end of curve 2. Example: (0,0)→(1,0)
            // followed by reversed (0,1)→(1,0) gives a positive Z, a counterclockwise turn, so the
            // order is kept.
            Curve curve1 = curveAry.get_Item(0).CreateTransformed(trans);
            Curve curve2 = curveAry.get_Item(Math.Abs(orders[1]) - 1).CreateTransformed(trans);
            XYZ normal1 = new XYZ();
            XYZ normal2 = new XYZ();
            XYZ commonMid = new XYZ();
            if (orders[0] < 0)
                normal1 = GetEndPoint(curve1, 1);
            else
                normal1 = GetEndPoint(curve1, 0);
            if (orders[1] < 0)
            {
                normal2 = GetEndPoint(curve2, 1);
                commonMid = GetEndPoint(curve2, 0);
            }
            else
            {
                normal2 = GetEndPoint(curve2, 0);
                commonMid = GetEndPoint(curve2, 1);
            }
            XYZ normal = GeometryUtil.GetNormal(normal1, normal2, commonMid);
            if (normal.Z < 0)
            {
                // A clockwise turn flips the whole chain: the order is reversed and every sign
                // negated. Example: [1,-3,2] becomes [2,-3,1] and then [-2,3,-1].
                orders.Reverse(0, orders.Count);
                for (int j = 0; j < orders.Count; j++)
                    orders[j] = orders[j] * -1;
            }
        }

        /// <summary>
        /// 此函数托管sdk都是遵守逆时针方向
        /// </summary>
        /// <param name="curveAry"></param>
        /// <param name="boundary2D"></param>
        public static void ConvertCurves2D(IList<XYZ> curveAry, Boundary2D boundary2D)
        {
            // Same orientation rule as the single-curve case of the overload above, but the points
            // are used as given, with no transform. Fewer than three points add nothing.
            List<Pt2D> pts = new List<Pt2D>();
            if (curveAry.Count < 3)
                return;
            XYZ ptNormal = GetNormal(curveAry[0], curveAry[1], curveAry[2]);
            if (ptNormal.Z < 0)
            {
                int nCount = curveAry.Count;
                for (int j = nCount - 1; j >= 0; j--)
                {
                    XYZ pt = curveAry[j];
                    pts.Add(new Pt2D(pt.X * 304.8, pt.Y * 304.8));
                }
            }
            else
            {
                int nCount = curveAry.Count;
                for (int j = 0; j < nCount; j++)
                {
                    XYZ pt = curveAry[j];
                    pts.Add(new Pt2D(pt.X * 304.8, pt.Y * 304.8));
                }
            }
            boundary2D.Add(pts);
        }
        /// <summary>
        /// 计算出面的边界
        /// </summary>
        /// <param name="face"></param>
        /// <param name="dLen"></param>
        /// <returns></returns>
        public static EdgeArray GetOutLoop(PlanarFace face, ref double dLen)
        {
            // Picks the loop with the greatest total approximate edge length and returns that
            // length through dLen. Ties keep the earlier loop because the comparison is strict.
            EdgeArrayArray loops = face.EdgeLoops;
            EdgeArray tmp = loops.get_Item(0);
            dLen = 0;
            foreach (Edge edge in tmp)
                dLen += edge.ApproximateLength;
            for (int i = 1; i < loops.Size; i++)
            {
                double dLenTmp = 0;
                EdgeArray curAry = loops.get_Item(i);
                foreach (Edge edge in curAry)
                    dLenTmp += edge.ApproximateLength;
                if (dLenTmp > dLen)
                {
                    tmp = curAry;
                    dLen = dLenTmp;
                }
            }
            return tmp;
        }

        /// <summary>
        /// 计算出面的边界
        /// </summary>
        /// <param name="face"></param>
        /// <param name="dLen"></param>
        /// <returns></returns>
        public static EdgeArray GetInLoop(PlanarFace face, ref double dLen)
        {
            // Mirror of GetOutLoop: picks the loop with the smallest total edge length. With a
            // single loop, both return that loop.
            EdgeArrayArray loops = face.EdgeLoops;
            EdgeArray tmp = loops.get_Item(0);
            dLen = 0;
            foreach (Edge edge in tmp)
                dLen += edge.ApproximateLength;
            for (int i = 1; i < loops.Size; i++)
            {
                double dLenTmp = 0;
                EdgeArray curAry = loops.get_Item(i);
                foreach (Edge edge in curAry)
                    dLenTmp += edge.ApproximateLength;
                if (dLenTmp < dLen)
                {
                    tmp = curAry;
                    dLen = dLenTmp;
                }
            }
            return tmp;
        }

        public static bool CutPolyWidthRange(FloorRange range, IList<Pt3D> ptAll, ref IList<Pt3D> res)
        {
            return false;
        }

        public static bool TryGetRectSection(PlanarFace face, ref double dWidth, ref double dHeight)
        {
            return true;
        }
        /// <summary>
        /// 获得族实例里面的Geometry，Symbol和Instance
        /// </summary>
        public static void CollectGeometryInstance(GeometryElement geomElem, IList<GeometryInstance> gIns)
        {
            if (geomElem == null)
                return;
            // Only direct children are checked. GeometryInstances nested inside symbol geometry
            // are not visited. Found instances are appended to the caller's gIns.
            System.Collections.Generic.IEnumerator<GeometryObject> geomObjEye = geomElem.GetEnumerator();
            while (geomObjEye.MoveNext())
            {
                GeometryInstance geomObj = (geomObjEye.Current as GeometryInstance);
                if (geomObj != null)
                    gIns.Add(geomObj);
            }
        }
        /// <summary>
        /// 获得族Solid和Mesh
        /// bOnlyGetFromInc实例里面的solid是否都转到项目的坐标系下
        /// </summary>
        public static void CollectSolidMeshGeometry(GeometryElement geomElem, IList<Solid> solids, IList<Mesh> meshs, IList<GeometryElement> inss, bool bOnlyGetFromInc = false, bool bCheck = true)
        {
            // Recurses through GeometryInstances. Every visited GeometryElement, starting with
            // this one, is recorded in inss, and solids and meshes are appended to the caller's
            // lists.
            if (geomElem == null)
                return;
            inss.Add(geomElem);
            System.Collections.Generic.IEnumerator<GeometryObject> geomObjEye = geomElem.GetEnumerator();
            while (geomObjEye.MoveNext())
            {
                GeometryObject geomObj = geomObjEye.Current;
                if (geomObj != null)
                {
                    if (geomObj is Solid)
                    {
                        Solid solid = (geomObj as Solid);
                        // With bCheck true, solids with no faces or no positive volume are
                        // dropped. With bCheck false, every solid is kept.
                        if ((solid.Faces.Size > 0 && solid.Volume > 0) || bCheck == false)
                        {
                            // With bOnlyGetFromInc true, solids and meshes at this level are
                            // skipped and only instance content is collected.
                            if (!bOnlyGetFromInc)
                                solids.Add(solid);
                        }
                    }
                    else
                        if (geomObj is Mesh)
                        {
                            Mesh mesh = (geomObj as Mesh);
                            if (!bOnlyGetFromInc) 
                                meshs.Add(mesh);
                        }
                        else
                            if (geomObj is GeometryInstance)
                            {
                                GeometryInstance geomIns = (geomObj as GeometryInstance);
                                GeometryElement geomElemInner = null;
                                // Passing the instance transform gives the symbol geometry in the
                                // instance's placement. Without it, the geometry stays in the
                                // symbol's own coordinates.
                                if (!bOnlyGetFromInc)
                                    geomElemInner = geomIns.GetSymbolGeometry(geomIns.Transform);
                                else
                                    geomElemInner = geomIns.GetSymbolGeometry();
                                if (geomElemInner != null)
                                {
                                    // The recursive call passes neither flag, so both defaults
                                    // apply below this level. Nested solids are always checked,
                                    // and nested instances are always transformed.
                                    CollectSolidMeshGeometry(geomElemInner, solids, meshs, inss);
                                }
                            }
                }
            }
        }
        /// <summary>
        /// 获取一个构件所有的solid
        /// </summary>
        /// <param name="op"></param>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static IList<Solid> GetElemSolids(Options op, Element elem)
        {
            IList<Solid> listSolid = new List<Solid>();
            IList<Mesh> listMesh = new List<Mesh>();
            IList<GeometryElement> listGeo = new List<GeometryElement>();
            CollectSolidMeshGeometry(elem.get_Geometry(op), listSolid, listMesh, listGeo);
            // Meshes cannot be used as solids here, so any mesh anywhere in the geometry makes the
            // call throw instead of returning part of the result.
            if (listMesh.Count != 0)
                throw new Exception("网格解析失败!");
            return listSolid;
        }

        public static Box3D GetElementBox(Options op, Element elem)
        {
            IList<Solid> listSolid = GetElemSolids(op, elem);
            Box3D boxRes = new Box3D();
            // The box starts inverted, so the first point sets both corners. If no solid has a
            // straight edge, the inverted box is returned as is.
            boxRes.Min = new Pt3D(double.MaxValue, double.MaxValue, double.MaxValue);
            boxRes.Max = new Pt3D(double.MinValue, double.MinValue, double.MinValue);
            //遍历solid
            foreach (Solid sol in listSolid)
            {
                FaceArray faceAry = sol.Faces;
                if (null == faceAry) continue;
                foreach (Face face in faceAry)
                {
                    EdgeArrayArray loopAry = face.EdgeLoops;
                    foreach (EdgeArray edgeAry in loopAry)
                    {
                        foreach (Edge edge in edgeAry)
                        {
                            // Only straight edges widen the box, through their two end points.
                            // Curved edges are skipped, so an arc bulging past its end points is
                            // not covered.
                            Line curve = edge.AsCurve() as Line;
                            if (null != curve)
                            {
                                //得到curve两个端点
                                XYZ ptStart = null;
                                XYZ ptEnd = null;
                                GetLineEndPoints(curve, ref ptStart, ref ptEnd);
                                JudgeBox3D(ref boxRes, ptStart);
                                JudgeBox3D(ref boxRes, ptEnd);
                            }
                        }
                    }
                }
            }
            return boxRes;
        }
        #region 3D box 相交关系判定
        /// <summary>
        /// 3D 扩张box， 判断点是否在3D box的内部、外部还是在边界上
        /// </summary>
        /// <param name="box"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool JudgeBox3D(ref Box3D box, XYZ point)
        {
            // Widens the box to include the point, axis by axis, and returns true only when no
            // side moved. A CompareValue result of 1 for Min, or -1 for Max, moves that side to
            // the point. Example: box (0,0,0)-(1,1,1) and point (2,0.5,0.5) set Max.X to 2 and
            // return false.
            bool bIn = true;
            if (MathUtil.CompareValue(box.Min.X, point.X) == 1)
            {
                box.Min.X = point.X;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Min.Y, point.Y) == 1)
            {
                box.Min.Y = point.Y;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Min.Z, point.Z) == 1)
            {
                box.Min.Z = point.Z;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Max.X, point.X) == -1)
            {
                box.Max.X = point.X;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Max.Y, point.Y) == -1)
            {
                box.Max.Y = point.Y;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Max.Z, point.Z) == -1)
            {
                box.Max.Z = point.Z;
                bIn = false;
            }
            return bIn;
        }
        /// <summary>
        /// 3D 扩张box， 判断点是否在3D box的内部、外部还是在边界上
        /// </summary>
        /// <param name="box"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool JudgeBox3D(Box3D box, Pt3D point)
        {
            // Same rule as the XYZ overload above, for a Pt3D point. Here the box is passed
            // without ref.
            bool bIn = true;
            if (MathUtil.CompareValue(box.Min.X, point.X) == 1)
            {
                box.Min.X = point.X;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Min.Y, point.Y) == 1)
            {
                box.Min.Y = point.Y;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Min.Z, point.Z) == 1)
            {
                box.Min.Z = point.Z;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Max.X, point.X) == -1)
            {
                box.Max.X = point.X;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Max.Y, point.Y) == -1)
            {
                box.Max.Y = point.Y;
                bIn = false;
            }
            if (MathUtil.CompareValue(box.Max.Z, point.Z) == -1)
            {
                box.Max.Z = point.Z;
                bIn = false;
            }
            return bIn;
        }
        /// <summary>
        /// 3D 扩张box， 判断3DBox的包含关系
        /// </summary>
        /// <param name="tagBox"></param>
        /// <param name="baseBox"></param>
        /// <returns></returns>
        public static IntersectionType JudgeBox3D(Box3D tagBox, Box3D baseBox)
        {
            // Containing and lying apart are decided axis by axis, before the base box is widened
            // below: the tag contains the base when it spans it on every axis, and lies apart when
            // it misses it on one axis.
            bool bContains = tagBox.Max.X >= baseBox.Max.X && tagBox.Max.Y >= baseBox.Max.Y && tagBox.Max.Z >= baseBox.Max.Z
                && tagBox.Min.X <= baseBox.Min.X && tagBox.Min.Y <= baseBox.Min.Y && tagBox.Min.Z <= baseBox.Min.Z;
            bool bApart = tagBox.Min.X > baseBox.Max.X || tagBox.Min.Y > baseBox.Max.Y || tagBox.Min.Z > baseBox.Max.Z
                || tagBox.Max.X < baseBox.Min.X || tagBox.Max.Y < baseBox.Min.Y || tagBox.Max.Z < baseBox.Min.Z;
            // bIn tests tagBox's Min corner and bOut its Max corner. Both must already lie inside
            // baseBox for the result to be Inside.
            bool bIn = JudgeBox3D(baseBox, tagBox.Min);
            bool bOut = JudgeBox3D(baseBox, tagBox.Max);
            // Inside is tested first, so equal boxes give Inside, not Contains.
            if (bIn && bOut)
            {
                return IntersectionType.Inside;
            }
            else if (bContains || bApart)
            {
                // Contains wins when a box both spans and misses the other. Example of the last
                // case: tag X 0–2 against base X 1–3, other axes equal, is neither, so the result
                // is Intersect.
                if (bContains)
                    return IntersectionType.Contains;
                else
                    return IntersectionType.Outside;
            }
            else
            {
                return IntersectionType.Intersect;
            }
        }
        #endregion        
        /// <summary>
        /// 从族定义中获取Transform，积分参考系下的
        /// </summary>
        /// <param name="geomElem"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Transform GetTransformFromFamilyInc(GeometryElement geomElem)
        {
            // Returns the Transform of the first GeometryInstance among the direct children, or
            // null when there is none.
            System.Collections.Generic.IEnumerator<GeometryObject> geomObjEye = geomElem.GetEnumerator();
            while (geomObjEye.MoveNext())
            {
                GeometryObject geomObj = geomObjEye.Current;
                var geom = geomObj as GeometryInstance;
                if (geom != null)
                {
                    return geom.Transform;
                }
            }
            return null;
        }

        public static bool SearchLoopByOrder(EdgeArray edgeAry, Face face, IList<XYZ> pts)
        {
            // A loop of fewer than two edges is rejected and pts is left unchanged.
            if (edgeAry.Size < 2)
            {
                return false;
            }
            foreach (Edge edge in edgeAry)
            {
                // Following the face gives each edge's curve in the face's loop direction, so
                // consecutive curves meet end to start.
                var curve = edge.AsCurveFollowingFace(face);
                if (null == curve)
                {
                    throw new Exception("面的轮廓数据有问题!");
                }
                IList<XYZ> vts = curve.Tessellate();
                // The last tessellated point is left out because it equals the next edge's first
                // point. Example: a square of four lines adds its four corners once each.
                for (int i = 0; i < vts.Count - 1; i++)
                {
                    pts.Add(vts[i]);
                }
            }
            return true;
        }
        /// <summary>
        /// 判定Solid是否不是曲面的
        /// </summary>
        /// <param name="solid"></param>
        /// <returns></returns>
        public static bool IsPlanarFaceSolid(Solid solid)
        {
            // True when every face is a PlanarFace. A solid with no faces also gives true.
            bool bPlanarFace = true;
            FaceArray faceAry = solid.Faces;
            foreach (Face face in faceAry)
            {
                PlanarFace planface = face as PlanarFace;
                if (planface == null)
                {
                    bPlanarFace = false;
                    break;
                }
            }
            return bPlanarFace;
        }
        /// <summary>
        /// 判定是否是地面拉伸
        /// </summary>
        /// <param name="solid"></param>
        /// <returns></returns>
        public static bool IsDirectionZExtrusion(Solid solid, Element elem)
        {
            // Accepts a solid with exactly two horizontal planar faces of equal area. Their Z
            // distance must also equal the element's bounding-box height, each within 1e-06.
            if (null == solid) return false;
            FaceArray faceAry = solid.Faces;
            if (null == faceAry) return false;
            IList<PlanarFace> faces = new List<PlanarFace>();
            foreach (Face face in faceAry)
            {
                PlanarFace pf = face as PlanarFace;
                //Z方向
                if (pf != null && (MultiVersionFunctions.GetPlanceFaceNormal(pf).Normalize().IsAlmostEqualTo(XYZ.BasisZ) || MultiVersionFunctions.GetPlanceFaceNormal(pf).Negate().Normalize().IsAlmostEqualTo(XYZ.BasisZ)))
                    faces.Add(pf);
            }
            // The faces are gathered by their normals, either +Z or -Z. Any count other than two,
            // such as a slab with a stepped top, is rejected.
            if (faces.Count != 2) return false;
            //两个相等
            if (!MathUtil.IsAlmostEqual(faces[0].Area, faces[1].Area, 1e-06))
                return false;
            // Example: a slab whose horizontal faces lie at Z 0 and 0.5, with an element box
            // height of 0.5, passes. Other geometry that makes the element taller makes it fail.
            double dLenMove = Math.Abs(faces[0].Origin.Z - faces[1].Origin.Z);
            var bounding = elem.get_BoundingBox(null);
            if (bounding != null)
            {
                //envelop是实时的box。
                double dLen = bounding.Max.Z - bounding.Min.Z;
                if (!(MathUtil.IsAlmostEqual(dLen, dLenMove, 1e-06)))
                    return false;
            }
            else
            {
                throw new Exception("获取Solid体的Box失败！不能判断是否地面拉伸");
            }
            return true;
        }
    }
}
