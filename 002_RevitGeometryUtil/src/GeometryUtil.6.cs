/*
 * Static Revit geometry helpers on GeometryUtil. They turn a planar face's edge loops into one
 * outer point loop plus hole loops, test bounding boxes and parallel planar faces for a
 * child-inside-parent relation, pick an element's single top or bottom face, measure point loops,
 * and rotate vectors or points onto axes. Several methods open a family document with EditFamily,
 * look for exactly one form of a given kind, and read its profile curves. GetExtrusionValues and
 * GetSweepValues use GetTransformToZ to build a transform that moves the profile plane's origin to
 * zero and lays the plane onto XY. IsSweep, IsFamilySweep and IsFamilyExtrusion hand those values
 * back through ref parameters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BraneDor;

namespace RevitGeometryUtil
{
    public partial class GeometryUtil
    {
        /// <summary>
        /// Writes the outer loop into loopRecords[0] and holes into loopRecords[1..], passing each
        /// point through AddPointToLoops with trans and needReverse. It also appends each accepted
        /// edge loop's curves to m_loopCvs. loopRecords must already hold at least one entry
        /// whenever a loop is accepted, since index 0 is written unchecked. A null face leaves both
        /// outputs unchanged.
        /// </summary>
        public static void GetFaceLoops(PlanarFace face, List<CurveRecord> loopRecords, Transform trans, List<List<Autodesk.Revit.DB.Curve>> m_loopCvs, bool needReverse = false)
        {
            if (face == null)
                return;

            // The same normalized normal is handed to every SetLoop call, so all loops of the face
            // are measured against one direction.
            XYZ normal = MultiVersionFunctions.GetPlanceFaceNormal(face).Normalize();
            List<LoopWithArea> loops = new List<LoopWithArea>();
            EdgeArrayArray edgeLoops = face.EdgeLoops;
            foreach (EdgeArray item in edgeLoops)
            {
                List<XYZ> loop = new List<XYZ>();
                // Loops that SearchLoopByOrder rejects, or that yield fewer than three points, are
                // skipped entirely and get no m_loopCvs entry either.
                if (SearchLoopByOrder(item, face, loop) && loop.Count > 2)
                {
                    LoopWithArea loopw = new LoopWithArea();
                    loopw.SetLoop(normal, loop);
                    loops.Add(loopw);
                    // SetPos stores the loop's index among this face's accepted loops before any
                    // sorting. That index equals the position of the matching curve list in
                    // m_loopCvs, offset by however many lists m_loopCvs held on entry.
                    loopw.SetPos(loops.Count - 1);

                    List<Autodesk.Revit.DB.Curve> cvs = new List<Autodesk.Revit.DB.Curve>();
                    foreach (Autodesk.Revit.DB.Edge edge in item)
                    {
                        // AsCurveFollowingFace gives each edge's curve as it runs along this
                        // face's boundary, not in the edge's own direction.
                        Autodesk.Revit.DB.Curve cv = edge.AsCurveFollowingFace(face);
                        cvs.Add(cv);
                    }
                    m_loopCvs.Add(cvs);
                }
            }

            List<int> positive = new List<int>();
            List<int> negative = new List<int>();
            if (loops.Count == 1)
            {
                List<XYZ> loop = loops[0].GetLoop();
                // With a single loop, a negative GetArea writes the points last to first. Example:
                // a loop of area -12 with points A, B, C is stored as C, B, A, while area 12 keeps
                // A, B, C.
                if (loops[0].GetArea() < 0f)
                {
                    for (int j = loop.Count - 1; j >= 0; j--)
                        AddPointToLoops(loopRecords[0].Pts, loop[j], trans, needReverse);
                }
                else
                {
                    foreach (XYZ pt in loop)
                        AddPointToLoops(loopRecords[0].Pts, pt, trans, needReverse);
                }

                loopRecords[0].NPos = loops[0].GetPos();
                CombinSameDirPoint(loopRecords[0].Pts);
            }
            else if (loops.Count > 0)
            {
                LoopWithAreaComparer c = new LoopWithAreaComparer();
                loops.Sort(0, loops.Count, c);
                // bSign records whether the last loop after sorting has negative area. Loops of
                // that same sign go to negative and loops of the opposite sign go to positive; a
                // zero area always lands in negative.
                bool bSign = loops[loops.Count - 1].GetArea() < 0f;
                for (int i = 0; i < loops.Count; i++)
                {
                    if (bSign)
                    {
                        if (loops[i].GetArea() > 0f)
                            positive.Add(i);
                        else
                            negative.Add(i);
                    }
                    else
                    {
                        if (loops[i].GetArea() < 0f)
                            positive.Add(i);
                        else
                            negative.Add(i);
                    }
                }

                // Only when exactly one loop shares the last loop's sign is it taken as the outer
                // loop; with two or more, loopRecords is left untouched. Points are copied in
                // stored order with no reversal, unlike the single-loop case. Example: if sorting
                // leaves areas -3, -1, 20, bSign is false, 20 becomes the outer loop, and -3 and
                // -1 fill records 1 and 2.
                if (negative.Count == 1)
                {
                    List<XYZ> loopNeg = loops[negative[0]].GetLoop();
                    foreach (XYZ pt in loopNeg)
                        AddPointToLoops(loopRecords[0].Pts, pt, trans, needReverse);

                    loopRecords[0].NPos = loops[negative[0]].GetPos();
                    CombinSameDirPoint(loopRecords[0].Pts);
                    // positive indexes the sorted list, so hole records follow the comparer's
                    // order rather than the face's EdgeLoops order. NPos keeps the way back to the
                    // original loop.
                    for (int i = 0; i < positive.Count && i + 1 < loopRecords.Count; i++)
                    {
                        List<XYZ> loopPos = loops[positive[i]].GetLoop();
                        foreach (XYZ pt in loopPos)
                        {
                            // The caller pre-sizes loopRecords, one entry for the outer loop plus
                            // one per hole; holes beyond the last entry are dropped.
                            if (loopRecords.Count > i + 1)
                                AddPointToLoops(loopRecords[i + 1].Pts, pt, trans, needReverse);
                        }
                        loopRecords[i + 1].NPos = loops[positive[i]].GetPos();
                        CombinSameDirPoint(loopRecords[i + 1].Pts);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the two boxes' Min–Max extents overlap or touch on all three axes, and
        /// false if either box is null. Swapping child and parent gives the same answer. Example: X
        /// ranges 0–2 and 2–5 touch, which counts as overlapping.
        /// </summary>
        public static bool IsParentEdo(BoundingBoxXYZ child, BoundingBoxXYZ parent)
        {
            if (child == null || parent == null)
                return false;

            if (parent.Max.X < child.Min.X || child.Max.X < parent.Min.X ||							//x方向投影判断
                    parent.Max.Y < child.Min.Y || child.Max.Y < parent.Min.Y ||							//y方向投影判断
                    parent.Max.Z < child.Min.Z || child.Max.Z < parent.Min.Z)							//z方向投影判断，才能说明包围盒相交
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when either corner difference, child Max minus parent Min or child Min
        /// minus parent Max, is perpendicular to dir as IsPerpendicular judges it. Both boxes must
        /// be non-null, since neither is checked here.
        /// </summary>
        public static bool IsParentEdo2(BoundingBoxXYZ child, BoundingBoxXYZ parent, XYZ dir)
        {
            XYZ v1 = child.Max.Subtract(parent.Min);
            XYZ v2 = child.Min.Subtract(parent.Max);
            if (IsPerpendicular(v1, dir) || IsPerpendicular(v2, dir))
                return true;
            return false;
        }

        /// <summary>
        /// Tries every pair of planar child and parent faces whose normals IsParallel accepts
        /// against dir with tolerance 0.05235987755982988, returning true at the first pair
        /// IsIncluded accepts. Non-planar faces are skipped. False means no pair qualified,
        /// including when either collection is empty.
        /// </summary>
        public static bool IsParentEdoByIntersectFace(FaceArray faceCArrays, FaceArray facePArrays,XYZ dir)
        {
            foreach (Autodesk.Revit.DB.Face fChild in faceCArrays)
            {
                PlanarFace pfChild = fChild as PlanarFace;
                if (pfChild == null)
                    continue;

                // Child faces are filtered before the inner loop, so parent faces are never
                // scanned for a child that cannot match.
                if (!IsParallel(MultiVersionFunctions.GetPlanceFaceNormal(pfChild), dir, 0.05235987755982988))
                    continue;

                foreach (Autodesk.Revit.DB.Face fParent in facePArrays)
                {
                    PlanarFace pfParent = fParent as PlanarFace;
                    if (pfParent == null)
                        continue;

                    if (!IsParallel(MultiVersionFunctions.GetPlanceFaceNormal(pfParent), dir, 0.05235987755982988))
                        continue;

                    if (IsIncluded(pfChild, pfParent))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same pairwise search as the FaceArray overload, with the parent faces given as a List.
        /// </summary>
        public static bool IsParentEdoByIntersectFace(FaceArray faceCArrays, List<Face> facePArrays, XYZ dir)
        {
            foreach (Autodesk.Revit.DB.Face fChild in faceCArrays)
            {
                PlanarFace pfChild = fChild as PlanarFace;
                if (pfChild == null)
                    continue;

                if (!IsParallel(MultiVersionFunctions.GetPlanceFaceNormal(pfChild), dir, 0.05235987755982988))
                    continue;

                foreach (Autodesk.Revit.DB.Face fParent in facePArrays)
                {
                    PlanarFace pfParent = fParent as PlanarFace;
                    if (pfParent == null)
                        continue;

                    if (!IsParallel(MultiVersionFunctions.GetPlanceFaceNormal(pfParent), dir, 0.05235987755982988))
                        continue;

                    if (IsIncluded(pfChild, pfParent))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the host's top and bottom references only when there are as many of each.
        /// Exactly one planar face of each kind must remain, and their normals must be equal or
        /// opposite, or null is returned. Non-planar faces are dropped before the count check, so
        /// one planar top plus one curved top fails.
        /// </summary>
        public static PlanarFace GetSolidBottomOrTopFace(HostObject elem, bool top)
        {
            IList<Reference> bottomfaces = HostObjectUtils.GetBottomFaces(elem);
            IList<Reference> topfaces = HostObjectUtils.GetTopFaces(elem);

            List<PlanarFace> boffaces = new List<PlanarFace>();
            List<PlanarFace> toffaces = new List<PlanarFace>();
            // Unequal reference counts leave both lists empty, which the check below turns into
            // null.
            if (topfaces.Count == bottomfaces.Count)
            {
                foreach (Reference face in bottomfaces)
                {
                    GeometryObject go = elem.GetGeometryObjectFromReference(face);
                    PlanarFace f = go as PlanarFace;
                    if (f != null)
                        boffaces.Add(f);
                }

                foreach (Reference face in topfaces)
                {
                    GeometryObject go = elem.GetGeometryObjectFromReference(face);
                    PlanarFace f = go as PlanarFace;
                    if (f != null)
                        toffaces.Add(f);
                }
            }

            if (boffaces.Count != 1 || toffaces.Count != 1)
                return null;

            // Accepting the negated normal as well lets a top and bottom face that point in
            // opposite directions pass; any other pair of directions returns null.
            if (!MultiVersionFunctions.GetPlanceFaceNormal(boffaces[0]).Normalize().IsAlmostEqualTo(MultiVersionFunctions.GetPlanceFaceNormal(toffaces[0]).Normalize())
                && !MultiVersionFunctions.GetPlanceFaceNormal(boffaces[0]).Normalize().IsAlmostEqualTo(MultiVersionFunctions.GetPlanceFaceNormal(toffaces[0]).Normalize().Negate()))
                return null;

            if (top) return toffaces[0];
            else return boffaces[0];
        }

        /// <summary>
        /// Applies the same single-face and parallel-normal checks to faces gathered by
        /// GetSolidTopAndBottomFaces from elem.
        /// </summary>
        public static PlanarFace GetSolidBottomOrTopFace(Element elem, bool top)
        {
            List<PlanarFace> boffaces = new List<PlanarFace>();
            List<PlanarFace> toffaces = new List<PlanarFace>();
            GetSolidTopAndBottomFaces(boffaces, toffaces, elem);

            if (boffaces.Count != 1 || toffaces.Count != 1)
                return null;

            if (!MultiVersionFunctions.GetPlanceFaceNormal(toffaces[0]).Normalize().IsAlmostEqualTo(MultiVersionFunctions.GetPlanceFaceNormal(boffaces[0]).Normalize())
                && !MultiVersionFunctions.GetPlanceFaceNormal(toffaces[0]).Normalize().IsAlmostEqualTo(MultiVersionFunctions.GetPlanceFaceNormal(boffaces[0]).Normalize().Negate()))
                return null;

            // When top is true, the face comes from the list passed first to
            // GetSolidTopAndBottomFaces, named boffaces here.
            if (top) return boffaces[0];
            else return toffaces[0];
        }

        /// <summary>
        /// Scans the loop for its lowest and highest Z. The loop must hold at least one point,
        /// since loop[0] is read unchecked. Example: Z values 3, 1, 7 give minZ 1 and maxZ 7.
        /// </summary>
        public static FloorRange GetRangeFromLoop(List<Pt3D> loop)
        {
            Pt3D pt = loop[0];
            double minZ = pt.Z;
            double maxZ = pt.Z;
            for (int i = 1; i < loop.Count; ++i)
            {
                pt = loop[i];
                if (pt.Z > maxZ)
                    maxZ = pt.Z;
                if (pt.Z < minZ)
                    minZ = pt.Z;
            }

            return new FloorRange(-1, minZ, maxZ, true, true);
        }

        /// <summary>
        /// Takes the XY bounding rectangle of the loop, ignoring Z, and returns one of its two
        /// diagonals through ptS and ptE.
        /// </summary>
        public static void GetXYLineFromLoop(List<Pt3D> loop, XYZ normal, ref Pt2D ptS, ref Pt2D ptE)
        {
            Pt3D pt = loop[0];
            double minX = pt.X;
            double maxX = pt.X;
            double minY = pt.Y;
            double maxY = pt.Y;
            for (int i = 1; i < loop.Count; ++i)
            {
                pt = loop[i];
                if (pt.X > maxX)
                    maxX = pt.X;
                if (pt.X < minX)
                    minX = pt.X;
                if (pt.Y > maxY)
                    maxY = pt.Y;
                if (pt.Y < minY)
                    minY = pt.Y;
            }

            // Both components of dirWal are non-negative, so it can match normal or its negation
            // only when normal is a unit XY vector pointing to (+x,+y) or (−x,−y). Example: points
            // spanning X 0–4 and Y 0–3 give dirWal (0.8, 0.6, 0). With normal (0.8, 0.6, 0) the
            // line runs (0,0) to (4,3); otherwise it runs (0,3) to (4,0).
            XYZ dirWal = new XYZ(maxX -minX, maxY - minY, 0).Normalize();
            if (dirWal.IsAlmostEqualTo(normal) || dirWal.IsAlmostEqualTo(normal.Negate()))
            {
                ptS.X = minX;
                ptS.Y = minY;
                ptE.X = maxX;
                ptE.Y = maxY;
            }
            else
            {
                ptS.X = minX;
                ptS.Y = maxY;
                ptE.X = maxX;
                ptE.Y = minY;
            }
        }

        /// <summary>
        /// Returns the layers of the wall type's compound structure. It returns null when elem is
        /// not a Wall or when its type has no compound structure.
        /// </summary>
        public static IList<CompoundStructureLayer> GetLayserFromWall(Element elem)
        {
            Wall wal = elem as Wall;
            if (wal == null)
                return null;

            WallType tp = wal.WallType;
            CompoundStructure cs = tp.GetCompoundStructure();
            if (cs == null)
                return null;

            return cs.GetLayers();
        }

        /// <summary>
        /// Checks the family document for exactly one element of each form class in turn: Blend,
        /// Extrusion, Sweep, SweptBlend, Revolution. The first match is returned through solid, and
        /// a class with none or several elements is passed over. Example: one Extrusion and two
        /// Blends give ExtrusionType. Exceptions from EditFamily are not caught here.
        /// </summary>
        public static SolidType GetSolidTypeFromFamily(FamilyInstance pInc, ref Element solid)
        {
            if (pInc == null)
                return SolidType.OtherType;

            FamilySymbol fs = pInc.Symbol;
            if (fs == null)
                return SolidType.OtherType;

            Family f = fs.Family;
            if (f == null)
                return SolidType.OtherType;

            // EditFamily opens a separate family document. The instance's own document is not
            // modified. A found form is handed back in it, so the caller closes solid.Document;
            // with none found it is closed here.
            Document fDoc = f.Document.EditFamily(f);
            if (fDoc == null)
                return SolidType.OtherType;


            FilteredElementCollector blendCol = new FilteredElementCollector(fDoc);
            blendCol.WherePasses(new ElementClassFilter(typeof(Blend)));
            IList<Element> blends = blendCol.ToElements();
            if (blends.Count == 1)
            {
                solid = blends[0];
                return SolidType.BlendType;
            }

            FilteredElementCollector extruCol = new FilteredElementCollector(fDoc);
            extruCol.WherePasses(new ElementClassFilter(typeof(Extrusion)));
            IList<Element> extrusions = extruCol.ToElements();
            if (extrusions.Count == 1)
            {
                solid = extrusions[0];
                return SolidType.ExtrusionType;
            }

            FilteredElementCollector sweepCol = new FilteredElementCollector(fDoc);
            sweepCol.WherePasses(new ElementClassFilter(typeof(Sweep)));
            IList<Element> sweeps = sweepCol.ToElements();
            if (sweeps.Count == 1)
            {
                solid = sweeps[0];
                return SolidType.SweepType;
            }

            FilteredElementCollector sweepblendCol = new FilteredElementCollector(fDoc);
            sweepblendCol.WherePasses(new ElementClassFilter(typeof(SweptBlend)));
            IList<Element> sweepblends = sweepblendCol.ToElements();
            if (sweepblends.Count == 1)
            {
                solid = sweepblends[0];
                return SolidType.SweptBlendType;
            }

            FilteredElementCollector revolutionCol = new FilteredElementCollector(fDoc);
            revolutionCol.WherePasses(new ElementClassFilter(typeof(Revolution)));
            IList<Element> revolutions = revolutionCol.ToElements();
            if (revolutions.Count == 1)
            {
                solid = revolutions[0];
                return SolidType.RevolutionType;
            }

            // Reached only when no class had a single element, so solid keeps its incoming value.
            fDoc.Close(false);
            return SolidType.OtherType;
        }

        /// <summary>
        /// Builds a rotation about the origin that turns direction v onto +Z, using axis v×Z and
        /// the angle between them. A v already along +Z gets the identity. Example: v = (1,0,0)
        /// gives angle π/2 and axis (0,−1,0), which takes X to Z.
        /// </summary>
        public static Transform GetTransformToZ(XYZ v)
        {
            Transform trans = null;
            double angle = XYZ.BasisZ.AngleTo(v);
            if (MathUtil.IsAlmostZero(angle))
            {
                trans = Transform.Identity;
            }
            else
            {
                // When v points almost exactly along −Z the cross product nearly vanishes. A
                // half-turn about X is used instead, which takes −Z to +Z.
                XYZ axis = MathUtil.IsAlmostEqual(angle, Math.PI, 0.000001) ? XYZ.BasisX : (v.CrossProduct(XYZ.BasisZ));
                trans = Transform.CreateRotationAtPoint(axis, angle, XYZ.Zero);
            }
            return trans;
        }


        /// <summary>
        /// Same construction toward +X. A v near −X is turned half a circle about Z, which takes −X
        /// to +X.
        /// </summary>
        public static Transform GetTransformToX(XYZ v)
        {
            Transform trans = null;
            double angle = XYZ.BasisX.AngleTo(v);
            if (MathUtil.IsAlmostZero(angle))
            {
                trans = Transform.Identity;
            }
            else
            {
                XYZ axis = MathUtil.IsAlmostEqual(angle, Math.PI, 0.000001) ? XYZ.BasisZ : (v.CrossProduct(XYZ.BasisX));
                trans = Transform.CreateRotationAtPoint(axis, angle, XYZ.Zero);
            }
            return trans;
        }

        /// <summary>
        /// Same construction toward +Y. A v near −Y is turned half a circle about X, which takes −Y
        /// to +Y.
        /// </summary>
        public static Transform GetTransformToY(XYZ v)
        {
            Transform trans;
            double angle = XYZ.BasisY.AngleTo(v);
            if (MathUtil.IsAlmostZero(angle))
            {
                trans = Transform.Identity;
            }
            else
            {
                XYZ axis = MathUtil.IsAlmostEqual(angle, Math.PI, 0.000001) ? XYZ.BasisX : (v.CrossProduct(XYZ.BasisY));
                trans = Transform.CreateRotationAtPoint(axis, angle, XYZ.Zero);
            }
            return trans;
        }


        /// <summary>
        /// Opens the family document, collects its GeomCombination elements, closes it, and returns
        /// true if there were any. Any exception, including one from EditFamily, yields false.
        /// </summary>
        public static bool IsFamilyGeomCombination(FamilyInstance pInc)
        {
            if (pInc != null)
            {
                FamilySymbol fs = pInc.Symbol;
                if (fs != null)
                {
                    Family f = fs.Family;
                    if (f != null)
                    {
                        try
                        {
                            Document fDoc = f.Document.EditFamily(f);
                            if (fDoc != null)
                            {
                                FilteredElementCollector geomCombinationCol = new FilteredElementCollector(fDoc);
                                geomCombinationCol.WherePasses(new ElementClassFilter(typeof(GeomCombination)));
                                IList<Element> geomCombination = geomCombinationCol.ToElements();
                                fDoc.Close(false);
                                if (geomCombination.Count != 0)
                                    return true;

                            }
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills profile, path and transf from the family's sweep through GetSweepValues, and
        /// returns true when a profile results. With one Sweep it is used directly; with several,
        /// exactly one must lack the decoration mark. Any exception yields false.
        /// </summary>
        public static bool IsFamilySweep(FamilyInstance pInc, ref CurveArrArray profile, ref CurveArrArray path, ref Transform transf)
        {
            if (pInc != null)
            {
                FamilySymbol fs = pInc.Symbol;
                if (fs != null)
                {
                    Family f = fs.Family;
                    if (f != null)
                    {
                        try
                        {
                            Document fDoc = f.Document.EditFamily(f);
                            if (fDoc != null)
                            {
                                FilteredElementCollector sweepCol = new FilteredElementCollector(fDoc);
                                sweepCol.WherePasses(new ElementClassFilter(typeof(Sweep)));
                                IList<Element> sweeps = sweepCol.ToElements();
                                if (sweeps.Count == 1)
                                {
                                    Sweep s = sweeps[0] as Sweep;
                                    GetSweepValues(s, ref profile, ref path, ref transf);
                                    fDoc.Close(false);

                                    // GetSweepValues leaves profile untouched when it returns
                                    // early. This test therefore catches a missing profile only
                                    // when the caller passes profile in as null.
                                    if (profile == null)
                                        return false;

                                    return true;
                                }
                                else if (sweeps.Count > 1)
                                {
                                    // temp counts sweeps whose IFC export-as value contains 装饰
                                    // (decoration), and s ends as the last sweep without that
                                    // mark. Example: three sweeps with two marked give temp 2 =
                                    // 3−1, so the unmarked one is used. Two unmarked sweeps out of
                                    // three give temp 1, and false is returned.
                                    int temp = 0;
                                    Sweep s = null;
                                    foreach (Element e in sweeps)
                                    {
                                        bool isDecoration = false;
                                        Parameter p = e.get_Parameter(BuiltInParameter.IFC_EXPORT_ELEMENT_AS);
                                        if (p != null && p.HasValue)
                                        {
                                            string va = p.AsValueString();
                                            if (va.Contains("装饰"))
                                            {
                                                isDecoration = true;
                                                temp++;
                                            }
                                        }
                                        if (!isDecoration)
                                            s = e as Sweep;
                                    }

                                    if (temp == sweeps.Count - 1 && s != null)
                                    {
                                        GetSweepValues(s, ref profile, ref path, ref transf);
                                        fDoc.Close(false);

                                        if (profile == null)
                                            return false;

                                        return true;
                                    }
                                }
                                // Reached for zero sweeps or for several sweeps without a single
                                // unmarked one; the document is closed and false follows.
                                fDoc.Close(false);
                            }
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Works like IsFamilySweep for a family holding exactly one Extrusion, read by
        /// GetExtrusionValues. Zero or several extrusions, or an exception, return false. The same
        /// null-profile rule applies.
        /// </summary>
        public static bool IsFamilyExtrusion(FamilyInstance pInc, ref CurveArrArray profile, ref Transform transf)
        {
            if (pInc != null)
            {
                FamilySymbol fs = pInc.Symbol;
                if (fs != null)
                {
                    Family f = fs.Family;
                    if (f != null)
                    {
                        try
                        {
                            Document fDoc = f.Document.EditFamily(f);
                            if (fDoc != null)
                            {
                                FilteredElementCollector extruCol = new FilteredElementCollector(fDoc);
                                extruCol.WherePasses(new ElementClassFilter(typeof(Extrusion)));
                                IList<Element> extrusions = extruCol.ToElements();
                                if (extrusions.Count == 1)
                                {
                                    Extrusion e = extrusions[0] as Extrusion;
                                    GetExtrusionValues(e, ref profile, ref transf);
                                    fDoc.Close(false);

                                    if (profile == null)
                                        return false;

                                    return true;
                                }
                                fDoc.Close(false);
                            }
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true for any Sweep element, even when GetSweepValues sets nothing. A true result
        /// does not mean profile, path or transf were filled.
        /// </summary>
        public static bool IsSweep(Element elem, ref CurveArrArray profile, ref CurveArrArray path, ref Transform transf)
        {
            Sweep s = elem as Sweep;
            if (s != null)
            {
                GetSweepValues(s, ref profile, ref path, ref transf);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the path curves from the path sketch. The profile then comes from the profile
        /// sketch or, when there is none, from the sweep's planar solid face that points along the
        /// first path line. Without a sweep or a path sketch, all outputs keep their incoming
        /// values.
        /// </summary>
        public static void GetSweepValues(Sweep sweep, ref CurveArrArray profile, ref CurveArrArray path, ref Transform transf)
        {
            if (sweep == null)
                return;

            Sketch pathSketch = sweep.PathSketch;
            if (pathSketch == null)
                return;
            path = pathSketch.Profile;

            Sketch profileSketch = sweep.ProfileSketch;
            if (profileSketch != null)
            {
                profile = profileSketch.Profile;
                Plane p = profileSketch.SketchPlane.GetPlane();
                XYZ origin = p.Origin;
                XYZ normal = p.Normal;
                // Transforms compose right to left. A point is first moved by −origin, then
                // rotated so the plane normal points to −Z, then turned about Z by π/2 minus the
                // normal's angle to X. Example: normal (1,0,0) has angle 0 to X, so the final turn
                // is π/2.
                transf = GetTransformToZ(normal.Negate());
                XYZ profileOffset = new XYZ(-origin.X, -origin.Y, -origin.Z);
                transf = transf * Transform.CreateTranslation(profileOffset);
                double rot = normal.AngleTo(XYZ.BasisX);
                transf = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI / 2 - rot, XYZ.Zero) * transf;
            }
            else
            {
                List<Curve> cvs = new List<Curve>();
                foreach (CurveArray ca in path)
                {
                    foreach (Curve c in ca)
                        cvs.Add(c);
                }

                // The face-based fallback runs only when the path has at least one curve and the
                // first is a straight Line; otherwise profile and transf stay as passed in.
                if (cvs.Count == 0)
                    return;

                Line line = cvs[0] as Line;
                if (null == line)
                    return;

                Options opt = new Options();
                FaceArray faceArray = GetSolidFaces(sweep, opt);
                foreach (Autodesk.Revit.DB.Face f in faceArray)
                {
                    PlanarFace pFace = f as PlanarFace;
                    if (pFace == null)
                        continue;

                    // The profile face is the first planar face whose normal matches the line
                    // direction itself, not its reverse. If no face matches, profile and transf
                    // are not set.
                    if (MultiVersionFunctions.GetPlanceFaceNormal(pFace).Normalize().IsAlmostEqualTo(line.Direction.Normalize()))
                    {
                        profile = Convert((f as PlanarFace).EdgeLoops);
                        XYZ origin = pFace.Origin;
                        XYZ normal = MultiVersionFunctions.GetPlanceFaceNormal(pFace);
                        transf = GetTransformToZ(normal.Negate());
                        transf = transf * Transform.CreateTranslation(new XYZ(-origin.X, -origin.Y, -origin.Z));
                        double rot = normal.AngleTo(XYZ.BasisX);
                        transf = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI / 2 - rot, XYZ.Zero) * transf;
                        // Unlike the sketch branch, a final half-turn about Y is applied after the
                        // same three steps.
                        transf = Transform.CreateRotationAtPoint(XYZ.BasisY, Math.PI, XYZ.Zero) * transf;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same sketch-plane transform as the profile-sketch branch of GetSweepValues. A
        /// null extrusion or sketch leaves profile and transf unchanged.
        /// </summary>
        public static void GetExtrusionValues(Extrusion extrusion, ref CurveArrArray profile, ref Transform transf)
        {
            if (extrusion == null)
                return;

            Sketch sketch = extrusion.Sketch;
            if (sketch == null)
                return;

            profile = sketch.Profile;
            Plane p = sketch.SketchPlane.GetPlane();
            XYZ origin = p.Origin;
            XYZ normal = p.Normal;
            transf = GetTransformToZ(normal.Negate());
            transf = transf * Transform.CreateTranslation(new XYZ(-origin.X, -origin.Y, -origin.Z));
            double rot = normal.AngleTo(XYZ.BasisX);
            transf = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI / 2 - rot, XYZ.Zero) * transf;
        }

        // 为了便于计算重新设置参考平面
        private XYZ CreateRotationByBasisZ(XYZ pt, double angle)
        {
            // Rotates pt counterclockwise, seen from +Z, by angle radians about the Z axis,
            // keeping its Z. It rebuilds the XY part from its length and its Atan2 angle plus
            // angle. Example: (1,0,5) with π/2 gives about (0,1,5). A null point gives null.
            if (pt == null)
                return null;

            XYZ pt1 = new XYZ(pt.X, pt.Y, 0);

            double angleX = Math.Atan2(pt1.Y, pt1.X);   // 与在x轴的夹解
            return new XYZ(pt1.GetLength() * Math.Cos(angleX + angle), pt1.GetLength() * Math.Sin(angleX + angle), pt.Z);
        }

        /// <summary>
        /// Mirrors CreateRotationByBasisZ but subtracts angle, turning clockwise seen from +Z.
        /// Example: (0,1,2) with π/2 gives about (1,0,2). A null point gives null.
        /// </summary>
        public static XYZ CreateRotationClockwise(XYZ pt, double angle)
        {
            if (pt == null)
                return null;

            XYZ pt1 = new XYZ(pt.X, pt.Y, 0);

            double angleX = Math.Atan2(pt1.Y, pt1.X);   // 与在x轴的夹解
            return new XYZ(pt1.GetLength() * Math.Cos(angleX - angle), pt1.GetLength() * Math.Sin(angleX - angle), pt.Z);
        }
    }
}
