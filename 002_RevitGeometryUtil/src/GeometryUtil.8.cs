/*
 * Groups a Revit mesh's triangles into coplanar polygons of vertex indices, alongside stand-alone
 * helpers for 2D point lists, curve chains and plane equations. Triangles are bucketed by a
 * PlanarKey built from the unit normal and the plane's foot point. Each bucket's PlanarInfo maps
 * every vertex to the triangles that touch it. Loops of indices then grow by absorbing unused
 * neighbours that share an edge. GPlanFace gives signed distance and projection for a plane
 * through three points, and LoopWithArea with its comparer pairs a point loop with an area so
 * loops can be sorted by size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;

namespace RevitGeometryUtil
{
    public partial class GeometryUtil
    {
        /// <summary>
        /// Each entry returned is either a merged coplanar polygon or a single triangle, as mesh
        /// vertex indices. Every triangle lands in exactly one entry. Triangles whose normal cannot
        /// be computed are appended last as plain triples.
        /// </summary>
        public static IList<LinkedList<int>> ConvertTrianglesToPlanarFacets(Mesh mesh)
        {
            IList<LinkedList<int>> result = new List<LinkedList<int>>();
            int meshTriangleCount = mesh.NumTriangles;
            IList<int> cannotNormalizeTriangles = new List<int>();
            Dictionary<PlanarKey, PlanarInfo> planarFacetDictionary = new Dictionary<PlanarKey, PlanarInfo>();

            for (int i = 0; i < meshTriangleCount; i++)
            {
                MeshTriangle triangle = mesh.get_Triangle(i);
                XYZ p0 = triangle.get_Vertex(0);
                XYZ p1 = triangle.get_Vertex(1);
                XYZ p2 = triangle.get_Vertex(2);

                int meshVertex1 = (int)triangle.get_Index(0);
                int meshVertex2 = (int)triangle.get_Index(1);
                int meshVertex3 = (int)triangle.get_Index(2);

                XYZ crossProduct = null;

                try
                {
                    // Normalizing both edges before the cross product and again after gives a unit
                    // normal; if any step throws, the triangle goes to cannotNormalizeTriangles
                    // and skips plane grouping.
                    XYZ v1 = p1.Subtract(p0).Normalize();
                    crossProduct = v1.CrossProduct((p2 - p0).Normalize());
                    crossProduct = crossProduct.Normalize();
                }
                catch
                {
                    cannotNormalizeTriangles.Add(i);
                    continue;
                }
                // Compute the point on the normal line nearest to the origin:
                double scale = crossProduct.DotProduct(p0);
                // Example: normal (0,0,1) and p0 (3,4,5) give scale 5 and origin (0,0,5); every
                // point of that plane yields the same origin, so the key identifies the plane
                // rather than the triangle.
                XYZ planarOrigin = new XYZ(crossProduct.X * scale, crossProduct.Y * scale, crossProduct.Z * scale);

                PlanarInfo planarFacet = new PlanarInfo();

                PlanarKey PlanarFacetKey = new PlanarKey(crossProduct, planarOrigin);
                if (planarFacetDictionary.TryGetValue(PlanarFacetKey, out planarFacet))
                {
                    planarFacet.TriangleList.Add(i);
                }
                else
                {
                    planarFacet = new PlanarInfo();
                    planarFacet.TriangleList.Add(i);
                    planarFacetDictionary[PlanarFacetKey] = planarFacet;
                }

                // Registering all three vertices means every index later placed in a loop has a
                // key in TrianglesAtVertexList, so the indexer used while growing loops finds it.
                planarFacet.AddTriangleIndexToVertexGrouping(i, meshVertex1);
                planarFacet.AddTriangleIndexToVertexGrouping(i, meshVertex2);
                planarFacet.AddTriangleIndexToVertexGrouping(i, meshVertex3);
            }

            // UsesTriangles is reset per plane, so merging never crosses from one plane into
            // another.
            foreach (var plannarFacet in planarFacetDictionary.Values)
            {
                //coplanar三角面的集合
                IList<int> TriangleIds = plannarFacet.TriangleList;
                //已经合并过的三角面
                HashSet<int> UsesTriangles = new HashSet<int>();

                var count = TriangleIds.Count;
                for (int i = 0; i < count; i++)
                {
                    int id = TriangleIds[i];
                    if (UsesTriangles.Contains(id))
                    {
                        continue;
                    }
                    MeshTriangle triangle = mesh.get_Triangle(id);
                    //包含点的顺序
                    LinkedList<int> points = new LinkedList<int>();
                    // points keeps the loop's vertex order, starting from the seed's winding;
                    // pointSets mirrors it for membership tests, and the two differ in count only
                    // when points gains a repeated index.
                    HashSet<int> pointSets = new HashSet<int>();

                    points.AddLast((int)triangle.get_Index(0));
                    points.AddLast((int)triangle.get_Index(1));
                    points.AddLast((int)triangle.get_Index(2));

                    pointSets.Add((int)triangle.get_Index(0));
                    pointSets.Add((int)triangle.get_Index(1));
                    pointSets.Add((int)triangle.get_Index(2));

                    // Used triangles are tracked per plane, so a triangle merged here is never
                    // started again as a seed. LoopTriangles holds this loop's own triangles.
                    UsesTriangles.Add(id);
                    List<int> LoopTriangles = new List<int> { id };



                    // Each pass scans the loop from its head, absorbs at most one triangle and
                    // restarts; it ends when a full scan finds no unused triangle of this plane
                    // sharing two vertices with the loop.
                    bool FindNewTriangle = true;
                    while (FindNewTriangle)
                    {
                        //寻找下一个三角面，如果不存在，则退出
                        FindNewTriangle = false;
                        //按要求：包含3点的三角面不参与合并
                        //回溯有两种状态终止循环，一是点表所有顶点都无相连三角面，二是点表包含三角面全部顶点
                        foreach (int point in points)
                        {
                            HashSet<int> contectTriangleIds = plannarFacet.TrianglesAtVertexList[point];
                            foreach (var terID in contectTriangleIds)
                            {
                                if (UsesTriangles.Contains(terID))
                                {
                                    continue;
                                }
                                else
                                {
                                    MeshTriangle nextTria = mesh.get_Triangle(terID);
                                    int currDup = 0;
                                    int nextDup = 0;
                                    bool findDup = false;

                                    // The branches find which two of the candidate's vertices are
                                    // already in the loop; currDup is the end of that shared edge
                                    // in the candidate's cyclic order and nextDup the vertex
                                    // following it. Example: loop p,q,r and neighbour q,p,s give
                                    // currDup p and nextDup s, and inserting s after p yields
                                    // p,s,q,r, the outline of both. If all three vertices are
                                    // already in the loop, a branch still matches and nextDup is
                                    // already present.
                                    if (pointSets.Contains((int)nextTria.get_Index(0)))
                                    {
                                        if (pointSets.Contains((int)nextTria.get_Index(1)))
                                        {
                                            currDup = (int)nextTria.get_Index(1);
                                            nextDup = (int)nextTria.get_Index(2);
                                            findDup = true;
                                        }
                                        else if (pointSets.Contains((int)nextTria.get_Index(2)))
                                        {
                                            currDup = (int)nextTria.get_Index(0);
                                            nextDup = (int)nextTria.get_Index(1);
                                            findDup = true;
                                        }
                                    }
                                    else if (pointSets.Contains((int)nextTria.get_Index(1)))
                                    {
                                        if (pointSets.Contains((int)nextTria.get_Index(2)))
                                        {
                                            currDup = (int)nextTria.get_Index(2);
                                            nextDup = (int)nextTria.get_Index(0);
                                            findDup = true;
                                        }
                                    }
                                    if (!findDup)
                                    {
                                        continue;
                                    }

                                    // Find returns the first node holding currDup, so if the list
                                    // already repeats that index the new vertex goes after its
                                    // first occurrence.
                                    LinkedListNode<int> currDupNode = points.Find(currDup);
                                    points.AddAfter(currDupNode, nextDup);

                                    FindNewTriangle = true;
                                    UsesTriangles.Add(terID);
                                    LoopTriangles.Add(terID);
                                    // An index already present leaves pointSets unchanged while
                                    // points has grown, which is what the count test below
                                    // detects.
                                    pointSets.Add(nextDup);
                                    // These breaks are required: the list was just modified inside
                                    // the foreach over points, and advancing that enumerator would
                                    // throw InvalidOperationException.
                                    break;
                                }
                            }
                            if (FindNewTriangle)
                            {
                                break;
                            }
                        }
                    }
                    //如果没有新的三角面加入，但是又不只三个点，按照最简原则只加入此三角面，其余三角面跳过
                    if (points.Count != pointSets.Count)
                    {
                        // A repeated index means the loop revisits a vertex, so each absorbed
                        // triangle, seed included, is emitted as its own triple instead; all stay
                        // marked used and are not seeded again.
                        foreach (var tri in LoopTriangles)
                        {
                            MeshTriangle triangle1 = mesh.get_Triangle(tri);
                            //包含点的顺序
                            LinkedList<int> points1 = new LinkedList<int>();

                            points1.AddLast((int)triangle1.get_Index(0));
                            points1.AddLast((int)triangle1.get_Index(1));
                            points1.AddLast((int)triangle1.get_Index(2));
                            result.Add(points1);
                        }
                    }
                    else
                        result.Add(points);
                }
            }

            foreach (var triangle in cannotNormalizeTriangles)
            {
                MeshTriangle triangle1 = mesh.get_Triangle(triangle);
                LinkedList<int> points1 = new LinkedList<int>();

                points1.AddLast((int)triangle1.get_Index(0));
                points1.AddLast((int)triangle1.get_Index(1));
                points1.AddLast((int)triangle1.get_Index(2));
                result.Add(points1);
            }
            return result;
        }

        /// <summary>
        /// Appends every edge of every boundary loop to curves in loop order, without clearing what
        /// curves already holds; returns true if any edge is not a Line, with all edges appended
        /// either way.
        /// </summary>
        public static bool GetFaceCurves(PlanarFace face, ref CurveArray curves)
        {
            bool isNotLine = false;
            IList<CurveLoop> loopArray = face.GetEdgesAsCurveLoops();

            foreach (CurveLoop onceLoop in loopArray)
            {
                foreach (Curve curve in onceLoop)
                {
                    if (!(curve as Line != null))
                        isNotLine = true;
                    curves.Append(curve);
                }
            }
            return isNotLine;
        }

        //判断点列表是否为顺时针（0: 无法判断; -1:逆时针; 1:顺时针）
        public static int ClockWise(List<UV> points)
        {
            // One vote per wrapped vertex triple comes from the sign of the 2D cross product of
            // consecutive edges, and collinear triples vote nothing. A positive total returns -1,
            // a negative total 1, and a tie 0. Since turns are counted, not area, a concave loop
            // is decided by its majority of turns.
            int nCount = points.Count;
            if (nCount < 3)
            {
                return 0;
            }

            int nDirection = 0;
            for (int i = 0; i < nCount; i++)
            {
                int nCurPoint = i;
                int nNextPoint = (i + 1) % nCount;
                int nSubNextPoint = (i + 2) % nCount;
                // Example: (0,0),(1,0),(1,1),(0,1) gives +1 at each of the four triples, so
                // nDirection is 4 and the result is -1.
                double dArea =
                (points[nNextPoint].U - points[nCurPoint].U)*
                (points[nSubNextPoint].V - points[nNextPoint].V) -
                (points[nNextPoint].V - points[nCurPoint].V)*
                (points[nSubNextPoint].U - points[nNextPoint].U);
                if (dArea < 0)
                {
                    nDirection--;
                }
                else if (dArea > 0)
                {
                    nDirection++;
                }
            }

            if (nDirection > 0)
                return -1;
            else if (nDirection < 0)
                return 1;
            else
                return 0;
        }

        //按照从特殊到一般,删除点，使之可以为四个点形成的多边形（四面体，肯定是一个凸集）
        //四点取法为: 距离A最近的点取A, 距离B最近的点取B, 距离C最近的点取C, 距离D最近的点取D
        //这样取也可以保证其他点都在矩形内，然后只保留等于这四个点的点
        public static List<UV> GetOutPoints(List<UV> points)
        {
            // Up to four points come back as a copy. Otherwise the first four seed four
            // candidates, and each later point outside their box (tolerance 0.001) replaces the
            // candidate it is strictly nearest to; on a tie nothing changes.
            List<UV> refinedPoints = new List<UV>();
            if (points.Count <= 4)
            {
                refinedPoints.AddRange(points);
                return refinedPoints;
            }

            UV pointA = points[0];
            UV pointB = points[1];
            UV pointC = points[2];
            UV pointD = points[3];
            // The box lies on z = 0, is built once from the initial four points and is not grown
            // when a candidate is replaced.
            Outline outline = new Outline(new XYZ(pointA.U, pointA.V, 0),
                new XYZ(pointB.U, pointB.V, 0));
            outline.AddPoint(new XYZ(pointC.U, pointC.V, 0));
            outline.AddPoint(new XYZ(pointD.U, pointD.V, 0));

            for (int i = 4; i < points.Count; i++)
            {
                UV point = points[i];
                // 如果点不在四边形区域内部，有可能是凸多边形的顶点
                if (!outline.Contains(new XYZ(point.U, point.V, 0), 0.001))
                {
                    double distToA = pointA.DistanceTo(point);
                    double distToB = pointB.DistanceTo(point);
                    double distToC = pointC.DistanceTo(point);
                    double distToD = pointD.DistanceTo(point);

                    if (distToA < distToB && distToA < distToC && distToA < distToD)
                    {
                        pointA = point;
                    }
                    else if (distToB < distToA && distToB < distToC && distToB < distToD)
                    {
                        pointB = point;
                    }
                    else if (distToC < distToA && distToC < distToB && distToC < distToD)
                    {
                        pointC = point;
                    }
                    else if (distToD < distToA && distToD < distToB && distToD < distToC)
                    {
                        pointD = point;
                    }
                }
            }

            // Input order is kept and every point almost equal to a final candidate is included,
            // so repeated input points can make the result longer than four.
            foreach (UV point in points)
            {
                if (point.IsAlmostEqualTo(pointA) || point.IsAlmostEqualTo(pointB) ||
                    point.IsAlmostEqualTo(pointC) || point.IsAlmostEqualTo(pointD))
                {
                    refinedPoints.Add(point);
                }
            }
            return refinedPoints;
        }

        //检验点的合法性
        public static bool AsLoop(ref List<Curve> oCurves)
        {
            // Each curve is compared with the last curve kept. Curves shorter than 0.01, and lines
            // parallel or anti-parallel to the previous line, are folded into it; others are
            // flipped if needed to run head to tail and appended. An empty list throws at index 0,
            // and the last curve is not compared with the first.
            List<Curve> oNewCurves = new List<Curve>();
            //第一个元素肯定是合法的
            oNewCurves.Add(oCurves[0]);
            for (int i = 0; i < oCurves.Count - 1; i++)
            {
                Curve oNewCurve = oNewCurves[oNewCurves.Count - 1];
                Curve oCurCurve = oCurves[i + 1];

                XYZ oNewStartPt = oNewCurve.GetEndPoint(0);
                XYZ oNewEndPt = oNewCurve.GetEndPoint(1);
                XYZ oCurStartPt = oCurCurve.GetEndPoint(0);
                XYZ oCurEndPt = oCurCurve.GetEndPoint(1);

                //此处是为了防止某个曲线的两个端点一样的情况
                bool bIsMerge = (oCurCurve.Length < 0.01);
                // Direction is compared only when both curves are lines; an exception here is
                // caught and leaves bIsMerge as set from length.
                if (oNewCurve as Line != null && oCurCurve as Line != null)
                {
                    Line oNewLine = oNewCurve as Line;
                    Line oCurLine = oCurCurve as Line;
                    XYZ oNewDir = oNewLine.Direction.Normalize();
                    XYZ oCurDir = oCurLine.Direction.Normalize();
                    try
                    {
                        bIsMerge = bIsMerge || (oNewDir.IsAlmostEqualTo(oCurDir));
                        bIsMerge = bIsMerge || (oNewDir.IsAlmostEqualTo(oCurDir * -1));
                    }
                    catch (Exception exp)
                    {
                        string sExp = exp.Message;
                    }
                }
                if (bIsMerge)
                {
                    // Example: kept (0,0)-(1,0) and current (1,0)-(2,0) merge into (0,0)-(2,0) by
                    // default; a current (2,0)-(1,0) takes the third branch and gives the same
                    // result.
                    XYZ oStartPt = oNewStartPt;
                    XYZ oEndPt = oCurEndPt;

                    if (oCurStartPt.IsAlmostEqualTo(oNewStartPt))
                    {
                        oStartPt = oCurEndPt;
                        oEndPt = oNewEndPt;
                    }
                    else if (oCurEndPt.IsAlmostEqualTo(oNewStartPt))
                    {
                        oStartPt = oCurStartPt;
                        oEndPt = oNewEndPt;
                    }
                    else if (oCurEndPt.IsAlmostEqualTo(oNewEndPt))
                    {
                        oEndPt = oCurStartPt;
                    }

                    // The merged curve keeps the kept curve's type; an arc is rebuilt through a
                    // mid tessellation point of the old arc, and any other type throws.
                    if (oNewCurve as Line != null)
                    {
                        oNewCurve = Line.CreateBound(oStartPt, oEndPt);
                    }
                    else if (oNewCurve as Arc != null)
                    {
                        IList<XYZ> points = oNewCurve.Tessellate(); //压平一半长度的距离，然后就分为左右两个半弧
                        XYZ middlePoint = points[points.Count / 2];
                        oNewCurve = Arc.Create(oStartPt, oEndPt, middlePoint);
                    }
                    else
                    {
                        Exception exception = new Exception("目前只能处理直线和弧线");
                        throw exception;
                    }
                    oNewCurves[oNewCurves.Count - 1] = oNewCurve;
                }
                else
                {
                    // A curve meeting the kept one end-to-end or start-to-start is reversed so the
                    // chain runs head to tail.
                    if (oCurEndPt.IsAlmostEqualTo(oNewEndPt) || oCurStartPt.IsAlmostEqualTo(oNewStartPt))
                    {
                        if (oCurCurve as Line != null)
                        {
                            oCurCurve = Line.CreateBound(oCurEndPt, oCurStartPt);
                        }
                        else if (oCurCurve as Arc != null)
                        {
                            IList<XYZ> points = oCurCurve.Tessellate(); //压平一半长度的距离，然后就分为左右两个半弧
                            XYZ middlePoint = points[points.Count / 2];
                            oCurCurve = Arc.Create(oCurEndPt, oCurStartPt, middlePoint);
                        }
                        else
                        {
                            Exception exception = new Exception("目前只能处理直线和弧线");
                            throw exception;
                        }
                    }
                    oNewCurves.Add(oCurCurve);
                }
            }
            oCurves = oNewCurves;
            return oCurves.Count > 1;//只有曲线多于一条的时候才有意义
        }
    }

    //平面类
    class GPlanFace
    {
        //平面方程一般式 Ax+By+Cz+D=0中的各个参数
        private double _A;
        private double _B;
        private double _C;
        private double _D;

        /// <summary>
        /// 构建平面方程
        /// </summary>
        /// <param name="oPoint1"></param>
        /// <param name="oPoint2"></param>
        /// <param name="oPoint3"></param>
        public GPlanFace(XYZ oPoint1, XYZ oPoint2, XYZ oPoint3)
        {
            // A, B, C are (p2 - p1) x (p3 - p1), an unnormalized normal, and D makes p1 satisfy
            // the equation. Example: (0,0,0), (1,0,0), (0,1,0) give A = B = 0, C = 1, D = 0.
            // Collinear points give all zeros, and getDis then returns NaN.
            double A = (oPoint2.Y - oPoint1.Y) * (oPoint3.Z - oPoint1.Z) - (oPoint2.Z - oPoint1.Z) * (oPoint3.Y - oPoint1.Y);
            double B = (oPoint2.Z - oPoint1.Z) * (oPoint3.X - oPoint1.X) - (oPoint2.X - oPoint1.X) * (oPoint3.Z - oPoint1.Z);
            double C = (oPoint2.X - oPoint1.X) * (oPoint3.Y - oPoint1.Y) - (oPoint2.Y - oPoint1.Y) * (oPoint3.X - oPoint1.X);
            double D = 0 - (A * oPoint1.X + B * oPoint1.Y + C * oPoint1.Z);
            init(A, B, C, D);
        }
        public GPlanFace(double A, double B, double C, double D)
        {
            init(A, B, C, D);
        }

        private void init(double A, double B, double C, double D)
        {
            _A = A;
            _B = B;
            _C = C;
            _D = D;
        }

        public double getDis(XYZ pt)
        {
            // Signed distance, positive on the side (A,B,C) points to; with the plane above,
            // (5,5,3) gives 3.
            return (_A * pt.X + _B * pt.Y + _C * pt.Z + _D) / Math.Sqrt(_A * _A + _B * _B + _C * _C);
        }

        public XYZ getPtPjt(XYZ pt)
        {
            // Dividing by the normal length again turns (A,B,C) into a unit step, so the point
            // moves back by its signed distance; (5,5,3) projects to (5,5,0).
            double t = -1 * getDis(pt) / Math.Sqrt(_A * _A + _B * _B + _C * _C);
            double rX = pt.X + t * _A;
            double rY = pt.Y + t * _B;
            double rZ = pt.Z + t * _C;
            return new XYZ(rX, rY, rZ);
        }
    }

    //包含点的集合及面积
    public class LoopWithArea
    {
        //按照方向的点集合(但是其中几个点是在同一条线上)
        List<XYZ> m_loops;
        //有方向的面积 一般是正常 如果是负值， 一般是墙体开孔
        double m_dArea;
        //该瓷砖或者面位置
        int m_nPos;

        public LoopWithArea()
        {
            // -1 marks a position not yet set.
            m_nPos = -1;
        }
        //获取面积
        public double GetArea()
        {
            return m_dArea;
        }
        //设置瓷砖或者面位置
        public void SetPos(int nPos)
        {
            m_nPos = nPos;
        }
        //获取瓷砖或者面位置
        public int GetPos()
        {
            return m_nPos;
        }
        //按照方向传递点集合 并且把面积计算出来
        public void SetLoop(XYZ faceNormal, List<XYZ> loop)
        {
            // The list is kept by reference and the area is computed only here, so later edits to
            // the caller's list change the points but not the stored area. Before this call the
            // area is 0.
            m_loops = loop;
            m_dArea = GeometryUtil.CalPolygonArea(faceNormal, loop);
        }
        //获取点集合
        public List<XYZ> GetLoop()
        {
            return m_loops;
        }
    }

    //按照面积绝对值从小到大排序
    public class LoopWithAreaComparer : IComparer<LoopWithArea>
    {
        public int Compare(LoopWithArea x, LoopWithArea y)
        {
            int nCmp = 0;
            // Signs are ignored, so an area of -5 sorts after 3.
            nCmp = Math.Abs(x.GetArea()).CompareTo(Math.Abs(y.GetArea()));

            return nCmp;
        }
    }
}
