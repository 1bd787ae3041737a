/*
 * Static helpers that read planar and curved face geometry from Revit elements and solids. Most
 * entry points call CollectSolidMeshGeometry on an element's geometry and then use the first
 * solid, all solids, or that solid's faces. Planar faces are sorted into top and bottom by
 * comparing their normals with ±Z against one shared angle tolerance. GetElementFacesByDirToSolid
 * casts a short ray along each face's triangulated normal to find faces whose orientation looks
 * reversed, and GetTopFaces and GetSolidTopAndBottomFaces use that list to swap roles. Other
 * helpers test face containment, build axis-aligned boxes from point lists, read rectangular
 * profile sizes from family symbols, and walk adjacent faces recursively.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = Autodesk.Revit.DB.Color;
using BraneDor;

namespace RevitGeometryUtil
{
    public partial class GeometryUtil
    {
        /// <summary>
        /// Compared with XYZ.AngleTo results, which are in radians, so this allows a normal to be
        /// about five degrees off the vertical axis.
        /// </summary>
        private const double TopBottomAngleTolerance = 0.08726646259971647;

        /// <summary>
        /// 判断面fChild是否在面fParent内
        /// 现阶段只针对定型构件
        /// </summary>
        /// <param name="fChild"></param>
        /// <param name="fParent"></param>
        /// <returns></returns>
        public static bool IsIncluded(Face fChild, Face fParent)
        {
            // Faces of different runtime types are never treated as included. The result is
            // decided by how many child edges lie on fParent: two matching edges suffice for a
            // PlanarFace and three for a CylindricalFace. Any other face type can only return true
            // through the arc shortcut below.
            if (fChild.GetType() != fParent.GetType())
            {
                return false;
            }
            EdgeArrayArray eaa = fChild.EdgeLoops;//得到边界曲线的数组
            int iFineNum = 0;
            int iSum = 0;
            // Only a child with a single edge loop is examined, so a face with holes returns false
            // at the else branch.
            if (eaa.Size == 1)
            {
                EdgeArray ea = eaa.get_Item(0);
                // With the four-edge rule below, iSum is always 3. It is the arc-branch threshold.
                iSum = ea.Size - 1;

                // Only four-sided faces are accepted, which fits rectangular or cylinder-strip
                // faces of standard-shaped members.
                if (4 != ea.Size)
                {
                    return false;
                }

                {
                    foreach (Edge e in ea)//得到线段的数组
                    {
                        Curve cve = e.AsCurve();

                        if (cve is Line)
                        {
                            // This check sits at the start of each line edge, so it sees only the
                            // edges already counted. A face reaching two or three matches on its
                            // last edge is caught by the checks after the loop instead.
                            if (iFineNum >= 2 && fChild is PlanarFace)
                            {
                                return true;
                            }

                            if (iFineNum >= 3 && fChild is CylindricalFace)
                            {
                                return true;
                            }

                            int NumofEachEdge = 0;
                            XYZ ptProjective = new XYZ();
                            IntersectionResult irProjective = null;
                            // The parameter steps from 0 towards 1 by 0.1. Floating-point
                            // accumulation decides whether the value exactly 1 is reached, so
                            // roughly eleven samples are taken.
                            for (double i = 0; i <= 1; i += 0.1)
                            {
                                // The interpolation runs from the end point (i = 0) to the start
                                // point. For example, at i = 0.3 with start (0,0,0) and end
                                // (10,0,0), the sample is (7,0,0).
                                ptProjective = new XYZ(GetEndPoint(cve, 0).X * i + GetEndPoint(cve, 1).X * (1 - i),
                                    GetEndPoint(cve, 0).Y * i + GetEndPoint(cve, 1).Y * (1 - i),
                                    GetEndPoint(cve, 0).Z * i + GetEndPoint(cve, 1).Z * (1 - i));
                                irProjective = fParent.Project(ptProjective);
                                // A sample lies on fParent when its projection lands back on the
                                // same point. A null result, meaning the projection falls off the
                                // face, does not count.
                                if (null != irProjective)
                                    if (irProjective.XYZPoint.IsAlmostEqualTo(ptProjective))
                                    {
                                        NumofEachEdge++;
                                    }

                                // Three matching samples are enough to mark the whole edge as
                                // lying on the parent. The loop stops early so the edge is counted
                                // once.
                                if (NumofEachEdge > 2)
                                {
                                    iFineNum++;
                                    break;
                                }
                            }
                        }
                        else if (cve is Arc)
                        {
                            // Arcs use the fixed threshold of 3 for every face type. With three
                            // edges already matched, the method returns true before looking at
                            // this arc.
                            if (iFineNum >= iSum)
                            {
                                return true;
                            }

                            int NumofEachEdge = 0;
                            IntersectionResult irProjective = null;
                            // Arcs are checked at their tessellation points rather than by linear
                            // interpolation, because a straight blend of the ends would leave the
                            // curve.
                            IList<XYZ> ptTess = cve.Tessellate();
                            for (int i = 0; i < ptTess.Count; i++)
                            {
                                irProjective = fParent.Project(ptTess[i]);
                                if (null != irProjective)
                                {
                                    if (irProjective.XYZPoint.IsAlmostEqualTo(ptTess[i]))
                                    {
                                        NumofEachEdge++;
                                    }
                                }
                                // Arcs need only two matching tessellation points, fewer than the
                                // three required for straight edges.
                                if (NumofEachEdge >= 2)
                                {
                                    iFineNum++;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                return false;
            }

            // These checks catch matches counted on the last edge, which the in-loop checks never
            // see.
            if (iFineNum >= 2 && fChild is PlanarFace)
            {
                return true;
            }

            if (iFineNum >= 3 && fChild is CylindricalFace)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 得到当前的长宽高box
        /// </summary>
        /// <param name="loop"></param>
        /// <returns></returns>
        public static BoundingBoxXYZ GetLoopBox3D(List<XYZ> loop)
        {
            // loop[0] seeds both the minimum and the maximum, so an empty list throws. For
            // example, the points (0,0,0) and (2,-1,3) give Min (0,-1,0) and Max (2,0,3). Each
            // axis is tracked on its own, so Min and Max need not be input points.
            XYZ ptpoint0 = loop[0];
            double minx = ptpoint0.X, miny = ptpoint0.Y, minz = ptpoint0.Z,
                maxx = ptpoint0.X, maxy = ptpoint0.Y, maxz = ptpoint0.Z;
            for (int ii = 1; ii < loop.Count(); ii++)
            {
                XYZ pointii = loop[ii];

                if (pointii.X > maxx)
                {
                    maxx = pointii.X;
                }
                if (pointii.X < minx)
                {
                    minx = pointii.X;
                }

                if (pointii.Y > maxy)
                {
                    maxy = pointii.Y;
                }
                if (pointii.Y < miny)
                {
                    miny = pointii.Y;
                }

                if (pointii.Z > maxz)
                {
                    maxz = pointii.Z;
                }
                if (pointii.Z < minz)
                {
                    minz = pointii.Z;
                }
            }

            BoundingBoxXYZ bxz = new BoundingBoxXYZ();
            bxz.Min = new XYZ(minx, miny, minz);
            bxz.Max = new XYZ(maxx, maxy, maxz);

            return bxz;
        }

        /// <summary>
        /// 得到当前的长宽高box
        /// </summary>
        /// <param name="loop"></param>
        /// <returns></returns>
        public static BoundingBoxXYZ GetLoopBox3D(List<Pt3D> loop)
        {
            // This is the same computation as the XYZ overload, applied to Pt3D coordinates. An
            // empty list throws here as well.
            Pt3D ptpoint0 = loop[0];
            double minx = ptpoint0.X, miny = ptpoint0.Y, minz = ptpoint0.Z,
                maxx = ptpoint0.X, maxy = ptpoint0.Y, maxz = ptpoint0.Z;
            for (int ii = 1; ii < loop.Count(); ii++)
            {
                Pt3D pointii = loop[ii];

                if (pointii.X > maxx)
                {
                    maxx = pointii.X;
                }
                if (pointii.X < minx)
                {
                    minx = pointii.X;
                }

                if (pointii.Y > maxy)
                {
                    maxy = pointii.Y;
                }
                if (pointii.Y < miny)
                {
                    miny = pointii.Y;
                }

                if (pointii.Z > maxz)
                {
                    maxz = pointii.Z;
                }
                if (pointii.Z < minz)
                {
                    minz = pointii.Z;
                }
            }

            BoundingBoxXYZ bxz = new BoundingBoxXYZ();
            bxz.Min = new XYZ(minx, miny, minz);
            bxz.Max = new XYZ(maxx, maxy, maxz);

            return bxz;
        }

        /// <summary>
        /// 得到线条的两端点坐标
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="startPt"></param>
        /// <param name="endPt"></param>
        public static void GetCurveEndPoints(Curve curve, ref XYZ startPt, ref XYZ endPt)
        {
            // For a null curve, both outputs are set to null rather than left unchanged.
            startPt = GetEndPoint(curve, 0);
            endPt = GetEndPoint(curve, 1);
        }

        /// <summary>
        /// 得到直线两端点坐标
        /// </summary>
        /// <param name="line"></param>
        /// <param name="startPt"></param>
        /// <param name="endPt"></param>
        public static void GetLineEndPoints(Line line, ref XYZ startPt, ref XYZ endPt)
        {
            // A Line is a Curve, so this forwards to the curve version with no extra checks.
            GetCurveEndPoints(line, ref startPt, ref endPt);
        }

        /// <summary>
        /// 得到线条的端点
        /// </summary>
        /// <param name="cv"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static XYZ GetEndPoint(Curve cv, int index)
        {
            // Index 0 is the start and 1 is the end. Any other index, or a null curve, gives null
            // instead of an exception from Revit.
            if (null == cv || index < 0 || index > 1)
            {
                return null;
            }

            return cv.GetEndPoint(index);
        }

        /// <summary>
        /// 获得对应的面
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static Face GetFace(Edge edge, int index)
        {
            // An edge borders two faces, reached through indices 0 and 1. FindFace uses this to
            // step from one face to its neighbour.
            if (null == edge || index < 0 || index > 1)
            {
                return null;
            }

            return edge.GetFace(index);
        }

        /// <summary>
        /// 求点在直线上的投影点
        /// </summary>
        /// <param name="lineAB"></param>
        /// <param name="ptO"></param>
        /// <returns></returns>
        public static XYZ GetProjectivePoint(Line lineAB, XYZ ptO)
        {
            XYZ pA = null, pB = null;
            GetLineEndPoints(lineAB, ref pA, ref pB);	// 得到直线两端点坐标
            XYZ vectorAO = ptO - pA;
            XYZ vectorAB = pB - pA;
            // lambda is the signed distance from A along AB, which is the dot product divided by
            // |AB|. The point is then found along the unit direction, so it may lie beyond A or B.
            // For example, A=(0,0,0), B=(2,0,0) and O=(1,3,0) give lambda 1 and the point (1,0,0).
            double lambda = (vectorAO.X * vectorAB.X + vectorAO.Y * vectorAB.Y + vectorAO.Z * vectorAB.Z) / vectorAB.GetLength();
            XYZ ptProject = pA + lambda * vectorAB.Normalize();
            return ptProject;
        }

        /// <summary>
        /// 墙是否上下平的
        /// </summary>
        public static bool IsUpAndDownFlat(Options op, Wall wall)
        {
            // A wall counts as flat on top and bottom only when its first solid has exactly two
            // planar faces with normal ±Z, and these sit at the top and bottom of the wall's
            // bounding box.
            FaceArray faces = GetSolidFaces(wall, op);
            if (null == faces)
            {
                return false;
            }

            List<PlanarFace> pFace = new List<PlanarFace>();
            foreach (Face f in faces)
            {
                if (f is PlanarFace pf)
                {
                    XYZ normal = MultiVersionFunctions.GetPlanceFaceNormal(pf);
                    // An exact ±Z match is needed here, unlike the angle tolerance used elsewhere,
                    // so slightly sloped caps are not counted.
                    if (normal.Normalize().IsAlmostEqualTo(XYZ.BasisZ) || normal.Negate().Normalize().IsAlmostEqualTo(XYZ.BasisZ))
                    {
                        pFace.Add(pf);
                    }
                }
            }

            {
                BoundingBoxXYZ boundingBox = wall.get_BoundingBox(null);
                // Three or more horizontal faces, for example from a stepped top, make the result
                // false. So does a missing bounding box.
                if (2 == pFace.Count && null != boundingBox)
                {
                    // A planar face's Origin lies on its plane, so for a horizontal face its Z is
                    // the height of the face.
                    PlanarFace pfUp = pFace[0].Origin.Z > pFace[1].Origin.Z ? pFace[0] : pFace[1];
                    PlanarFace pfDown = pFace[0].Origin.Z > pFace[1].Origin.Z ? pFace[1] : pFace[0];
                    // Both caps must match the model bounding box, with a null view, to within
                    // 1e-6. Otherwise some other geometry extends above or below them.
                    if (MathUtil.IsAlmostEqual(pfUp.Origin.Z, boundingBox.Max.Z, 1e-06) && MathUtil.IsAlmostEqual(pfDown.Origin.Z, boundingBox.Min.Z, 1e-06))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 获得顶面
        /// </summary>
        public static List<PlanarFace> GetTopFaces(Options ro, Solid solid, List<Face> errFaces)
        {
            // Top faces are planar faces whose normal points within the tolerance of +Z. errFaces,
            // faces whose orientation was found to be reversed, then corrects this list.
            if (solid == null)
            {
                return null;
            }

            FaceArray faces = solid.Faces;
            if (faces == null)
            {
                return null;
            }

            List<PlanarFace> vecTopFaces = new List<PlanarFace>();
            foreach (Face f in faces)
            {
                if (!(f is PlanarFace pf))
                {
                    continue;
                }

                Mesh mesh = pf.Triangulate();
                MeshTriangle meshT = mesh.get_Triangle(0);
                // The normal comes from the winding of the first mesh triangle, not from the
                // face's stored normal, so it follows the triangulation order.
                XYZ normalVector = (meshT.get_Vertex(2) - meshT.get_Vertex(1)).CrossProduct(meshT.get_Vertex(0) - meshT.get_Vertex(1));
                double angleToUp = normalVector.AngleTo(XYZ.BasisZ);

                if (angleToUp < TopBottomAngleTolerance)
                {
                    vecTopFaces.Add(pf);
                }
            }

            // If no face looks upward, faces in errFaces with a downward normal are taken as tops,
            // treating their orientation as flipped. The method returns null if this also finds
            // none.
            if (vecTopFaces.Count() == 0)
            {
                foreach (Face f in errFaces)
                {
                    if (!(f is PlanarFace pf))
                    {
                        continue;
                    }
                    double angleToUp = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ.Negate());
                    if (angleToUp < TopBottomAngleTolerance)
                    {
                        vecTopFaces.Add(pf);
                    }
                }
                if (vecTopFaces.Count == 0)
                {
                    return null;
                }
                else
                {
                    return vecTopFaces;
                }
            }
            else
            {
                // Each reversed planar face found among the tops is removed, because its
                // triangulated "up" really means down. A reversed face not found is added when its
                // normal points down.
                bool bIsIn = false;
                foreach (Face f in errFaces)
                {
                    bIsIn = false;
                    if (!(f is PlanarFace pf))
                    {
                        continue;
                    }

                    PlanarFace pf1 = null;

                    for (int i = vecTopFaces.Count - 1; i >= 0; i--)
                    {
                        // Faces are matched by hash code rather than by geometry, so only
                        // hash-equal face objects count as the same face.
                        if (vecTopFaces[i].GetHashCode() == pf.GetHashCode())
                        {
                            bIsIn = true;
                            pf1 = vecTopFaces[i];
                            break;
                        }
                    }

                    // pf1 stays null when nothing matched, and removing null from the list does
                    // nothing.
                    vecTopFaces.Remove(pf1);
                    if (!bIsIn)
                    {
                        double angleToUp = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ.Negate());
                        if (angleToUp < TopBottomAngleTolerance)
                        {
                            vecTopFaces.Add(pf);
                        }
                    }
                }

                return vecTopFaces;
            }
        }

        /// <summary>
        /// 获得墙底面
        /// </summary>
        public static FaceArray GetBottomFaces(Options op, Element elem)
        {
            // Despite the summary, any planar face within tolerance of +Z or -Z is collected, so
            // both caps come back. Null means no such face or no usable solid.
            FaceArray faces = GetSolidFaces(elem, op);
            if (null == faces)
            {
                return null;
            }

            FaceArray vecTopFaces = new FaceArray();
            foreach (Face f in faces)
            {
                if (!(f is PlanarFace pf))
                {
                    continue;
                }

                double angleToX = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ);
                double angleToY = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ.Negate());
                if (angleToX < TopBottomAngleTolerance || angleToY < TopBottomAngleTolerance)
                {
                    vecTopFaces.Append(pf);
                }
            }

            if (vecTopFaces.Size == 0)
            {
                return null;
            }
            else
            {
                return vecTopFaces;
            }
        }

        /// <summary>
        /// 获得墙底面
        /// </summary>
        public static FaceArray GetBottomFaces(Solid solid)
        {
            // This is the solid-based version of the element overload. It also keeps both upward
            // and downward faces, and returns null when none are found.
            if (null == solid)
            {
                return null;
            }

            FaceArray faces = solid.Faces;
            if (faces == null)
            {
                return null;
            }

            FaceArray vecTopFaces = new FaceArray();
            foreach (Face f in faces)
            {
                if (!(f is PlanarFace pf))
                {
                    continue;
                }

                double angleToX = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ);
                double angleToY = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ.Negate());
                if (angleToX < TopBottomAngleTolerance || angleToY < TopBottomAngleTolerance)
                {
                    vecTopFaces.Append(pf);
                }
            }

            if (vecTopFaces.Size == 0)
            {
                return null;
            }
            else
            {
                return vecTopFaces;
            }
        }

        /// <summary>
        /// 获得墙底面
        /// </summary>
        public static FaceArray GetStrictBottomFaces(Options op, Element elem)
        {
            // Only faces whose normal points within tolerance of -Z are kept, so top faces are
            // left out. Null means none were found or no solid was obtained.
            FaceArray faces = GetSolidFaces(elem, op);
            if (null == faces)
            {
                return null;
            }

            FaceArray vecTopFaces = new FaceArray();
            double angleToY = 0;
            foreach (Face f in faces)
            {
                if (!(f is PlanarFace pf))
                {
                    continue;
                }

                angleToY = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ.Negate());
                if (angleToY < TopBottomAngleTolerance)
                {
                    vecTopFaces.Append(pf);
                }
            }

            if (vecTopFaces.Size == 0)
            {
                return null;
            }
            else
            {
                return vecTopFaces;
            }
        }

        /// <summary>
        /// 获得墙底面
        /// </summary>
        public static FaceArray GetStrictBottomFaces(Solid solid)
        {
            // This is the solid-based version of the strict filter, keeping downward faces only.
            if (null == solid)
            {
                return null;
            }

            FaceArray faces = solid.Faces;
            if (faces == null)
            {
                return null;
            }

            FaceArray vecTopFaces = new FaceArray();
            double angleToY = 0;
            foreach (Face f in faces)
            {
                if (!(f is PlanarFace pf))
                {
                    continue;
                }

                angleToY = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ.Negate());
                if (angleToY < TopBottomAngleTolerance)
                {
                    vecTopFaces.Append(pf);
                }
            }

            if (vecTopFaces.Size == 0)
            {
                return null;
            }
            else
            {
                return vecTopFaces;
            }
        }

        /// <summary>
        /// Picks the face whose line edges reach the lowest Z, measured at the lower end point of
        /// each edge across all loops. An empty list throws at the final index. Arc and other
        /// non-line edges are ignored, so a face with only curved edges stays at the default index
        /// 0 unless no other face has a line edge. For example, faces reaching z=0 and z=-1 give
        /// the second face.
        /// </summary>
        public static PlanarFace GetLowestFace(List<PlanarFace> tbface)
        {
            PlanarFace smallestBottomFace = null;
            double smallestZ = double.MaxValue;
            int iLow = 0;
            int jj = 0;
            for (int ii = 0; ii < tbface.Count(); ii++)
            {
                smallestBottomFace = tbface[ii];
                EdgeArrayArray edgearry = smallestBottomFace.EdgeLoops;
                for (int eai = 0; eai < edgearry.Size; eai++)
                {
                    jj = 0;
                    foreach (Edge e in edgearry[eai])//得到线段的数组
                    {
                        Curve cv = e.AsCurve();

                        if (null != cv && cv is Line)
                        {
                            double height = 0;
                            XYZ PE0 = GetEndPoint(cv, 0);
                            XYZ PE1 = GetEndPoint(cv, 1);
                            if (PE1.Z > PE0.Z)
                            {
                                height = PE0.Z;
                            }
                            else
                            {
                                height = PE1.Z;
                            }
                            // smallestZ starts above every height, so the first line edge seeds
                            // it. Later faces replace it only when strictly lower, so ties keep
                            // the earlier face.
                            if (ii == 0)
                            {
                                if (smallestZ > height)
                                {
                                    smallestZ = height;
                                    iLow = 0;
                                }
                                else if (smallestZ > height)
                                {
                                    smallestZ = height;
                                }
                            }
                            else
                            {
                                if (smallestZ > height)
                                {
                                    smallestZ = height;
                                    iLow = ii;
                                }
                            }
                        }
                        jj++;
                    }
                }
            }
            smallestBottomFace = tbface[iLow];

            return smallestBottomFace;
        }

        /// <summary>
        /// 获得Solid
        /// </summary>
        public static Solid GetSolid(Element elem, Options op)
        {
            // The check accepts one solid alone, or any number of solids when meshes were also
            // collected. In both cases only solids[0] is returned. Two solids and no meshes give
            // null.
            List<Solid> solids = new List<Solid>();
            List<Mesh> meshs = new List<Mesh>();
            List<GeometryElement> instances = new List<GeometryElement>(); //未使用...

            CollectSolidMeshGeometry(elem.get_Geometry(op), solids, meshs, instances, false, true);

            // This returns null when no solid was collected, or when there is not exactly one solid
            // and no meshes were collected. Otherwise the first solid is used.
            if (solids.Count == 0 || solids.Count != 1 && meshs.Count == 0)
            {
                return null;
            }
            return solids[0];
        }

        /// <summary>
        /// 获得Solid
        /// </summary>
        public static FaceArray GetSolidFaces(Element elem, Options op)
        {
            // This applies the same acceptance rule as GetSolid and returns the first solid's
            // faces. Null means the rule failed.
            List<Solid> solids = new List<Solid>();
            List<Mesh> meshs = new List<Mesh>();
            List<GeometryElement> instances = new List<GeometryElement>(); //未使用...

            CollectSolidMeshGeometry(elem.get_Geometry(op), solids, meshs, instances, false, true);

            if (solids.Count == 0 || solids.Count != 1 && meshs.Count == 0)
            {
                return null;
            }
            return solids[0].Faces;
        }

        /// <summary>
        /// 从族中获取定型的宽高尺寸
        /// </summary>
        /// <param name="famSym">族</param>
        /// <param name="width">定型宽度</param>
        /// <param name="height">定型长度</param>
        public static void GetProfilefromFamSym(FamilySymbol famSym, ref int width, ref int height)
        {
            if (null != famSym)
            {
                // Fine detail is requested so the symbol's profile lines are present in the
                // geometry.
                Options om = new Options();
                om.DetailLevel = ViewDetailLevel.Fine;
                GeometryElement ele = famSym.get_Geometry(om);
                if (null == ele)
                {
                    return;
                }

                // Only top-level geometry objects are scanned. Lines nested inside instances or
                // solids are not reached.
                IEnumerator<GeometryObject> geoSet = ele.GetEnumerator();
                while (geoSet.MoveNext())
                {
                    GeometryObject geoObject = geoSet.Current;
                    if (geoObject != null)
                    {
                        if (geoObject is Line)
                        {
                            Line lines = geoObject as Line;
                            // Lines parallel to X give the width and lines parallel to Y give the
                            // height. When several lines match, the last one wins, and a missing
                            // axis leaves its ref value unchanged.
                            if (lines.Direction.Normalize().IsAlmostEqualTo(XYZ.BasisX) || lines.Direction.Negate().Normalize().IsAlmostEqualTo(XYZ.BasisX))
                            {
                                // Length is in feet, and 304.8 converts it to millimetres before
                                // rounding. For example, 0.5 ft gives 152.4, which rounds to 152.
                                width = (int)Math.Round(lines.Length * 304.8, 0);
                            }
                            else if (lines.Direction.Normalize().IsAlmostEqualTo(XYZ.BasisY) || lines.Direction.Negate().Normalize().IsAlmostEqualTo(XYZ.BasisY))
                            {
                                height = (int)Math.Round(lines.Length * 304.8, 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when the profile yields both a width and a height. On false the caller's ref
        /// values are left untouched, because temporaries collect the readings first.
        /// </summary>
        public static bool IsRectProfileFamily(Element profileFamily, ref int width, ref int height)
        {
            if (null != profileFamily)
            {
                FamilySymbol fs = profileFamily as FamilySymbol;
                if (null != fs)
                {
                    int tempWidth = 0;
                    int tempHeight = 0;
                    GetProfilefromFamSym(fs, ref tempWidth, ref tempHeight);
                    if (tempWidth != 0 && tempHeight != 0)
                    {
                        width = tempWidth;
                        height = tempHeight;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 获得元素面.
        /// </summary>
        /// <param name="errorFaces">错误的元素面.</param>
        /// <param name="elem">目标元素.</param>
        /// <param name="op">解析选项.</param>
        /// <param name="bDirToSolid">直到确定solid.</param>
        public static void GetElementFacesByDirToSolid(List<Face> errorFaces, Element elem, Options op, bool bDirToSolid = false)
        {
            List<Solid> solids = new List<Solid>();
            List<Mesh> meshs = new List<Mesh>();
            List<GeometryElement> instances = new List<GeometryElement>();//未使用...

            CollectSolidMeshGeometry(elem.get_Geometry(op), solids, meshs, instances, false, true);

            // Every collected solid is checked, and results from all of them are added to the same
            // errorFaces list, which is never cleared here.
            for (int i = 0; i < solids.Count; i++)
            {
                GetSolidFacesByDirToSolid(errorFaces, solids[i], op, bDirToSolid);
            }
        }

        /// <summary>
        /// 获得元素面.
        /// </summary>
        /// <param name="errorFaces">错误的元素面.</param>
        /// <param name="solid">目标元素.</param>
        /// <param name="op">解析选项.</param>
        /// <param name="bDirToSolid">直到确定solid.</param>
        public static void GetSolidFacesByDirToSolid(List<Face> errorFaces, Solid solid, Options op, bool bDirToSolid = false)//体面
        {
            // A face is added when its outward ray meets the inside of the solid and bDirToSolid
            // is false. With bDirToSolid true, a face is added when the ray misses. The ray starts
            // on the face, so a normal pointing into the solid gives inside segments.
            if (solid == null)
            {
                return;
            }

            SolidCurveIntersectionOptions sci = new SolidCurveIntersectionOptions();
            // Only segments inside the solid are reported, so a non-zero count means the ray
            // entered the body.
            sci.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

            {
                FaceArray vecBottomFaces = solid.Faces;
                foreach (Face f in vecBottomFaces)
                {
                    Mesh mesh = f.Triangulate();
                    MeshTriangle meshT = mesh.get_Triangle(0);

                    //沿着法线方向生成射线相交于体即为朝外，不相交即朝里
                    XYZ mid = new XYZ((meshT.get_Vertex(0).X + meshT.get_Vertex(2).X) * 0.5, (meshT.get_Vertex(0).Y + meshT.get_Vertex(2).Y) * 0.5, (meshT.get_Vertex(0).Z + meshT.get_Vertex(2).Z) * 0.5);

                    // The ray starts at the midpoint of the first triangle's vertices 0 and 2,
                    // which lies on the face. It runs along the normal taken from that triangle's
                    // winding, the same rule GetTopFaces uses.
                    XYZ normalVector = (meshT.get_Vertex(2) - meshT.get_Vertex(1)).CrossProduct(meshT.get_Vertex(0) - meshT.get_Vertex(1));

                    Line line = null;
                    try
                    {
                        // The ray length is 1524 mm converted to internal feet, 5 ft, along the
                        // unit normal.
                        line = Line.CreateBound((new XYZ(mid.X, mid.Y, mid.Z)), new XYZ(mid.X + (normalVector.Normalize()).Multiply(1524).X / 304.8, mid.Y + (normalVector.Normalize()).Multiply(1524).Y / 304.8, mid.Z + (normalVector.Normalize()).Multiply(1524).Z / 304.8));
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException ex)
                    {
                        // A degenerate triangle gives a zero normal and a point-length line. The
                        // face is then skipped instead of classified.
                        continue;
                    }

                    try
                    {
                        SolidCurveIntersection sci1 = solid.IntersectWithCurve(line, sci);
                        if (sci1.SegmentCount != 0)
                        {
                            if (!bDirToSolid)
                            {
                                errorFaces.Add(f);
                            }
                        }
                        else
                        {
                            if (bDirToSolid)
                            {
                                errorFaces.Add(f);
                            }
                        }
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException ex)
                    {
                        // An argument error from the intersection is reported as a solid that is
                        // not closed, so the whole scan stops.
                        throw new Exception("体数据不闭合！");
                    }
                }
            }
        }

        /// <summary>
        /// 获得几何信息的面
        /// </summary>
        public static List<Face> GetAllSolidFaces(Element elem, Options op)
        {
            List<Solid> solids = new List<Solid>();
            List<Mesh> meshs = new List<Mesh>();
            List<GeometryElement> instances = new List<GeometryElement>();//未使用...

            CollectSolidMeshGeometry(elem.get_Geometry(op), solids, meshs, instances, false, true);

            List<Face> vecFaces = new List<Face>();
            // Faces of all collected solids are flattened into one list in solid order. Collected
            // meshes add nothing.
            for (int i = 0; i < solids.Count; i++)
            {
                for (int j = 0; j < solids[i].Faces.Size; j++)
                {
                    vecFaces.Add(solids[i].Faces[j]);
                }
            }

            return vecFaces;
        }

        /// <summary>
        /// 获得solid的顶面底面
        /// </summary>
        public static void GetSolidTopAndBottomFaces(List<PlanarFace> vecTopFaces, List<PlanarFace> vecBottomFaces, Element elem)
        {
            // Both lists are appended to and never cleared, so the caller controls their starting
            // contents.
            if (vecTopFaces == null || vecBottomFaces == null)
            {
                return;
            }

            List<Face> errFaces = new List<Face>();
            // A fresh Options object is passed here, as for the face list below.
            GetElementFacesByDirToSolid(errFaces, elem, new Options());

            bool bIsIn = false;
            Options ro = new Options();
            // This needs exactly the solid acceptance rule of GetSolidFaces, so an element that
            // fails it leaves both lists unchanged.
            FaceArray vecAllFaces = GetSolidFaces(elem, ro);
            if (null == vecAllFaces)
            {
                return;
            }

            foreach (Face f in vecAllFaces)
            {
                if (!(f is PlanarFace pf))
                {
                    continue;
                }

                // A horizontal face is within tolerance of only one of these two directions, so it
                // lands in at most one list.
                double angleToUp = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ);
                double angleToDown = MultiVersionFunctions.GetPlanceFaceNormal(pf).AngleTo(XYZ.BasisZ.Negate());
                bIsIn = false;
                // errFaces holds faces whose triangulated normal points into the solid. For those
                // faces the top and bottom roles are swapped below. A face matches when both its
                // normal and its origin are almost equal; curved faces in errFaces never match.
                foreach (PlanarFace cappf in errFaces.OfType<PlanarFace>())
                {
                    if (MultiVersionFunctions.GetPlanceFaceNormal(cappf).IsAlmostEqualTo(MultiVersionFunctions.GetPlanceFaceNormal(pf)) && cappf.Origin.IsAlmostEqualTo(pf.Origin))
                    {
                        bIsIn = true;
                        break;
                    }
                }
                if (bIsIn)
                {
                    if (MathUtil.IsLess(angleToDown, TopBottomAngleTolerance))
                    {
                        vecTopFaces.Add(pf);
                    }

                    if (MathUtil.IsLess(angleToUp, TopBottomAngleTolerance))
                    {
                        vecBottomFaces.Add(pf);
                    }
                }
                else
                {
                    // For a face with normal orientation, a downward normal means bottom and an
                    // upward normal means top.
                    if (MathUtil.IsLess(angleToDown, TopBottomAngleTolerance))
                    {
                        vecBottomFaces.Add(pf);
                    }

                    if (MathUtil.IsLess(angleToUp, TopBottomAngleTolerance))
                    {
                        vecTopFaces.Add(pf);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every face reachable from face through shared edges into faces, starting with
        /// face itself.
        /// </summary>
        public static void GetSolidFacesByOneFace(List<Face> faces, Face face)
        {
            FindFace(faces, face);
        }

        /// <summary>
        /// Depth-first walk over face adjacency. Recursion depth grows with the number of faces
        /// reached, and duplicates are kept out by the Equals check.
        /// </summary>
        public static void FindFace(List<Face> faces, Face curFace)
        {
            EdgeArrayArray edgeArray = curFace.EdgeLoops;
            // Only the first edge loop is followed, so neighbours reachable only through inner
            // loops are found only if another path leads to them.
            EdgeArray edges = edgeArray.get_Item(0);
            Face face = null;
            int size = 0;
            int i = 0;
            bool bIn = true;
            // The current face is added before its edges are walked, so the recursion never comes
            // back to it.
            faces.Add(curFace);
            foreach (Edge edge in edges)
            {
                bIn = true;
                face = GetFace(edge, 0);
                // Of the two faces sharing the edge, the one that is not the current face is the
                // neighbour.
                if (curFace.Equals(face))
                {
                    face = GetFace(edge, 1);
                }
                size = faces.Count;
                // The list is scanned up to its size at this moment, which includes faces added by
                // earlier recursive calls.
                for (i = 0; i < size; i++)
                {
                    if (face.Equals(faces[i]))
                    {
                        bIn = false;
                    }
                }
                if (bIn)
                {
                    // Recursing on a new neighbour adds it and its own unvisited neighbours before
                    // the next edge of this face is handled.
                    FindFace(faces, face);
                }
            }
        }
    }
}
