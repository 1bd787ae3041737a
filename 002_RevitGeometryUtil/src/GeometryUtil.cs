/*
 * Reads the geometry of Revit elements and works out points, curves and loops from it. Three entry
 * points read an element's geometry at fine detail. They include hidden objects for openings and
 * rebuild family instances from their original geometry placed by the instance's total transform.
 * They then either return that geometry or hand it to CollectSolidAndMesh, which walks nested
 * instances and appends solids and meshes to lists the caller owns. Face helpers pick the highest
 * or lowest edge of a planar face, find solid faces lying in the plane of reference faces, and
 * trace each such face's outer loop into a curve list keyed to its face. The remaining methods are
 * standalone point, line and arc tests: left-of, projection, extension, turn direction and
 * connection.
 */
using Autodesk.Revit.DB;
using BraneDor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitGeometryUtil
{
    public partial class GeometryUtil
    {
        /// <summary>
        /// 应注意传进的 List<Solid> solids, List<Mesh> meshs 不能为空
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="solids"></param>
        /// <param name="meshs"></param>
        /// <param name="bSymbolGeometry"></param>
        public static void GetSolidsAndMeshs(Element elem, ref List<Solid> solids, ref List<Mesh> meshs, bool bSymbolGeometry = false)
        {
            // Fine detail asks Revit for the most detailed geometry representation, so small
            // features are not dropped before solids and meshes are collected.
            Options opt = new Options();
            //设置视图细节等级
            opt.DetailLevel = ViewDetailLevel.Fine;

            // Geometry of an opening is not visible in views, so without IncludeNonVisibleObjects
            // the call would return little or none of its solid.
            if (elem is Opening)
            {
                opt.IncludeNonVisibleObjects = true;
            }

            //首先获得图元的实例集合几何GeometryNeometry
            GeometryElement geomElem = elem.get_Geometry(opt);

            // A family instance's geometry is replaced by its family definition's original
            // geometry moved into model position by the total transform. Without the second step
            // the solids would sit at the family's own origin.
            if (elem is FamilyInstance)
            {
                FamilyInstance inst = elem as FamilyInstance;
                geomElem = inst.GetOriginalGeometry(opt);//返回的是原始的几何形状
                geomElem = geomElem?.GetTransformed(inst.GetTotalTransform());
            }

            // An element with no geometry leaves both lists untouched instead of failing; results
            // are appended, so lists passed in must already exist.
            if (geomElem != null)
                CollectSolidAndMesh(geomElem, ref solids, ref meshs, bSymbolGeometry);
        }

        /// <summary>
        /// 通过包围盒获取图元插入点坐标
        /// </summary>
        public static XYZ GetInsertPtbyBox(Element elem)
        {
            // Only the solids are used; meshes are gathered only because GetSolidsAndMeshs fills
            // both lists.
            List<Solid> solids = new List<Solid>();
            List<Mesh> meshs = new List<Mesh>();
            GetSolidsAndMeshs(elem, ref solids, ref meshs);
            // A null view asks for the element's model bounding box, which may itself be null.
            BoundingBoxXYZ bBox = elem.get_BoundingBox(null);
            // The first solid's box replaces the element's box. Without solids the element box is
            // used; without that either, there is no insertion point.
            if (solids.Count != 0)
                bBox = solids[0].GetBoundingBox();
            if (bBox == null)
                return null;
            //在没有使用最小的外接box的时候，测量得到的外接box的角度有错误，以下计算box range的方法使得误差较小
            XYZ midPt = MidPt(bBox.Transform.OfPoint(bBox.Min), bBox.Transform.OfPoint(bBox.Max));

            // The result is the midpoint of the box diagonal in model coordinates; for a box from
            // (0,0,0) to (4,2,6) it is (2,1,3).
            return midPt;
        }

        /// <summary>
        /// 获取图元的可变换的几何元素，该元素中包含solid和mesh
        /// </summary>
        public static GeometryElement GetGeometryElement(Element elem, Transform tr = null)
        {
            // A null transform becomes the identity, so calling with one argument returns the
            // element's geometry unchanged.
            if (tr == null)
            {
                tr = Transform.Identity;
            }
            Options opt = new Options();
            //设置视图细节等级
            opt.DetailLevel = ViewDetailLevel.Fine;

            if (elem is Opening)
            {
                opt.IncludeNonVisibleObjects = true;
            }

            //首先获得图元的实例集合几何GeometryNeometry
            GeometryElement geomElem = elem.get_Geometry(opt);

            if (elem is FamilyInstance)
            {
                FamilyInstance inst = elem as FamilyInstance;
                geomElem = inst.GetOriginalGeometry(opt);//返回的是原始的几何形状
                geomElem = geomElem?.GetTransformed(inst.GetTotalTransform());
            }
            // With no transform given, the identity is used, so the geometry is returned as
            // collected. An element without geometry gives null.
            return geomElem?.GetTransformed(tr);
        }

        /// <summary>
        /// Same collection as the overload without a transform, but the whole result is moved by
        /// the given transform before its solids and meshes are appended.
        /// </summary>
        public static void GetSolidsAndMeshs(Element elem, Transform transform, ref List<Solid> solids, ref List<Mesh> meshs, bool bSymbolGeometry = false)
        {
            Options opt = new Options();
            //设置视图细节等级
            opt.DetailLevel = ViewDetailLevel.Fine;

            if (elem is Opening)
            {
                opt.IncludeNonVisibleObjects = true;
            }

            //首先获得图元的实例集合几何GeometryNeometry
            GeometryElement geomElem = elem.get_Geometry(opt);
            if (elem is FamilyInstance)
            {
                FamilyInstance inst = elem as FamilyInstance;
                geomElem = inst.GetOriginalGeometry(opt);//返回的是原始的几何形状
                geomElem = geomElem?.GetTransformed(inst.GetTotalTransform());
            }
            // The caller's transform is applied last, to the geometry in model coordinates, as
            // GetGeometryElement does.
            geomElem = geomElem?.GetTransformed(transform);//应用变换

            if (geomElem != null)
                CollectSolidAndMesh(geomElem, ref solids, ref meshs, bSymbolGeometry);
        }

        /// <summary>
        /// Uses the Z component of the 2D cross product of (end − st) and (pt − st); Z values are
        /// ignored. For st (0,0), end (1,0), pt (0,1) the value is 1·1 − 0·0 = 1, so the point is
        /// on the left. A point on the line gives 0 and so counts as not left.
        /// </summary>
        public static bool PtOnLeft(XYZ st, XYZ end, XYZ pt)
        {
            double left = (end.X - st.X) * (pt.Y - st.Y) - (end.Y - st.Y) * (pt.X - st.X);

            return left > 0;
        }

        /// <summary>
        /// Tests whether the middle of the left curve lies to the left of the right curve's local
        /// direction. The tangent is taken where the midpoint projects onto the right curve, and a
        /// point one unit along it stands in for the direction.
        /// </summary>
        public static bool ptOnLeft(Curve left, Curve right)
        {
            // The true flag makes 0.5 a normalized parameter, so this is the curve's middle
            // whatever its raw parameter range.
            XYZ midPt = left.Evaluate(0.5, true);
            var ints = right.Project(midPt);
            XYZ projPt = ints.XYZPoint;

            var p = right.ComputeNormalizedParameter(ints.Parameter);

            // ComputeDerivatives returns a transform whose BasisX is the first derivative, the
            // tangent, at the normalized parameter p.
            var tf = right.ComputeDerivatives(p, true);

            var dirPt = ints.XYZPoint + tf.BasisX * 1;

            return PtOnLeft(projPt, dirPt, midPt);
        }


        /// <summary>
        /// 判断取两个曲线在0.5出的切线方向不同，使用判断向量的夹角小于10度表达
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool IsDirectionSame(Curve left, Curve right)
        {
            // Curves of different runtime types are never the same direction, even when
            // geometrically parallel.
            if (left.GetType() != right.GetType()) return false;

            if (left is Line)
            {
                var l = left as Line;
                var r = right as Line;

                // Lines must have almost equal unit directions, so two lines running opposite ways
                // return false.
                if (l.Direction.IsAlmostEqualTo(r.Direction))
                    return true;
            }
            else if (left is Arc)
            {
                var l = left as Arc;
                var r = right as Arc;

                // For arcs, the left arc's midpoint is projected onto the right arc, and the
                // tangents at the two points are compared.
                var midPt = l.Evaluate(0.5, true);
                var ints = r.Project(midPt);
                var p = right.ComputeNormalizedParameter(ints.Parameter);

                var tr = r.ComputeDerivatives(p, true);
                var tl = l.ComputeDerivatives(0.5, true);

                // Math.PI / 18 is 10 degrees; AngleTo returns 0 to π, so the test passes when the
                // tangents differ by less than that. Types other than Line and Arc fall through to
                // false.
                if (tr.BasisX.AngleTo(tl.BasisX) < Math.PI / 18)
                    return true;

            }

            return false;
        }

        /// <summary>
        /// 输入的在被传入的时候是至少带两个为空的list，遍历出所有的solid和mesh
        /// </summary>
        /// <param name="ge"></param>
        /// <param name="solids"></param>
        /// <param name="meshs"></param>
        /// <param name="bSymbolGeometry"></param>
        public static void CollectSolidAndMesh(GeometryElement ge, ref List<Solid> solids, ref List<Mesh> meshs, bool bSymbolGeometry = false)
        {
            // Recursion goes one level per nested GeometryInstance, so geometry from families
            // within families is flattened into the same two lists.
            foreach (GeometryObject obj in ge)
            {
                if (obj == null)
                    continue;

                if (obj is Solid)
                {
                    Solid solid = obj as Solid;
                    // Solids with no faces or zero volume are dropped; empty solids of this kind
                    // are common in Revit geometry and would otherwise pollute the result.
                    if (solid.Faces.Size > 0 && solid.Volume > 0.0)
                        solids.Add(solid);
                }
                else if (obj is Mesh)
                {
                    Mesh mesh = obj as Mesh;
                    meshs.Add(mesh);
                }
                else if (obj is GeometryInstance)
                {
                    GeometryInstance instance = obj as GeometryInstance;
                    // With bSymbolGeometry the family's symbol geometry is fetched with the
                    // instance's own transform applied; otherwise the instance geometry already
                    // placed in model space is used. Both forms give model-positioned geometry for
                    // that level.
                    GeometryElement symbolElem = bSymbolGeometry ? instance.GetSymbolGeometry(instance.Transform) : instance.GetInstanceGeometry();
                    if (symbolElem != null)
                    {
                        CollectSolidAndMesh(symbolElem, ref solids, ref meshs, bSymbolGeometry);
                    }
                }
            }
        }

        /// <summary>
        /// 获取刚体的solid，若存在网格造成获取solid失败，则报错
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static IList<Solid> GetElemSolids(Element elem)
        {
            // Default options are used here, not the fine detail level set by the other readers.
            Options opt = new Options();
            GeometryElement geoElem = null;
            if (elem is FamilyInstance)
                geoElem = (elem as FamilyInstance).GetOriginalGeometry(opt);
            else
                geoElem = elem.get_Geometry(opt);
            IList<Solid> solidsResult = new List<Solid>();
            IList<Mesh> meshsResult = new List<Mesh>();
            IList<GeometryElement> geomInstsResult = new List<GeometryElement>();
            CollectSolidMeshGeometry(geoElem, solidsResult, meshsResult, geomInstsResult, false, true);
            // Any mesh in the collected geometry makes the whole call fail, so a caller gets
            // either only solids or an exception.
            if (meshsResult.Count != 0) throw new Exception("网格解析失败!");
            return solidsResult;
        }

        /// <summary>
        /// The edge is chosen by the Z value of the midpoint of its two end points, not of the
        /// curve itself; for an arc this is the chord's middle. With ties the first curve found
        /// wins, and an empty curve array gives null.
        /// </summary>
        public static XYZ GetTopEdgeCenter(PlanarFace face)
        {
            XYZ uppermostPt = null;
            CurveArray curveArray = new CurveArray();
            bool result = GeometryUtil.GetFaceCurves(face, ref curveArray);
            foreach (Curve curve in curveArray)
            {
                XYZ midPt = GeometryUtil.MidPoint(curve.GetEndPoint(0), curve.GetEndPoint(1));
                if (uppermostPt == null)
                    uppermostPt = midPt;
                else
                {
                    if (midPt.Z > uppermostPt.Z)
                    {
                        uppermostPt = midPt;
                    }
                }
            }
            return uppermostPt;
        }

        /// <summary>
        /// Mirrors GetTopEdgeCenter with the lowest chord midpoint; ties keep the first curve and
        /// no curves give null.
        /// </summary>
        public static XYZ GetBottomEdgeCenter(PlanarFace face)
        {
            XYZ lowermostPt = null;
            CurveArray curveArray = new CurveArray();
            bool result = GeometryUtil.GetFaceCurves(face, ref curveArray);
            foreach (Curve curve in curveArray)
            {
                XYZ midPt = GeometryUtil.MidPoint(curve.GetEndPoint(0), curve.GetEndPoint(1));
                if (lowermostPt == null)
                    lowermostPt = midPt;
                else
                {
                    if (midPt.Z < lowermostPt.Z)
                    {
                        lowermostPt = midPt;
                    }
                }
            }
            return lowermostPt;
        }

        /// <summary>
        /// Returns the curve itself rather than its midpoint, chosen by the same
        /// highest-chord-midpoint rule; null when the face yields no curves.
        /// </summary>
        public static Curve GetTopCurve(PlanarFace face)
        {
            XYZ uppermostPt = null;
            Curve topCurve = null;
            CurveArray curveArray = new CurveArray();
            bool result = GeometryUtil.GetFaceCurves(face, ref curveArray);
            foreach (Curve curve in curveArray)
            {
                XYZ midPt = GeometryUtil.MidPoint(curve.GetEndPoint(0), curve.GetEndPoint(1));
                if (uppermostPt == null)
                {
                    uppermostPt = midPt;
                    topCurve = curve;
                }
                else
                {
                    if (midPt.Z > uppermostPt.Z)
                    {
                        uppermostPt = midPt;
                        topCurve = curve;
                    }
                }
            }
            return topCurve;
        }

        /// <summary>
        /// Counterpart of GetTopCurve that keeps the curve whose chord midpoint has the smallest Z.
        /// </summary>
        public static Curve GetBottomCurve(PlanarFace face)
        {
            XYZ lowermostPt = null;
            Curve lowermostCurve = null;
            CurveArray curveArray = new CurveArray();
            bool result = GeometryUtil.GetFaceCurves(face, ref curveArray);
            foreach (Curve curve in curveArray)
            {
                XYZ midPt = GeometryUtil.MidPoint(curve.GetEndPoint(0), curve.GetEndPoint(1));
                if (lowermostPt == null)
                {
                    lowermostPt = midPt;
                    lowermostCurve = curve;
                }
                else
                {
                    if (midPt.Z < lowermostPt.Z)
                    {
                        lowermostPt = midPt;
                        lowermostCurve = curve;
                    }
                }
            }
            return lowermostCurve;
        }

        public static XYZ MidPoint(XYZ pt1, XYZ pt2)
        {
            // Component-wise average; (0,0,0) and (2,4,6) give (1,2,3).
            return new XYZ((pt1.X + pt2.X) / 2, (pt1.Y + pt2.Y) / 2, (pt1.Z + pt2.Z) / 2);
        }

        public static XYZ MidPt(XYZ pt1, XYZ pt2)
        {
            return new XYZ(MathUtil.Average(pt1.X, pt2.X), MathUtil.Average(pt1.Y, pt2.Y), MathUtil.Average(pt1.Z, pt2.Z));
        }
        public static UV MidPt(UV pt1, UV pt2)
        {
            return new UV(MathUtil.Average(pt1.U, pt2.U), MathUtil.Average(pt1.V, pt2.V));
        }
        /// <summary>
        /// Elevations are read from the wall's model bounding box, so both start values equal both
        /// end values and a sloped top is reported by its box.
        /// </summary>
        public static void GetWallFourVertexLevel(Wall wall, out double dStButtomElev, out double dStTopElev, out double dEndButtomElev, out double dEndTopElev)
        {
            dStButtomElev = 0;
            dStTopElev = 0;
            dEndButtomElev = 0;
            dEndTopElev = 0;
            Curve wallBaseCurve = ((wall.Location as LocationCurve).Curve);
            BoundingBoxXYZ box = wall.get_BoundingBox(null);
            // Revit's internal length unit is feet; 304.8 / 1000 turns feet into meters, so a box
            // bottom at 10 ft gives 3.048.
            dStButtomElev = box.Min.Z * 304.8 / 1000; //meter
            dStTopElev = box.Max.Z * 304.8 / 1000;
            dEndButtomElev = box.Min.Z * 304.8 / 1000;
            dEndTopElev = box.Max.Z * 304.8 / 1000;
        }

        /// <summary>
        /// 按方向获取图元长度
        /// </summary>
        /// <param name="element"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static double GetLengthByDirection(Element element, XYZ dir)
        {//暂时用box求长度的方式获取长度,如果点动了，结果不保证正确
            // The bounding box is axis aligned in model space, so for a rotated element the result
            // measures the box, not the element.
            BoundingBoxXYZ bBox = element.get_BoundingBox(null);
            if (bBox == null) return 0;
            XYZ minPt = bBox.Min;
            XYZ maxPt = bBox.Max;

            // Both box corners are projected onto a line through the origin along dir, and the
            // distance between their projections is returned. For min (0,0,0), max (2,3,0) and dir
            // (1,0,0) the result is 2.
            Line line = Line.CreateUnbound(XYZ.Zero, dir);

            //投影到0坐标轴的方向上，就是这个方向上的点
            IntersectionResult result = line.Project(minPt);
            XYZ transPt = result.XYZPoint;
            result = line.Project(maxPt);
            XYZ transPt2 = result.XYZPoint;

            return transPt.DistanceTo(transPt2);
        }

        /// <summary>
        /// CODE->4051-4053等代码调用，生成外部闭合轮廓
        /// </summary>
        /// <param name="solids"></param>
        /// <param name="oReferenceFace"></param>
        /// <returns></returns>
        public static Dictionary<List<Curve>, PlanarFace> GetOutLoop(List<Solid> solids, List<PlanarFace> oReferenceFace)
        {
            // Solid faces lying in the plane of any reference face are found first, then each face
            // is turned into its outer loop; with no such faces the dictionary is returned empty.
            Dictionary<List<Curve>, PlanarFace> oOutProfiles = new Dictionary<List<Curve>, PlanarFace>();

            var oOverlapPlanceFaces = GetOverlapFaces(solids, oReferenceFace);

            if (oOverlapPlanceFaces.Count > 0)
            {
                oOutProfiles = GetOutLoop(oOverlapPlanceFaces);
            }

            return oOutProfiles;
        }

        /// <summary>
        /// 求出solid与当前切割刀面重叠的Planar面
        /// </summary>
        /// <param name="oSolid"></param>
        /// <param name="oReferenceFace"></param>
        /// <returns></returns>
        public static List<PlanarFace> GetOverlapFaces(Solid oSolid, List<PlanarFace> oReferenceFace)
        {
            List<PlanarFace> oDestFaces = new List<PlanarFace>();
            // SplitVolumes separates the solid into its disjoint volumes, so faces of every
            // separate piece are examined.
            IList<Solid> surfaceBodies = SolidUtils.SplitVolumes(oSolid);
            foreach (Solid solid in surfaceBodies)
            {
                FaceArray faceArray = solid.Faces;
                for (int i = 0; i < faceArray.Size; i++)
                {
                    Autodesk.Revit.DB.Face face = faceArray[i];
                    PlanarFace oX = face as PlanarFace;
                    if (null != oX)
                    {
                        foreach (PlanarFace oY in oReferenceFace)
                        {
                            // The break stops a face from being added again when several reference
                            // faces share its plane.
                            if (IsTwoPlanceFaceOverlap(oX, oY))
                            {
                                oDestFaces.Add(oX);
                                break;
                            }
                        }
                    }
                }
            }

            return oDestFaces;
        }

        /// <summary>
        /// 判断两个planarFace是否重合或者平行
        /// 只做最基本的判断  在一条直线上，能做平面上判断
        /// </summary>
        /// <param name="oSourceFace"></param>
        /// <param name="oDestFace"></param>
        /// <returns></returns>
        private static bool IsTwoPlanceFaceOverlap(PlanarFace oSourceFace, PlanarFace oDestFace)
        {
            try
            {
                // Normals are unit-normalized so IsAlmostEqualTo compares directions alone; a same
                // or reversed normal means the planes are parallel.
                XYZ sourceNormal = MultiVersionFunctions.GetPlanceFaceNormal(oSourceFace).Normalize();
                XYZ destNormal = MultiVersionFunctions.GetPlanceFaceNormal(oDestFace).Normalize();

                if (sourceNormal.IsAlmostEqualTo(destNormal) ||
                    sourceNormal.IsAlmostEqualTo(destNormal.Negate())) //重合或者平行
                {
                    // One point of the source face, the start of its first edge, is tested against
                    // the destination's plane. Parallel planes hold that point only when they are
                    // the same plane.
                    XYZ pt1 = oSourceFace.EdgeLoops[0][0].AsCurve().GetEndPoint(0);

                    EdgeArray offset0 = oDestFace.EdgeLoops[0];
                    Curve curve0 = offset0[0].AsCurve();
                    Curve curve1 = offset0[1].AsCurve();
                    XYZ pt2 = curve0.GetEndPoint(0);
                    XYZ pt3 = curve0.GetEndPoint(1);
                    // The third plane point is the end of the second edge that is not shared with
                    // the first edge, so the three points are not all on one line when the first
                    // two edges meet at a corner.
                    XYZ pt4 = curve1.GetEndPoint(1);

                    if (!(curve1.GetEndPoint(0).IsAlmostEqualTo(pt2) || curve1.GetEndPoint(0).IsAlmostEqualTo(pt3)))
                    {
                        pt4 = curve1.GetEndPoint(0);
                    }

                    GPlanFace face = new GPlanFace(pt2, pt3, pt4);
                    //用平面来判断sourceFace在不在某个面上
                    if (MathUtil.IsAlmostEqual(face.getDis(pt1), 0, 0.00001))
                    {
                        return true;
                    }

                    return false;
                }

                return false;
            }
            catch (Exception e)
            {
                string str = e.Message;
                // Any failure, such as a face without edges or loops, is treated as no overlap.
                return false;
            }
        }


        /// <summary>
        /// solids里的solid是用vdc分割了 两份整合在一个list里传进来求 两个
        /// </summary>
        /// <param name="solids"></param>
        /// <param name="oReferenceFace"></param>
        /// <returns></returns>
        public static List<PlanarFace> GetOverlapFaces(List<Solid> solids, List<PlanarFace> oReferenceFace)
        {
            List<PlanarFace> oPlanceFaces = new List<PlanarFace>();

            foreach (Solid oSolid in solids)
            {
                List<PlanarFace> oFaces = GetOverlapFaces(oSolid, oReferenceFace);

                oPlanceFaces.AddRange(oFaces);
            }

            return oPlanceFaces;
        }

        /// <summary>
        /// A null face or a face with no loops gives an empty list.
        /// </summary>
        public static List<Curve> GetOutLoop(PlanarFace oFace)
        {
            List<Curve> oProfile = new List<Curve>();
            if (oFace == null) return oProfile;

            EdgeArrayArray dest = oFace.EdgeLoops;

            XYZ normal = MultiVersionFunctions.GetPlanceFaceNormal(oFace);

            EdgeArray outEdges = null;

            //solid拉伸出来的planarFace怎么会有多个回路？数量多余1个，会不会错？应以最大的回路为准吧
            double area = double.MinValue;
            for (int i = 0; i < dest.Size; i++)
            {
                EdgeArray arr = dest[i];
                var tmp = CalPolygonArea(normal, arr);
                if (tmp > area)
                {
                    area = tmp;
                    outEdges = arr;
                }
            }

            if (outEdges == null) return oProfile;

            for (int j = 0; j < outEdges.Size; ++j)
            {
                Edge oEdge = outEdges[j];
                Curve o = oEdge.AsCurve();
                if (o != null)
                {
                    oProfile.Add(o);
                }
            }

            // AsLoop may reorder or adjust the curves; when it reports false the profile is
            // emptied so no partial loop is returned.
            if (!AsLoop(ref oProfile))
                oProfile.Clear();

            return oProfile;
        }

        /// <summary>
        /// 计算多边形面积，平面normal带朝向
        /// </summary>
        /// <param name="normal"></param>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static double CalPolygonArea(XYZ normal, List<XYZ> pts)
        {
            // Fan triangulation from the first point, dotted with the normal, gives a signed area.
            // For (0,0),(1,0),(1,1),(0,1) with normal +Z, the two triangles each add 1, and ×0.5
            // gives 1. Reversing the point order gives −1. Fewer than three points give 0, and an
            // empty list fails on pts[0].
            XYZ refer = pts[0];
            double area = 0;
            for (int i = 1; i <= pts.Count() - 2; i++)
            {
                var l1 = pts[(i + 1) % pts.Count()].Subtract(pts[i]);
                var l2 = refer.Subtract(pts[i]);
                area += normal.DotProduct(l1.CrossProduct(l2));
            }
            area *= 0.5;
            return area;
        }

        /// <summary>
        /// 计算多边形面积，平面normal带朝向
        /// </summary>
        /// <param name="normal"></param>
        /// <param name="loop"></param>
        /// <returns></returns>
        public static double CalPolygonArea(XYZ normal, EdgeArray loop)
        {
            List<XYZ> pts = new List<XYZ>();

            // Only each edge's start point is used, so curved edges count as straight chords in
            // the area.
            for (int i = 0; i < loop.Size; ++i)
            {
                Edge oEdge = loop[i];
                Curve o = oEdge.AsCurve();
                var e = o.GetEndPoint(0);
                pts.Add(e);
            }

            return CalPolygonArea(normal, pts);
        }

        /// <summary>
        /// 在PlanarFace集合中找出外轮廓
        /// </summary>
        /// <param name="oAllFace"></param>
        /// <returns></returns>
        public static Dictionary<List<Curve>, PlanarFace> GetOutLoop(List<PlanarFace> oAllFace)
        {
            Dictionary<List<Curve>, PlanarFace> oOutProfiles = new Dictionary<List<Curve>, PlanarFace>();
            foreach (PlanarFace oFace in oAllFace)
            {
                List<Curve> curves = GetOutLoop(oFace);
                // Profiles with two or fewer curves cannot enclose an area and are skipped. Each
                // key is a new list instance compared by reference, so two faces with equal curves
                // still get separate entries.
                if (curves.Count > 2)
                {

                    oOutProfiles.Add(curves, oFace);
                }
            }
            return oOutProfiles;
        }

        /// <summary>
        /// 求点在直线上的射影
        /// 若射影在直线上 则返回 true 目标点为射影点；
        /// 若不在直线段上 则返回 false 目标点为最近点
        /// </summary>
        /// <param name="source"></param>
        /// <param name="line"></param>
        /// <param name="destination"></param>
        public static bool CalProjectPoint(XYZ source, Line line, ref XYZ destination)
        {
            // An unbound line leaves destination untouched and returns false.
            if (!line.IsBound) return false;
            Line lineApproach = Line.CreateUnbound(line.Origin, line.Direction);
            IntersectionResult res = lineApproach.Project(source);
            // The projection is onto the infinite line, so destination is the foot of the
            // perpendicular even when it lies beyond the segment; the return value reports whether
            // its parameter falls inside the bound line.
            destination = res.XYZPoint;

            return line.IsInside(res.Parameter);
        }

        /// <summary>
        /// 计算点在直线上的射影垂直距离
        /// </summary>
        /// <param name="source"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public static double CalMinDistance2End(XYZ source, Line line)
        {
            // Despite the summary, this is the smaller distance to the two end points. For a line
            // from (0,0,0) to (10,0,0) and source (3,4,0) the distances are 5 and about 8.06, so 5
            // is returned. Unbound lines give 0.
            if (!line.IsBound) return 0;
            XYZ stPt = line.GetEndPoint(0);
            XYZ endPt = line.GetEndPoint(1);

            return Math.Min(stPt.DistanceTo(source), endPt.DistanceTo(source));
        }

        /// <summary>
        /// 将线段沿某个方向延长 line为目标 exPt为溢出点
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="dis"></param>
        /// <param name="line"></param>
        /// <param name="exPt"></param>
        public static Line ExtendLine(XYZ direction, double dis, Line line, ref XYZ exPt)
        {
            // The direction argument is used as a target point: the end point nearer to it is
            // moved dis units toward it.
            if (!line.IsBound) return null;

            try
            {
                XYZ pt1 = line.GetEndPoint(0);
                XYZ pt2 = line.GetEndPoint(1);
                //若前后相等
                if (pt1.IsAlmostEqualTo(direction))
                {
                    exPt = pt1;
                    return line;
                }
                if (pt2.IsAlmostEqualTo(direction))
                {
                    exPt = pt2;
                    return line;
                }
                //若不相等
                if (pt1.DistanceTo(direction) < pt2.DistanceTo(direction))
                {
                    // The start point is moved, and the new line runs from the old end to it, so
                    // the result's direction is reversed. For (0,0,0)-(10,0,0), target (−5,0,0)
                    // and dis 3 the result runs from (10,0,0) to (−3,0,0).
                    var newEndPt = pt1 + (direction - pt1).Normalize() * dis;
                    exPt = newEndPt;
                    return Line.CreateBound(pt2, newEndPt);
                }
                else
                {
                    // For (0,0,0)-(10,0,0), target (15,0,0) and dis 3, the end (10,0,0) is nearer
                    // and moves to (13,0,0); the line (0,0,0)-(13,0,0) is returned with exPt
                    // (13,0,0). A dis larger than the gap moves the point past the target.
                    var newEndPt = pt2 + (direction - pt2).Normalize() * dis;
                    exPt = newEndPt;
                    return Line.CreateBound(pt1, newEndPt);
                }
            }
            catch
            {
                // When building the line fails, the original line comes back, but exPt may already
                // hold the moved point.
                return line;
            }
        }

        /// <summary>
        /// 通过圆弧中点判断圆弧是顺时针还是逆时针
        /// </summary>
        /// <param name="arc"></param>
        /// <returns></returns>
        public static int GetArcType(Arc arc)
        {
            // Unbound, full-circle arcs get 3, the same code as a major arc turning left.
            if (!arc.IsBound)
            {
                return 3;
            }
            int curveType = -1;
            XYZ endPt1 = arc.GetEndPoint(0);
            XYZ endPt2 = arc.GetEndPoint(1);
            double dEndParam1 = arc.GetEndParameter(0);
            double dEndParam2 = arc.GetEndParameter(1);

            IList<XYZ> xyzs = arc.Tessellate();
            if (xyzs.Count < 2)
            {
                return curveType;
            }
            // The tessellation point in the middle of the list stands in for the arc's midpoint.
            XYZ midPt = xyzs[xyzs.Count / 2];
            // Z of the cross product (mid − start) × (end − mid) in XY: positive means the path
            // turns counterclockwise seen from +Z. The codes are 1 or 2 for an arc no longer than
            // half a circle and 3 or 4 for a longer one, where the odd code marks a positive turn.
            var left = (midPt.X - endPt1.X) * (endPt2.Y - midPt.Y) - (midPt.Y - endPt1.Y) * (endPt2.X - midPt.X);

            // πr is half the circumference, so this separates major arcs from minor ones.
            if (arc.Length > Math.PI * arc.Radius)
            {
                if (left > 0)
                {
                    curveType = 3;
                }
                else
                {
                    curveType = 4;
                }
            }
            else
            {
                if (left > 0)
                {
                    curveType = 1;
                }
                else
                {
                    curveType = 2;
                }
            }
            return curveType;
        }

        /// <summary>
        /// 通过Ellipse中点判断它是顺时针还是逆时针
        /// </summary>
        /// <param name="pSrc"></param>
        /// <returns></returns>
        public static int GetEllipseType(Ellipse pSrc)
        {
            int curveType = -1;
            XYZ endPt1 = pSrc.GetEndPoint(0);
            XYZ endPt2 = pSrc.GetEndPoint(1);
            double dEndParam1 = pSrc.GetEndParameter(0);
            double dEndParam2 = pSrc.GetEndParameter(1);

            IList<XYZ> xyzs = pSrc.Tessellate();
            // Fewer than two tessellation points give −1; otherwise the codes follow GetArcType.
            if (xyzs.Count < 2)
            {
                return curveType;
            }
            XYZ midPt = xyzs[xyzs.Count / 2];
            var left = (midPt.X - endPt1.X) * (endPt2.Y - midPt.Y) - (midPt.Y - endPt1.Y) * (endPt2.X - midPt.X);

            // RadiusX serves as the radius for the half-length test, so for unequal radii the
            // major or minor split is measured against that axis only.
            if (pSrc.Length > Math.PI * pSrc.RadiusX)
            {
                if (left > 0)
                {
                    curveType = 3;
                }
                else
                {
                    curveType = 4;
                }
            }
            else
            {
                if (left > 0)
                {
                    curveType = 1;
                }
                else
                {
                    curveType = 2;
                }
            }
            return curveType;
        }

        /// <summary>
        /// 判断两条Curve是否连接上了
        /// </summary>
        /// <param name="curve1"></param>
        /// <param name="curve2"></param>
        /// <returns></returns>
        public static bool IsConnect(Curve curve1, Curve curve2)
        {
            XYZ p1 = curve1.GetEndPoint(0);
            XYZ p2 = curve1.GetEndPoint(1);
            XYZ p3 = curve2.GetEndPoint(0);
            XYZ p4 = curve2.GetEndPoint(1);
            // Curves touch when any end point of one is almost equal to any end point of the
            // other; crossing in the middle does not count.
            if (p1.IsAlmostEqualTo(p3)
                || p1.IsAlmostEqualTo(p4)
                || p2.IsAlmostEqualTo(p3)
                || p2.IsAlmostEqualTo(p4))
                return true;

            return false;
        }

        public static double Distance2D(double X1, double Y1, double X2, double Y2)
        {
            // Plain XY distance; (0,0) to (3,4) gives 5.
            return Math.Sqrt((X1 - X2) * (X1 - X2) + (Y1 - Y2) * (Y1 - Y2));
        }
    }
}
