/*
 * Cuts closed 3D point loops by horizontal Z levels and sorts the pieces into per-level groups; it
 * also holds a set of standalone Revit geometry helpers. SplitLoopByRanges turns each locked floor
 * low into a cut height and feeds the remaining upper pieces through the list overload of
 * SplitLoopByZValue, one height after another. The single-loop SplitLoopByZValue walks the loop
 * edges and cuts each crossing edge with SplitLineByZValue. It then rejoins the open pieces on
 * each side into longer chains by pairing their sorted endpoints. The remaining methods convert
 * units and ranges, describe or move vectors and points, test arc coverage, group mesh triangles
 * into planar facets, and collect element faces or an outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using BraneDor;

namespace RevitGeometryUtil
{
    public partial class GeometryUtil
    {
        /// <summary>
        /// Appends to cvSetSet one group of loops per band between cut heights, from the bottom up.
        /// With k locked ranges it adds k+1 groups; with none it adds a single group holding the
        /// untouched loop.
        /// </summary>
        public static bool SplitLoopByRanges(List<FloorRange> ranges, List<Pt3D> loop, List<List<List<Pt3D>>> cvSetSet)
        {
            // 根据ranges，求出所有高度值，并从小到大排序
            List<double> heightList = new List<double>();
            // Heights are taken in the order the ranges appear in the list, and each cut splits
            // only the part left above the previous cut.
            for (int i = 0; i < ranges.Count; ++i)
            {
                // Low() is in metres and the loop is in feet, so 3 m becomes 3000 / 304.8 ≈ 9.8425
                // ft.
                if (ranges[i].LockLow()) heightList.Add((ranges[i].Low() * 1000.0) / 304.8); // 米转成英尺
            }

            // 将loop依次切割
            if (heightList.Count == 0)
            {
                // 简单情况，无低点数据，不需要切割
                List<List<Pt3D>> tmp = new List<List<Pt3D>>();
                tmp.Add(loop);
                cvSetSet.Add(tmp);
                return true;
            }

            // 复杂情况，需要切割loop，然后把切割后的goon塞入cvSetSet
            List<List<Pt3D>> rest = new List<List<Pt3D>>();
            // rest holds the pieces still above every cut made so far; it starts as the whole
            // loop.
            rest.Add(loop);
            for (int i = 0; i < heightList.Count; ++i)
            {
                List<List<Pt3D>> up = new List<List<Pt3D>>();
                List<List<Pt3D>> down = new List<List<Pt3D>>();
                // The list overload cuts every piece in rest, so pieces lying wholly above or
                // below the height are carried into up or down unchanged.
                if (!GeometryUtil.SplitLoopByZValue(rest, heightList[i], up, down)) return false;

                // Each cut contributes its lower pieces as one band. The upper pieces become the
                // next rest and are only added on the last pass, so a top band is never added
                // twice.
                cvSetSet.Add(down);
                if (i == heightList.Count - 1) cvSetSet.Add(up);

                rest = up;
            }

            return true;
        }

        /// <summary>
        /// Splits one closed loop at height dZ and appends the resulting chains to up and down,
        /// which the caller owns and may already hold pieces. Open pieces are collected in tmpup
        /// and tmpdown first. The piece that wraps around loop[0] is then stitched together, and
        /// finally touching pieces on each side are chained by their endpoints. The code reads
        /// loop[1], so the loop needs at least two points.
        /// </summary>
        public static Boolean SplitLoopByZValue(List<Pt3D> loop, double dZ, List<List<Pt3D>> up, List<List<Pt3D>> down)
        {
            List<List<Pt3D>> tmpup = new List<List<Pt3D>>();
            List<List<Pt3D>> tmpdown = new List<List<Pt3D>>();

            List<Pt3D> curr = new List<Pt3D>();

            // Set while handling the first edge. bForceUpDownSwap records that a first piece was
            // opened. The second flag records which side it lies on: true picks tmpup, false picks
            // tmpdown.
            Boolean bForceUpDownSwap = false;
            Boolean bNotForceUpDownSwap_Down = false;
            // 分别生成up，down
            for (int i = 0; i < loop.Count; ++i)
            {
                Pt3D pt1 = loop[i];
                // The modulo makes the last edge run back to loop[0], so the loop is treated as
                // closed without repeating its first point.
                Pt3D pt2 = loop[(i + 1) % loop.Count];

                // Points within 1e-6 of dZ count as lying on the cutting plane, which keeps
                // near-touching vertices from producing tiny sliver pieces.
                Boolean b1 = MathUtil.IsAlmostEqual(pt1.Z, dZ, 0.000001);
                Boolean b2 = MathUtil.IsAlmostEqual(pt2.Z, dZ, 0.000001);

                // An edge lying in the plane belongs to neither side and is dropped; pieces on
                // either side end or start at its endpoints instead.
                if (b1 && b2) continue;

                // A piece leaving the plane at pt1: any open piece is closed on the side pt2 heads
                // to, and a new piece starts at the plane vertex.
                if (b1)
                {
                    if (curr.Count > 0)
                    {
                        if (pt2.Z > dZ) tmpup.Add(curr);
                        else tmpdown.Add(curr);
                        curr = new List<Pt3D>();
                    }
                    curr.Add(pt1);
                    curr.Add(pt2);
                }
                else if (b2)
                {
                    // A piece arriving on the plane at pt2 is finished here and filed by pt1's
                    // side. The next edge then starts the following piece.
                    curr.Add(pt2);

                    if (pt1.Z > dZ) tmpup.Add(curr);
                    else tmpdown.Add(curr);
                    curr = new List<Pt3D>();

                    if (i == 0)
                    {
                        bForceUpDownSwap = true;
                        bNotForceUpDownSwap_Down = pt1.Z > dZ;
                    }
                }
                else if (pt1.Z > dZ && pt2.Z < dZ)
                {
                    // Downward crossing: the intersection point ends the upper piece and also
                    // starts the lower one, so both pieces share that point.
                    Pt3D ptMid = new Pt3D();

                    SplitLineByZValue(pt1, pt2, dZ, ref ptMid);

                    curr.Add(ptMid);
                    tmpup.Add(curr);
                    curr = new List<Pt3D>();

                    curr.Add(ptMid);
                    curr.Add(pt2);

                    if (i == 0)
                    {
                        bForceUpDownSwap = true;
                        bNotForceUpDownSwap_Down = true;
                    }
                }
                else if (pt1.Z < dZ && pt2.Z > dZ)
                {
                    // Upward crossing mirrors the downward case: the intersection closes the lower
                    // piece and opens an upper one.
                    Pt3D ptMid = new Pt3D();

                    SplitLineByZValue(pt1, pt2, dZ, ref ptMid);

                    curr.Add(ptMid);
                    tmpdown.Add(curr);
                    curr = new List<Pt3D>();

                    curr.Add(ptMid);
                    curr.Add(pt2);

                    if (i == 0)
                    {
                        bForceUpDownSwap = true;
                        bNotForceUpDownSwap_Down = false;
                    }
                }
                else
                {
                    // Both ends are on the same side, so only pt2 is added. pt1 is already in
                    // curr, or it is loop[0], which the wrap-around edge appends at the end.
                    curr.Add(pt2);

                    if (i == 0)
                    {
                        bForceUpDownSwap = true;
                        bNotForceUpDownSwap_Down = pt2.Z > dZ;
                    }
                }

                // The last edge ends at loop[0]. If loop[0] is off the plane, the open piece is
                // flushed to the side loop[0] lies on.
                if (!b2 && i == loop.Count - 1)
                {
                    if (pt2.Z > dZ) tmpup.Add(curr);
                    else tmpdown.Add(curr);
                }
            }

            // The first piece began at loop[0]'s outgoing edge, and the last one ended at loop[0],
            // so both are halves of one piece. The first is appended to the last. Example: A(z0)
            // B(z2) C(z2) D(z0) cut at 1 gives tmpdown [[M1],[M2,D,A]], which merges to
            // [M2,D,A,M1], while up is [M1,B,C,M2].
            if (bForceUpDownSwap)
            {
                if (bNotForceUpDownSwap_Down && tmpup.Count > 1)
                {
                    // 把最后一个切割成的list和第一个切割成的list进行合并，并把第一个切割成的list删除
                    List<Pt3D> firstList = tmpup[0];
                    List<Pt3D> lastList = tmpup[tmpup.Count - 1];
                    for (int i = 0; i < firstList.Count; ++i) lastList.Add(firstList[i]);
                    tmpup.Remove(tmpup[0]);
                }
                else if (!bNotForceUpDownSwap_Down && tmpdown.Count > 1)
                {
                    // 把最后一个切割成的list和第一个切割成的list进行合并，并把第一个切割成的list删除
                    List<Pt3D> firstList = tmpdown[0];
                    List<Pt3D> lastList = tmpdown[tmpdown.Count - 1];
                    for (int i = 0; i < firstList.Count; ++i) lastList.Add(firstList[i]);
                    tmpdown.Remove(tmpdown[0]);
                }
            }

            // 求一个方向，类似于单位化方向(前提是必须要有至少两个不重合的点)
            Pt3D pt3D1 = loop[0];
            // refPoint is the planar direction from loop[0] to the first later point with a
            // different XY. If every point shares loop[0]'s XY, loop[1] is kept.
            Pt3D pt3D2 = loop[1];
            for (int i = 1; i < loop.Count; i++)
            {
                Pt3D tempPoint = loop[i];
                if (MathUtil.IsAlmostEqual(tempPoint.X, pt3D1.X, 0.000001) && MathUtil.IsAlmostEqual(tempPoint.Y, pt3D1.Y, 0.000001))
                {
                    continue;
                }
                else
                {
                    pt3D2 = tempPoint;
                    break;
                }
            }
            // Each endpoint entry below receives this direction, and the comparer orders the
            // entries from it.
            Pt2D refPoint = new Pt2D(pt3D2.X - pt3D1.X, pt3D2.Y - pt3D1.Y);
            refPoint.NormalSelf();

            // 处理up部分首位相连
            if (tmpup.Count == 1)
            {
                // A single piece on this side is passed through unchanged, without endpoint
                // pairing.
                up.Add(tmpup[0]);
            }
            else if (tmpup.Count > 1)
            {
                // Two entries per piece: the merge code treats nParam 0 as the piece's first point
                // and nParam 1 as its last point.
                List<EndPointWidthLoop> compareList = new List<EndPointWidthLoop>();
                for (int i = 0; i < tmpup.Count; ++i)
                {
                    EndPointWidthLoop addPoint = new EndPointWidthLoop(tmpup, refPoint, i, 0);
                    EndPointWidthLoop addPoint2 = new EndPointWidthLoop(tmpup, refPoint, i, 1);

                    compareList.Add(addPoint);
                    compareList.Add(addPoint2);
                }

                EndPointWidthLoopComparer comparer = new EndPointWidthLoopComparer();
                compareList.Sort(comparer);

                // After sorting, entries are consumed in adjacent pairs (0,1), (2,3) and so on,
                // and each pair names two ends that are joined.
                int i1 = 1;
                while (i1 < compareList.Count)
                {
                    // 如果两段loop围着同一个点，则不进行loop合并
                    EndPointWidthLoop lastPos = compareList[i1 - 1];
                    EndPointWidthLoop currPos = compareList[i1];
                    // Both ends of the pair belong to one piece, which is therefore complete and
                    // is emitted. Merged pieces reach up only through this branch.
                    if (lastPos.nIndex == currPos.nIndex)
                    {
                        up.Add(tmpup[lastPos.nIndex]);
                    }
                    else
                    {
                        List<Pt3D> lastList = tmpup[lastPos.nIndex];
                        List<Pt3D> currList = tmpup[currPos.nIndex];

                        // Start meets start. Prepending curr's points one at a time reverses them,
                        // so curr's last point becomes lastList's new first point. The first later
                        // entry for the absorbed piece is retargeted to lastList with nParam 0.
                        if (lastPos.nParam == 0 && currPos.nParam == 0)
                        {
                            for (int i2 = 0; i2 < currList.Count; ++i2) lastList.Insert(0, currList[i2]);

                            for (int i3 = i1 + 1; i3 < compareList.Count; ++i3)
                            {
                                EndPointWidthLoop refPos = compareList[i3];
                                if (refPos.nIndex == currPos.nIndex) { refPos.nIndex = lastPos.nIndex; refPos.nParam = 0; break; }
                            }
                        }
                        else if (lastPos.nParam == 0 && currPos.nParam == 1)
                        {
                            // lastList's start meets currList's end, so lastList is appended to
                            // currList. currList survives, and a later entry naming lastList is
                            // moved to it, keeping nParam 1.
                            for (int i2 = 0; i2 < lastList.Count; ++i2) currList.Add(lastList[i2]);

                            for (int i3 = i1 + 1; i3 < compareList.Count; ++i3)
                            {
                                EndPointWidthLoop refPos = compareList[i3];
                                if (refPos.nIndex == lastPos.nIndex) { refPos.nIndex = currPos.nIndex; break; }
                            }
                        }
                        else if (lastPos.nParam == 1 && currPos.nParam == 0)
                        {
                            // End meets start, so currList is appended in order. Its remaining end
                            // entry now points at lastList's end.
                            for (int i2 = 0; i2 < currList.Count; ++i2) lastList.Add(currList[i2]);

                            for (int i3 = i1 + 1; i3 < compareList.Count; ++i3)
                            {
                                EndPointWidthLoop refPos = compareList[i3];
                                if (refPos.nIndex == currPos.nIndex) { refPos.nIndex = lastPos.nIndex; break; }
                            }
                        }
                        else
                        {
                            // End meets end, so currList is appended reversed. Its former start
                            // becomes lastList's end, hence nParam 1 on the retargeted entry.
                            for (int i2 = currList.Count - 1; i2 >= 0; --i2) lastList.Add(currList[i2]);

                            for (int i3 = i1 + 1; i3 < compareList.Count; ++i3)
                            {
                                EndPointWidthLoop refPos = compareList[i3];
                                if (refPos.nIndex == currPos.nIndex) { refPos.nIndex = lastPos.nIndex; refPos.nParam = 1; break; }
                            }
                        }
                    }

                    // Advances past both entries of the pair just handled. An odd leftover entry
                    // is never paired.
                    i1 += 2;
                }
            }

            // 处理down部分首位相连
            if (tmpdown.Count == 1)
            {
                down.Add(tmpdown[0]);
            }
            else if (tmpdown.Count > 1)
            {
                // The lower pieces go through the same endpoint pairing as the upper ones, writing
                // into down.
                List<EndPointWidthLoop> compareList = new List<EndPointWidthLoop>();
                for (int i = 0; i < tmpdown.Count; ++i)
                {
                    EndPointWidthLoop addPoint = new EndPointWidthLoop(tmpdown, refPoint, i, 0);
                    EndPointWidthLoop addPoint2 = new EndPointWidthLoop(tmpdown, refPoint, i, 1);

                    compareList.Add(addPoint);
                    compareList.Add(addPoint2);
                }

                EndPointWidthLoopComparer comparer = new EndPointWidthLoopComparer();
                compareList.Sort(comparer);

                int i1 = 1;
                while (i1 < compareList.Count)
                {
                    // 如果两段loop围着同一个点，则不进行loop合并
                    EndPointWidthLoop lastPos = compareList[i1 - 1];
                    EndPointWidthLoop currPos = compareList[i1];
                    if (lastPos.nIndex == currPos.nIndex)
                    {
                        down.Add(tmpdown[lastPos.nIndex]);
                    }
                    else
                    {
                        List<Pt3D> lastList = tmpdown[lastPos.nIndex];
                        List<Pt3D> currList = tmpdown[currPos.nIndex];

                        if (lastPos.nParam == 0 && currPos.nParam == 0)
                        {
                            for (int i2 = 0; i2 < currList.Count; ++i2) lastList.Insert(0, currList[i2]);

                            for (int i3 = i1 + 1; i3 < compareList.Count; ++i3)
                            {
                                EndPointWidthLoop refPos = compareList[i3];
                                if (refPos.nIndex == currPos.nIndex) { refPos.nIndex = lastPos.nIndex; refPos.nParam = 0; break; }
                            }
                        }
                        else if (lastPos.nParam == 0 && currPos.nParam == 1)
                        {
                            for (int i2 = 0; i2 < lastList.Count; ++i2) currList.Add(lastList[i2]);

                            for (int i3 = i1 + 1; i3 < compareList.Count; ++i3)
                            {
                                EndPointWidthLoop refPos = compareList[i3];
                                if (refPos.nIndex == lastPos.nIndex) { refPos.nIndex = currPos.nIndex; break; }
                            }
                        }
                        else if (lastPos.nParam == 1 && currPos.nParam == 0)
                        {
                            for (int i2 = 0; i2 < currList.Count; ++i2) lastList.Add(currList[i2]);

                            for (int i3 = i1 + 1; i3 < compareList.Count; ++i3)
                            {
                                EndPointWidthLoop refPos = compareList[i3];
                                if (refPos.nIndex == currPos.nIndex) { refPos.nIndex = lastPos.nIndex; break; }
                            }
                        }
                        else
                        {
                            for (int i2 = currList.Count - 1; i2 >= 0; --i2) lastList.Add(currList[i2]);

                            for (int i3 = i1 + 1; i3 < compareList.Count; ++i3)
                            {
                                EndPointWidthLoop refPos = compareList[i3];
                                if (refPos.nIndex == currPos.nIndex) { refPos.nIndex = lastPos.nIndex; refPos.nParam = 1; break; }
                            }
                        }
                    }

                    i1 += 2;
                }
            }

            // Reports success whatever pieces were produced, including none when the loop lies on
            // the plane.
            return true;
        }

        /// <summary>
        /// Linear interpolation along the segment. It needs pt1.Z ≠ pt2.Z, which holds for the
        /// crossing edges it is called with. Example: pt1 (0,0,0), pt2 (4,2,2), dZ 1 gives t = 0.5
        /// and ptMid (2,1,1).
        /// </summary>
        public static void SplitLineByZValue(Pt3D pt1, Pt3D pt2, double dZ, ref Pt3D ptMid)
        {
            ptMid.X = (dZ - pt1.Z) * (pt2.X - pt1.X) / (pt2.Z - pt1.Z) + pt1.X;
            ptMid.Y = (dZ - pt1.Z) * (pt2.Y - pt1.Y) / (pt2.Z - pt1.Z) + pt1.Y;
            ptMid.Z = dZ;
        }

        /// <summary>
        /// Cuts every loop in the list at dZ, accumulating all pieces into the shared up and down
        /// lists; it returns true regardless of the per-loop results.
        /// </summary>
        public static Boolean SplitLoopByZValue(List<List<Pt3D>> loop, double dZ, List<List<Pt3D>> up, List<List<Pt3D>> down)
        {
            for (int i = 0; i < loop.Count; ++i)
            {
                List<Pt3D> item = loop[i];
                SplitLoopByZValue(item, dZ, up, down);
            }

            return true;
        }

        /// <summary>
        /// Copies ranges into splitRanges with the outer bounds replaced by range's bounds. The
        /// first entry takes range's low, the last takes range's up, and a single entry takes both.
        /// Middle entries are added as the same objects. An empty ranges list adds nothing.
        /// </summary>
        public static bool SplitRangeByRanges(List<FloorRange> ranges, FloorRange range, List<FloorRange> splitRanges)
        {
            // range is in feet and the result in metres: Up() = 10 ft gives 10 × 304.8 / 1000 =
            // 3.048 m.
            double tempL = range.Low() * 304.8 / 1000; // 英尺单位转毫米单位，再除以1000转米单位
            double tempU = range.Up() * 304.8 / 1000;  // 英尺单位转毫米单位，再除以1000转米单位
            for (int i = 0; i < ranges.Count; ++i)
            {
                FloorRange fRange = ranges[i];
                if (i == 0 && ranges.Count == 1)
                {
                    splitRanges.Add(new FloorRange(fRange.FloorID(), tempL, tempU, true, true));
                }
                else if (i == 0)
                {
                    splitRanges.Add(new FloorRange(fRange.FloorID(), tempL, fRange.Up(), true, true));
                }
                else if (i == ranges.Count - 1)
                {
                    splitRanges.Add(new FloorRange(fRange.FloorID(), fRange.Low(), tempU, true, true));
                }
                else splitRanges.Add(fRange);
            }

            return true;
        }

        /// <summary>
        /// Formats a line as "(x1,y1,x2,y2,0,ltline)": endpoint Z values are dropped and replaced
        /// by a fixed 0. A null line yields an empty string.
        /// </summary>
        public static String GetLineInfo(Line line)
        {
            String info = "";

            if (line == null) return info;

            XYZ xyz1 = new XYZ();
            XYZ xyz2 = new XYZ();

            GetLineEndPoints(line, ref xyz1, ref xyz2);

            info = info + "("
                + xyz1.X + "," + xyz1.Y + ","
                + xyz2.X + "," + xyz2.Y + ",0"
                + ",ltline)";

            return info;
        }

        /// <summary>
        /// The cosines of the angles to the three axes are the components of dir's unit vector, so
        /// this moves pt by dLen along dir. Example: dir (3,4,0), dLen 10 gives an offset of
        /// (6,8,0).
        /// </summary>
        public static XYZ MovePoint(XYZ pt, XYZ dir, double dLen)
        {
            double a1 = dir.AngleTo(XYZ.BasisX);
            double a2 = dir.AngleTo(XYZ.BasisY);
            double a3 = dir.AngleTo(XYZ.BasisZ);

            double xl = dLen * Math.Cos(a1);
            double yl = dLen * Math.Cos(a2);
            double zl = dLen * Math.Cos(a3);

            return new XYZ(pt.X + xl, pt.Y + yl, pt.Z + zl);
        }

        /// <summary>
        /// Scales dir's unit vector by |src|·cos(angle), the length of src's projection. Type 0
        /// takes the absolute value so the result always points along dir, while other types keep
        /// the sign. Example: src (-1,1,0), dir (2,0,0) gives (1,0,0) for type 0 and (-1,0,0) for
        /// type 1.
        /// </summary>
        public static XYZ GetProjectionVector(XYZ src, XYZ dir, int nType = 1)
        {
            if (src == null || dir == null) return null;

            double d1 = src.AngleTo(dir);
            double d2 = 0.0;
            switch (nType)
            {
                case 0:
                    d2 = Math.Abs(src.GetLength() * Math.Cos(d1));
                    return dir.Normalize().Multiply(d2);
                case 1:
                default:
                    d2 = src.GetLength() * Math.Cos(d1);
                    return dir.Normalize().Multiply(d2);
            }
        }

        /// <summary>
        /// Returns the minimum Z over the tessellated points of every edge in every loop. The first
        /// point seeds the minimum. A null face, or one with no points, returns 0.
        /// </summary>
        public static Double GetFaceLowestValue(Face face)
        {
            if (face == null) return 0.0;

            Double ret = 0.0;

            Boolean bInit = true;

            EdgeArrayArray eaa = face.EdgeLoops;
            foreach (EdgeArray ea in eaa)
            {
                foreach (Edge edge in ea)
                {
                    Curve curve = edge.AsCurve();
                    IList<XYZ> points = curve.Tessellate();
                    foreach (XYZ pt in points)
                    {
                        if (bInit)
                        {
                            ret = pt.Z;

                            bInit = false;
                        }
                        else
                        {
                            if (ret > pt.Z) ret = pt.Z;
                        }
                    }
                }
            }

            return ret;
        }

        public static bool IsWithinScopeOf(XYZ pt, Arc arc)
        {
            // 先判断pt是否在圆弧扫描范围内
            IntersectionResult ir = arc.Project(pt);
            // The test runs on the point's projection onto the arc, compared through unit vectors
            // from the arc centre to it and to both arc ends.
            XYZ point = ir.XYZPoint;

            // 规范化三个向量
            XYZ vec1 = point.Subtract(arc.Center).Normalize();
            XYZ vec2 = GetEndPoint(arc, 0).Subtract(arc.Center).Normalize();
            XYZ vec3 = GetEndPoint(arc, 1).Subtract(arc.Center).Normalize();

            double ra1 = vec2.AngleTo(vec1);
            double ra2 = vec3.AngleTo(vec1);
            // ra1 and ra2 are the angles from start and end to the projection, and ra3 the angle
            // between the ends. A projection at the start gives ra1 = 0 and ra2 = ra3, so points
            // over either end return false.
            double ra3 = vec2.AngleTo(vec3);

            //vec1和vec2，或vec1和vec3夹角为0就不用更多判断了，取容差1e-6
            if (MathUtil.IsAlmostEqual(ra2, ra3, 1e-6) || MathUtil.IsAlmostEqual(ra1, ra3, 1e-6)) return false;

            // 根据扫描角是否小于PI分别判断
            if (arc.ApproximateLength / arc.Radius < Math.PI)
            {
                // For a sweep under π, an inner direction splits the end-to-end angle: a quarter
                // arc with the projection at 30° gives 30 + 60 = 90, so true.
                if (MathUtil.IsAlmostEqual(ra1 + ra2, ra3, 1e-6)) return true;
                else return false;
            }
            else
            {
                // For a sweep of π or more, AngleTo measures the short way across the gap. A 270°
                // arc with the projection at 135° gives 135 + 135 ≠ 90, so it is inside. At 315°
                // it gives 45 + 45 = 90, so it is outside.
                if (!MathUtil.IsAlmostEqual(ra1 + ra2, ra3, 1e-6)) return true;
                else return false;
            }
        }

        /// <summary>
        /// Returns the direction's polar angle in (-π, π]. Asin covers x ≥ 0, and x &lt; 0 is
        /// mirrored: (-1,1,0) gives π − π/4 = 3π/4, and (-1,-1,0) gives −π/4 − π = −3π/4. Z takes
        /// part in the normalisation, so this matches the planar angle only when Z is 0.
        /// </summary>
        public static Double GetAngle(XYZ pt)
        {
            Double dAngle = 0.0;
            pt = pt.Normalize();

            dAngle = Math.Asin(pt.Y);
            if (pt.X < 0)
            {
                if (dAngle >= 0.0) dAngle = Math.PI - dAngle;
                else dAngle = -dAngle - Math.PI;
            }

            return dAngle;
        }

        /// <summary>
        /// Mirrors the edge-loop structure as curve loops, skipping edges whose AsCurve returns
        /// null. A loop left empty is still appended, so loop counts match.
        /// </summary>
        public static CurveArrArray Convert(EdgeArrayArray edgeloops)
        {
            CurveArrArray cvloops = new CurveArrArray();

            foreach (EdgeArray edgearray in edgeloops)
            {
                CurveArray cvloop = new CurveArray();

                foreach (Edge edge in edgearray)
                {
                    Curve cv = edge.AsCurve();
                    if (cv != null) cvloop.Append(cv);
                }

                cvloops.Append(cvloop);
            }

            return cvloops;
        }

        /// <summary>
        /// 将Mesh中所有三角形，按同平面归类
        /// 每个平面可以构成多个facet，即构成多个多边形，在没有空洞的条件下，最简情况下只有一个facet
        /// facet的返回值，是组成facet的Mesh中的Vertex的下标集合
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <returns></returns>
        public static List<LinkedList<int>> GetFacets(Mesh mesh)
        {
            // Works in two passes: triangles are bucketed by plane key, then each bucket is grown
            // into facets through shared edges. Triangles whose normal could not be computed are
            // added last as single-triangle facets.
            var facets = new List<LinkedList<int>>();

            var numTri = mesh.NumTriangles;

            var ignoredTriList = new List<int>();

            var tempPlanarInfoDictionary = new Dictionary<PlanarKey, PlanarInfo>();
            for (int iTri = 0; iTri < numTri; ++iTri)
            {
                var t = mesh.get_Triangle(iTri);
                //三个顶点的坐标
                XYZ v0 = t.get_Vertex(0);
                XYZ v1 = t.get_Vertex(1);
                XYZ v2 = t.get_Vertex(2);
                //三个顶点连接mesh的下标
                int index1 = (int)t.get_Index(0);
                int index2 = (int)t.get_Index(1);
                int index3 = (int)t.get_Index(2);
                XYZ normal = null;

                //求三角形所在平面的法向
                try
                {
                    // The normal comes from the triangle's own vertex order, so coplanar triangles
                    // with opposite winding get opposite normals and land in different groups.
                    normal = (v1 - v0).Normalize().CrossProduct((v2 - v0).Normalize());
                    normal = normal.Normalize();
                }
                catch
                {
                    // If normalising throws, the triangle is set aside and emitted on its own at
                    // the end.
                    ignoredTriList.Add(iTri);
                    continue;
                }

                //求三角形所在平面的原点
                double d = normal.DotProduct(v0);
                //原点
                var point = new XYZ(normal.X * d, normal.Y * d, normal.Z * d);
                // The key pairs the normal with n·d, the plane's closest point to the world
                // origin, so parallel planes with different offsets differ. Example: normal
                // (0,0,1) with v0.z = 3 gives the point (0,0,3).
                PlanarInfo pInfo = null;
                var planarKey = new PlanarKey(normal, point);
                //将mesh中三角形按平面分类，法向量和平面原点一样的归类为同一平面（法向不一样或平面原点不一样都认为不是同一个平面）
                //即每一个PlanarInfo对应一个不同的平面
                //pInfo.TriangleList保存属于该平面的三角形在mesh中的下标（方便回查mesh中的三角形）
                //pInfo.TrianglesAtVertexList保存的是该平面中的三角形的连接顶点的下标，方便检索（使用到了字典索引，因此非常高效）
                if (tempPlanarInfoDictionary.TryGetValue(planarKey, out pInfo))
                {
                    pInfo.TriangleList.Add(iTri);
                }
                else
                {
                    pInfo = new PlanarInfo();
                    pInfo.TriangleList.Add(iTri);
                    tempPlanarInfoDictionary[planarKey] = pInfo;
                }
                // Registers the triangle under each of its vertex indices. The neighbour lookup
                // depends on this for every vertex a facet can hold, since facets only contain
                // vertices of their own plane's triangles.
                pInfo.AddTriangleIndexToVertexGrouping(iTri, index1);
                pInfo.AddTriangleIndexToVertexGrouping(iTri, index2);
                pInfo.AddTriangleIndexToVertexGrouping(iTri, index3);
            }

            //到这里为止，每个三角形已经按照所在的平面归类了
            foreach (PlanarInfo pInfo in tempPlanarInfoDictionary.Values)
            {
                //把pInfo.TriangleList中的三角形下标转存到一个List中，然后每次遍历转存List中的下标
                //毕竟三角形下标是int类型，转存的开销远没有转存整个triangle大
                var tempTriList = pInfo.TriangleList.ToList();
                //记录同平面中的三角形下标是否被遍历过
                var checkTriIndex = new HashSet<int>();

                //用一个while循环遍历该平面中的所有三角形，然后把平面中的三角形根据首位相连组织成凸多边形(facet)
                var iTempTriIndex = 0;
                var totalTriCount = tempTriList.Count;
                // Every triangle not yet absorbed into an earlier facet of this plane seeds a new
                // facet. Absorbed ones are skipped via checkTriIndex.
                while (iTempTriIndex < totalTriCount)
                {
                    //iTriIndex即mesh中某一个三角形的下标
                    var iTriIndex = tempTriList[iTempTriIndex];

                    //注意下面有个关于checkTriIndex的判断，触发的时机是在完成一个facet构建完毕后，这个时候temptrilist应该被处理掉所有三角形了
                    if (checkTriIndex.Contains(iTriIndex))
                    #region It is already checked
                    {
                        //如果这个三角形被处理过了，则跳过
                        iTempTriIndex++;

                        continue;
                    }
                    #endregion

                    //取出mesh中的三角形
                    var t = mesh.get_Triangle(iTriIndex);

                    //记录facet中已有顶点在mesh中的下标
                    var removeVertexIndex = new HashSet<int>();
                    //这个记录一个facet，即一个多边形，里面存储一个三角形的顶点在mesh中的下标
                    var facet = new LinkedList<int>();
                    // The facet is an ordered ring of mesh vertex indices, starting with the seed
                    // triangle's winding. removeVertexIndex holds the same indices as a set for
                    // fast membership tests.
                    facet.AddLast((int)t.get_Index(0));
                    facet.AddLast((int)t.get_Index(1));
                    facet.AddLast((int)t.get_Index(2));

                    removeVertexIndex.Add((int)t.get_Index(0));
                    removeVertexIndex.Add((int)t.get_Index(1));
                    removeVertexIndex.Add((int)t.get_Index(2));

                    //检查这个三角形是否处理完毕，对应的知识是以下流程已经无法将该三角形扩充到facet中
                    checkTriIndex.Add(iTriIndex);
                    //该facet自己的三角形
                    var facetTriIndex = new List<int> { iTriIndex };
                    //这是终止循环的外层开关
                    bool bFacetChanged = false;
                    // Each pass adds at most one triangle and restarts the search, so the loop
                    // ends once no unchecked triangle shares an edge with the facet.
                    do
                    {
                        bFacetChanged = false;
                        //从该三角形附近寻找相邻的三角形
                        var faceLL = facet;//顶点链表
                        var fCount = faceLL.Count;

                        foreach (var index in faceLL)
                        {
                            //trianglesAtVertexList保存的是该三角形的连接顶点的下标
                            var atVertexList = pInfo.TrianglesAtVertexList[index];
                            // Only triangles touching this facet vertex in the same plane are
                            // examined, instead of the whole mesh.
                            foreach (var srcTriIndex in atVertexList)
                            {
                                if (checkTriIndex.Contains(srcTriIndex))
                                {
                                    continue;
                                }
                                else
                                {
                                    //找相邻三角形的算法如下，如果存在三角形只有一个顶点连着facet，则它与facet之间的连接是错序的
                                    var resT = mesh.get_Triangle(srcTriIndex);
                                    int tIndex1 = -1;
                                    int tIndex2 = -1;
                                    //如果三角形的两个顶点与facet的顶点连着，则用tIndex1和tIndex2记录插入位置和新顶点
                                    if (removeVertexIndex.Contains((int)resT.get_Index(0)))
                                    {
                                        // When two vertices are already in the facet, the third is
                                        // inserted after the shared vertex that precedes it in the
                                        // triangle's winding. For triangle (a,b,c): a,b shared
                                        // inserts c after b, a,c shared inserts b after a, and b,c
                                        // shared inserts a after c.
                                        if (removeVertexIndex.Contains((int)resT.get_Index(1)))
                                        {
                                            tIndex1 = (int)resT.get_Index(1);
                                            tIndex2 = (int)resT.get_Index(2);
                                        }
                                        else if (removeVertexIndex.Contains((int)resT.get_Index(2)))
                                        {
                                            tIndex1 = (int)resT.get_Index(0);
                                            tIndex2 = (int)resT.get_Index(1);
                                        }
                                    }
                                    else if (removeVertexIndex.Contains((int)resT.get_Index(1)))
                                    {
                                        if (removeVertexIndex.Contains((int)resT.get_Index(2)))
                                        {
                                            tIndex1 = (int)resT.get_Index(2);
                                            tIndex2 = (int)resT.get_Index(0);
                                        }
                                    }

                                    // Triangles touching the facet at a single vertex are left for
                                    // later, when a shared edge may exist.
                                    if (tIndex1 == -1 || tIndex2 == -1)
                                    {
                                        //三角形和facet连着的点不足两个
                                        continue;
                                    }

                                    //剩下来的“tIndex1”和“tIndex2”，需要被以正确的顺序加入到facet中，因为tIndex1与tIndex2中心的线段，将会是facet的一条边
                                    #region faceLL直接处理
                                    var refInsertNode = faceLL.Find(tIndex1);
                                    // If the third vertex is already in the facet, it is inserted
                                    // again here, leaving a duplicate in the ring; the count check
                                    // after the loop relies on this.
                                    faceLL.AddAfter(refInsertNode, tIndex2);
                                    bFacetChanged = true;
                                    #endregion

                                    //标注这个三角形已经扩充到facet中
                                    checkTriIndex.Add(srcTriIndex);
                                    facetTriIndex.Add(srcTriIndex);
                                    //记录新加入facet的顶点
                                    removeVertexIndex.Add(tIndex2);
                                    // The ring was just modified, so enumeration over it must stop
                                    // before the enumerator advances again.
                                    break;
                                }
                            }
                            //已找到facet的下一条边，不继续遍历剩下的顶点
                            if (bFacetChanged)
                            {
                                // Leaves the outer enumeration of the modified ring as well; the
                                // do-while restarts the search from a fresh enumerator.
                                break;
                            }
                        }
                        //实现原理是搜寻相邻的三角形，因此每次搜寻的时候需要遍历整个facet
                        //假如搜寻过程遇到了随机出现的相关三角形，就会导致搜寻时间增加
                        //因此这里设计了一个外循环，让搜寻过程代价可控
                    } while (bFacetChanged);

                    //假如添加到facet中的顶点数与去除的数量不一致，那么说明该facet无法构成好的预想的多边形，那么就直接添加包含了该面的所有三角形
                    if (facet.Count != removeVertexIndex.Count)
                    {
                        //此时已经导致同一平面至少会有两个facet
                        foreach (var index in (facetTriIndex))
                        {
                            //保存不在想象的连续面中的三角形
                            var tempTri = mesh.get_Triangle(index);
                            // The ring holds a duplicated index only when its count differs from
                            // the set's. In that case the ring is discarded, and every triangle it
                            // absorbed becomes its own three-index facet.
                            var newfacet = new LinkedList<int>();
                            newfacet.AddLast((int)tempTri.get_Index(0));
                            newfacet.AddLast((int)tempTri.get_Index(1));
                            newfacet.AddLast((int)tempTri.get_Index(2));
                            facets.Add(newfacet);
                        }
                    }
                    else
                    {
                        facets.Add(facet);
                    }

                    //把支持根据相邻三角形搜索求出的facet准备工作完毕
                    iTempTriIndex += 1;
                }
            }

            //最后将求法向失败的三角形各自作为单独的facet，加入到facets集合中
            foreach (var ignoredTriIndex in ignoredTriList)
            {
                // Triangles without a valid normal become single facets with their original vertex
                // indices.
                var tempTri = mesh.get_Triangle(ignoredTriIndex);
                var facet = new LinkedList<int>();
                facet.AddLast((int)tempTri.get_Index(0));
                facet.AddLast((int)tempTri.get_Index(1));
                facet.AddLast((int)tempTri.get_Index(2));
                facets.Add(facet);
            }

            return facets;
        }

        /// <summary>
        /// Collects the faces of every solid found in the element's geometry. FamilyInstance
        /// elements use GetOriginalGeometry, which is the family geometry before the instance's
        /// joins and cuts. Other elements use get_Geometry with default options. If any meshes are
        /// collected, it throws ("mesh parse failed") instead of returning the solid faces.
        /// </summary>
        public static List<Face> GetElemFaces(Element elem)
        {
            Options opt = new Options();

            GeometryElement geoEle = null;
            if (elem is FamilyInstance)
            {
                geoEle = (elem as FamilyInstance).GetOriginalGeometry(opt);
            }
            else geoEle = elem.get_Geometry(opt);

            IList<Solid> solids = new List<Solid>();
            IList<Mesh> meshes = new List<Mesh>();
            List<Face> faces = new List<Face>();
            IList<GeometryElement> geomEles = new List<GeometryElement>();
            CollectSolidMeshGeometry(geoEle, solids, meshes, geomEles, false, true);

            foreach (Solid solid in solids)
            {
                foreach (Face face in solid.Faces)
                {
                    faces.Add(face);
                }
            }

            if (meshes.Count() != 0) throw new System.Exception("网格解析失败!");

            return faces;
        }

        /// <summary>
        /// Builds lines between consecutive vertices of the triangulation of the first solid's
        /// first roughly horizontal planar face, closing back to vertex 0. An element with no such
        /// face returns an empty list.
        /// </summary>
        public static List<Line> GetOutline(Element elem)
        {
            List<Line> ret = new List<Line>();

            // Only solids[0] is examined, so the element must yield at least one solid.
            List<Solid> solids = GetElemSolids(elem).ToList();

            foreach (var face in solids[0].Faces)
            {
                PlanarFace planarFace = face as PlanarFace;
                if (planarFace == null)
                {
                    continue;
                }

                // The normal is tested against +Z and −Z with a tolerance of π/60, i.e. 3 degrees,
                // so both upward and downward faces qualify.
                if (IsParallel(MultiVersionFunctions.GetPlanceFaceNormal(planarFace).Normalize(), XYZ.BasisZ, Math.PI / 60) || IsParallel(MultiVersionFunctions.GetPlanceFaceNormal(planarFace).Negate().Normalize(), XYZ.BasisZ, Math.PI / 60))
                {
                    //获取Face的多边形表示形式
                    var mesh = planarFace.Triangulate();
                    for (int i = 0; i < mesh.Vertices.Count; i++)
                    {
                        //按顺序依次获取每一条边线
                        var start = planarFace.Triangulate().Vertices[i];
                        // For the last vertex, (i + 1) % Count wraps to 0: with 4 vertices, i = 3
                        // connects vertex 3 to vertex 0.
                        var end = i + 1 < mesh.Vertices.Count ? i + 1 : (i + 1) % mesh.Vertices.Count;
                        var endPosition = planarFace.Triangulate().Vertices[end];
                        ret.Add(Line.CreateBound(start, endPosition));
                    }
                    // Stops at the first qualifying face, so at most one face contributes lines.
                    break;
                }
            }

            return ret;
        }
    }
}
