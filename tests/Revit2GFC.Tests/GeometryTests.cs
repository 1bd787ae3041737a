/*
 * Exercises GeometryUtil and its companions on three kinds of input: solids made here by extruding
 * curve loops, elements of the sample model file, and a small family model written to a temp file.
 * The helpers build rectangles, closed loops, extrusions and cylinders in feet, and Mm converts
 * millimetres into feet. Section sizes and radii come back in millimetres. The family tests read
 * each family's profile and transform, and count DocumentClosed events to check that the family
 * documents opened along the way are closed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using RevitGeometryUtil;
using Xunit;

namespace Revit2GFC.Tests
{
    /// <summary>The geometry rules the export rests on and the library's other public calls, run on solids
    /// built by extrusion, on the sample's elements and on families read from a small model.</summary>
    [Collection("RevitModel")]
    public class GeometryTests
    {
        /// <summary>
        /// Revit's internal length unit is the foot, which is 304.8 mm. Multiplying by Mm turns
        /// millimetres into feet and dividing turns feet back, so 3000 * Mm is about 9.84 ft.
        /// </summary>
        const double Mm = 1 / 304.8;

        static Element SampleElement(int id)
        {
            // The sample model sits beside the plugin root folder, and every call opens it again
            // through a new Application.
            string path = Path.Combine(Path.GetDirectoryName(Sample.PluginRoot), "Sample.model.xml");
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path).GetElement(new ElementId(id));
        }

        static XYZ[] Rect(double x0, double y0, double x1, double y1)
        {
            // The four corners run counter-clockwise seen from +Z when x0 < x1 and y0 < y1, all at
            // Z = 0.
            return new[] { new XYZ(x0, y0, 0), new XYZ(x1, y0, 0), new XYZ(x1, y1, 0), new XYZ(x0, y1, 0) };
        }

        static CurveLoop Loop(params XYZ[] pts)
        {
            // (i + 1) % Length joins the last point back to the first, so the loop closes. With
            // four points the edges are 0-1, 1-2, 2-3 and 3-0.
            return CurveLoop.Create(pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % pts.Length])).ToList());
        }

        static Solid Extrude(double height, params CurveLoop[] loops)
        {
            // Extrudes along +Z by height in feet. A second loop inside the first becomes a hole.
            return GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, height);
        }

        static Solid Cylinder(double r, double height)
        {
            XYZ a = new XYZ(r, 0, 0), b = new XYZ(-r, 0, 0);
            // Two half arcs through (0, r) and (0, -r) make the full circle around the origin. A
            // single Arc.Create cannot start and end at the same point.
            return Extrude(height, CurveLoop.Create(new List<Curve> { Arc.Create(a, b, new XYZ(0, r, 0)), Arc.Create(b, a, new XYZ(0, -r, 0)) }));
        }

        [Fact]
        public void SectionsAreRecognisedFromSolids()
        {
            XYZ insert = null;
            // insert is passed by ref and shared by every call here. A 300 × 600 mm rectangle must
            // give width 300 and height 600, back in millimetres.
            ElementSection rect = GeometryUtil.IdentifySection(Extrude(3000 * Mm, Loop(Rect(0, 0, 300 * Mm, 600 * Mm))), XYZ.BasisZ, null, ref insert, true);
            Assert.Equal(SectionType.CstRect, rect.GetSectionType());
            Assert.Equal(300, rect.GetWidth());
            Assert.Equal(600, rect.GetHeight());
            TransformSection placed = new TransformSection();
            placed.SetSectionType(SectionType.CstRect);
            placed.SetWidth(300);
            placed.SetHeight(600);
            Assert.Equal(300, placed.Clone().GetSectionWidth());

            // a circle's width holds its radius in millimetres
            ElementSection circle = GeometryUtil.IdentifySection(Cylinder(250 * Mm, 10), XYZ.BasisZ, null, ref insert, true);
            Assert.Equal(SectionType.CstCircle, circle.GetSectionType());
            Assert.Equal(250, circle.GetWidth());
            // turned about its axis, the radius vector no longer runs along X
            Solid turned = SolidUtils.CreateTransformed(Cylinder(250 * Mm, 10), Transform.CreateRotationAtPoint(XYZ.BasisZ, 0.5, XYZ.Zero));
            Assert.Equal(SectionType.CstCircle, GeometryUtil.IdentifySection(turned, XYZ.BasisZ, null, ref insert, true).GetSectionType());

            // This L-shaped outline has six corners and is neither a rectangle nor a circle, so it
            // comes back as a polygon whose boundary lists hold all six points.
            Solid l = Extrude(10, Loop(new XYZ(0, 0, 0), new XYZ(2, 0, 0), new XYZ(2, 1, 0), new XYZ(1, 1, 0), new XYZ(1, 2, 0), new XYZ(0, 2, 0)));
            ElementSection poly = GeometryUtil.IdentifySection(l, XYZ.BasisZ, null, ref insert, true);
            Assert.Equal(SectionType.CstPoly, poly.GetSectionType());
            Assert.Equal(6, poly.Boundary.Sum(b => b.Count));

            // across the cylinder's axis there are no caps: "other" only when the caller can take it
            Assert.Equal(SectionType.CstOther, GeometryUtil.IdentifySection(Cylinder(1, 1), XYZ.BasisX, null, ref insert, true).GetSectionType());
            Assert.Equal(SectionType.CstNone, GeometryUtil.IdentifySection(Cylinder(1, 1), XYZ.BasisX, null, ref insert, false).GetSectionType());
        }

        [Fact]
        public void OuterLoopRunsCounterClockwiseAboutTheOutwardNormalAndHolesClockwise()
        {
            // A 2 × 2 slab has a 1 × 1 hole. The outer perimeter is 8 and its area 4, while the
            // hole's area is 1. Signed about each cap's own normal, that gives +4 for the outer
            // loop and -1 for the hole, on the top cap and the bottom cap alike.
            Solid slab = Extrude(0.5, Loop(Rect(0, 0, 2, 2)), Loop(Rect(0.5, 0.5, 1.5, 1.5)));
            List<PlanarFace> caps = slab.Faces.Cast<Face>().OfType<PlanarFace>()
                .Where(f => System.Math.Abs(BraneDor.MultiVersionFunctions.GetPlanceFaceNormal(f).Z) > 0.9).ToList();
            Assert.Equal(2, caps.Count);
            foreach (PlanarFace cap in caps)
            {
                XYZ n = BraneDor.MultiVersionFunctions.GetPlanceFaceNormal(cap);
                double len = 0;
                // len is filled with the loop's length, and the same variable is handed on to
                // GetInLoop.
                EdgeArray outer = GeometryUtil.GetOutLoop(cap, ref len);
                Assert.Equal(8, len, 9);
                Assert.Equal(4, GeometryUtil.CalPolygonArea(n, outer), 9);
                Assert.Equal(-1, GeometryUtil.CalPolygonArea(n, GeometryUtil.GetInLoop(cap, ref len)), 9);
            }
        }

        [Fact]
        public void FaceLoopsFillTheRecordsGivenAndSortByArea()
        {
            Solid slab = Extrude(0.5, Loop(Rect(0, 0, 2, 2)), Loop(Rect(0.5, 0.5, 1.5, 1.5)));
            PlanarFace cap = slab.Faces.Cast<Face>().OfType<PlanarFace>().First(f => BraneDor.MultiVersionFunctions.GetPlanceFaceNormal(f).Z > 0.9);
            // one record: the outline only, the hole is left out
            List<CurveRecord> records = new List<CurveRecord> { new CurveRecord() };
            GeometryUtil.GetFaceLoops(cap, records, null, new List<List<Curve>>());
            Assert.Equal(4, records[0].Pts.Count);

            LoopWithArea loop = new LoopWithArea();
            loop.SetLoop(XYZ.BasisZ, Rect(0, 0, 1, 1).ToList());
            // Comparing a loop with itself must give 0.
            Assert.Equal(0, new LoopWithAreaComparer().Compare(loop, loop));
        }

        [Fact]
        public void FacesWhoseTrianglesPointIntoTheSolidAreFound()
        {
            // The box is 2 × 3 × 1. The default call finds no faces, while passing true must
            // return all six.
            Solid box = Extrude(1, Loop(Rect(0, 0, 2, 3)));
            List<Face> inward = new List<Face>();
            GeometryUtil.GetSolidFacesByDirToSolid(inward, box, new Options());
            Assert.Empty(inward);
            List<Face> outward = new List<Face>();
            GeometryUtil.GetSolidFacesByDirToSolid(outward, box, new Options(), true);
            Assert.Equal(6, outward.Count);
        }

        [Fact]
        public void TopAndBottomFacesOfAnElement()
        {
            // the sample's round riser, 0 to 3300 mm: its curved side is among the faces whose triangles point inwards
            List<PlanarFace> top = new List<PlanarFace>(), bottom = new List<PlanarFace>();
            // The round riser 2010 must give exactly one top face at 3300 mm and one bottom face
            // at 0.
            GeometryUtil.GetSolidTopAndBottomFaces(top, bottom, SampleElement(2010));
            Assert.Equal(3300, Assert.Single(top).Origin.Z / Mm, 6);
            Assert.Equal(0, Assert.Single(bottom).Origin.Z / Mm, 6);
        }

        [Fact]
        public void ElementSolidsAreMovedByTheCallersTransform()
        {
            // the valve, a family instance whose box starts at 4920 mm, moved 1000 mm along X
            List<Solid> solids = new List<Solid>();
            List<Mesh> meshs = new List<Mesh>();
            // The valve's box starts at 4920 mm, so the 1000 mm translation must move it to 5920.
            GeometryUtil.GetSolidsAndMeshs(SampleElement(2101), Transform.CreateTranslation(new XYZ(1000 * Mm, 0, 0)), ref solids, ref meshs);
            Assert.Equal(5920, Assert.Single(solids).GetBoundingBox().Min.X / Mm, 6);
            // a storey has no geometry
            solids.Clear();
            // Element 20 is a storey; with no geometry it leaves the list empty.
            GeometryUtil.GetSolidsAndMeshs(SampleElement(20), Transform.Identity, ref solids, ref meshs);
            Assert.Empty(solids);
        }

        [Fact]
        public void DistanceFromAPointToAFaceIsAlongItsNormal()
        {
            PlanarFace top = Extrude(1, Loop(Rect(0, 0, 2, 2))).Faces.Cast<Face>().OfType<PlanarFace>()
                .Single(f => BraneDor.MultiVersionFunctions.GetPlanceFaceNormal(f).Z > 0.9);
            // The point is 2 ft straight above the top face's origin, so the distance measured
            // along the normal must be 2.
            Assert.Equal(2, GeometryUtil.Distance(top.Origin + new XYZ(0, 0, 2), top), 9);
        }

        [Fact]
        public void BoxIntersectionType()
        {
            // Box3D takes the high corner first and the low corner second, as this lambda passes
            // them. The first box is judged against the second: (1, 2) lies inside (0, 3), and (1,
            // 4) crosses it on every axis.
            System.Func<double, double, Box3D> box = (lo, hi) => new Box3D(new Pt3D(hi, hi, hi), new Pt3D(lo, lo, lo));
            Assert.Equal(IntersectionType.Inside, GeometryUtil.JudgeBox3D(box(1, 2), box(0, 3)));
            Assert.Equal(IntersectionType.Contains, GeometryUtil.JudgeBox3D(box(0, 3), box(1, 2)));
            Assert.Equal(IntersectionType.Intersect, GeometryUtil.JudgeBox3D(box(1, 4), box(0, 3)));
            Assert.Equal(IntersectionType.Outside, GeometryUtil.JudgeBox3D(box(4, 5), box(0, 3)));
            // (4, 5) and (-2, -1) share no point with (0, 3), on either side.
            Assert.Equal(IntersectionType.Outside, GeometryUtil.JudgeBox3D(box(-2, -1), box(0, 3)));
            // across the base along X, within it along Y and Z
            Assert.Equal(IntersectionType.Intersect, GeometryUtil.JudgeBox3D(new Box3D(new Pt3D(4, 2, 2), new Pt3D(-1, 1, 1)), box(0, 3)));
        }

        [Fact]
        public void BoundingBoxesOverlapTurnAndConvert()
        {
            System.Func<XYZ, XYZ, BoundingBoxXYZ> box = (min, max) => new BoundingBoxXYZ { Min = min, Max = max };
            // crossing like a plus sign: no corner of either box lies inside the other
            BoundingBoxXYZ overlap = BoundingBoxUtils.Intersect(box(new XYZ(0, 0, 0), new XYZ(3, 1, 1)), box(new XYZ(1, -1, -1), new XYZ(2, 2, 2)));
            Assert.True(overlap.Min.IsAlmostEqualTo(new XYZ(1, 0, 0)) && overlap.Max.IsAlmostEqualTo(new XYZ(2, 1, 1)));

            // Turning by 90° about Z sends (x, y) to (-y, x). So the corner (2, 1) goes to (-1,
            // 2), and the turned box spans X from -1 to 0 and Y from 0 to 2.
            BoundingBoxXYZ turned = BoundingBoxUtils.CreateTransfom(box(new XYZ(0, 0, 0), new XYZ(2, 1, 1)), Transform.CreateRotationAtPoint(XYZ.BasisZ, System.Math.PI / 2, XYZ.Zero));
            Assert.True(turned.Min.IsAlmostEqualTo(new XYZ(-1, 0, 0)) && turned.Max.IsAlmostEqualTo(new XYZ(0, 2, 1)));

            Autodesk.AutoCAD.DatabaseServices.Extents3d extents = GeometryConverter.ToCadBoundingBox(box(new XYZ(1, 2, 3), new XYZ(4, 5, 6)));
            // The minimum point must come across to the AutoCAD extents unchanged.
            Assert.Equal(new[] { 1.0, 2, 3 }, new[] { extents.MinPoint.X, extents.MinPoint.Y, extents.MinPoint.Z });
        }

        [Fact]
        public void PointsParseAndProjectOntoPlanes()
        {
            // The text must parse to a point with Z = 0.5.
            Assert.Equal(0.5, GeometryConverter.ToRvtPoint3d("(0.2, 0.8, 0.5)").Z, 9);
            Pt3D foot = new Pt3D();
            // Projecting (3, 4, 5) gives the foot (3, 4, 1): X and Y stay the same and Z becomes
            // the 1 of (0, 0, 1).
            GeometryUtil.GetProjectionPt(new Pt3D(0, 0, 2), new Pt3D(0, 0, 1), new Pt3D(3, 4, 5), ref foot);
            Assert.Equal(new[] { 3.0, 4, 1 }, new[] { foot.X, foot.Y, foot.Z });
        }

        [Fact]
        public void CurveLoopsKeepTheirOrderWhenMerged()
        {
            XYZ a = XYZ.Zero, b = new XYZ(1, 0, 0), c = new XYZ(1, 1, 0);
            // The triangle a-b-c, once merged, must still have three curves starting at a, b and c
            // in that order.
            IList<Curve> merged = GeometryUtil.CombainLoop(new List<Curve> { Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, a) });
            Assert.Equal(3, merged.Count);
            Assert.True(new[] { a, b, c }.Select((p, i) => merged[i].GetEndPoint(0).IsAlmostEqualTo(p)).All(t => t));
        }

        [Fact]
        public void SlopedLoopSplitsIntoItsPiecesAboveTheCut()
        {
            // a loop with two prongs, on a plane rising along Y: the cut at 1.5 leaves one piece below, two above
            double[] uv = { 0, 0, 1, 2, 2, 2, 2.5, 1, 3.5, 1, 4, 2, 5, 2, 6, 0 };
            List<Pt3D> loop = Enumerable.Range(0, 8).Select(i => new Pt3D(uv[2 * i], uv[2 * i + 1], uv[2 * i + 1])).ToList();
            List<List<Pt3D>> up = new List<List<Pt3D>>(), down = new List<List<Pt3D>>();
            Assert.True(GeometryUtil.SplitLoopByZValue(loop, 1.5, up, down));
            Assert.Single(down);
            Assert.Equal(2, up.Count);
            Assert.All(up, piece => Assert.True(piece.Max(p => p.X) - piece.Min(p => p.X) < 2));
        }

        [Fact]
        public void OutPointsAreTheFourPointsThatSpanTheRest()
        {
            // (1.2, 1.5) lies inside the box of the first four
            List<UV> pts = new List<UV> { new UV(0, 0), new UV(2, 2), new UV(2, 0), new UV(0, 1), new UV(1.2, 1.5) };
            // (1.2, 1.5) must be dropped, and the other four must come back in their given order.
            Assert.Equal(pts.Take(4), GeometryUtil.GetOutPoints(pts));
        }

        [Fact]
        public void PointsTurnClockwiseAboutZ()
        {
            // Turning (0, -1) clockwise by π/2 gives (-1, 0), and Z stays at 5.
            Assert.True(GeometryUtil.CreateRotationClockwise(new XYZ(0, -1, 5), Math.PI / 2).IsAlmostEqualTo(new XYZ(-1, 0, 5)));
        }

        /// <summary>
        /// Instances of four families: an extrusion (30), a sweep (31) and a sweep without a profile
        /// sketch (32), sketched on a tilted plane away from the origin, and one with no form (33).
        /// </summary>
        static Document OpenFamilies()
        {
            // These values are in millimetres. All four profile corners satisfy y + z = 5000,
            // which is the plane through the origin with normal (0, 1, 1).
            const string sketch = "<Sketch role='profile' origin='1000,2000,3000' normal='0,1,1'><Loop pts='1000,2000,3000 1500,2000,3000 1500,2300,2700 1000,2300,2700'/></Sketch>";
            // The path is open (closed='0') and runs along (0, 600, 600), the same direction as
            // the profile's normal.
            const string path = "<Sketch role='path' origin='0,0,0' normal='1,0,0'><Loop pts='1000,2000,3000 1000,2600,3600' closed='0'/></Sketch>";
            string file = Path.Combine(Path.GetTempPath(), "Families-" + Guid.NewGuid().ToString("N") + ".model.xml");
            // Family P's sweep has a line and a width and height but no profile sketch. Type 13
            // has no Family element at all.
            File.WriteAllText(file, "<Model>"
                + "<Type id='10' class='FamilySymbol' category='OST_GenericModel' family='E' name='E'/><Family id='20' name='E'><Element id='1' class='Extrusion'>" + sketch + "</Element></Family>"
                + "<Type id='11' class='FamilySymbol' category='OST_GenericModel' family='S' name='S'/><Family id='21' name='S'><Element id='1' class='Sweep'>" + sketch + path + "</Element></Family>"
                + "<Type id='12' class='FamilySymbol' category='OST_GenericModel' family='P' name='P'/><Family id='22' name='P'><Element id='1' class='Sweep'>"
                + "<Line from='1000,2000,3000' to='1000,2600,3600'/><Sweep w='200' h='100'/>" + path + "</Element></Family>"
                + "<Type id='13' class='FamilySymbol' category='OST_GenericModel' family='N' name='N'/>"
                + "<Element id='30' type='10'/><Element id='31' type='11'/><Element id='32' type='12'/><Element id='33' type='13'/></Model>");
            Document doc = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(file);
            // The file is removed straight after opening, so the document is only used in memory
            // afterwards.
            File.Delete(file);
            return doc;
        }

        static FamilyInstance Instance(Document doc, int id) { return (FamilyInstance)doc.GetElement(new ElementId(id)); }

        [Fact]
        public void FamilyProfilesAreMovedOntoThePlaneZ0()
        {
            Document doc = OpenFamilies();
            foreach (int id in new[] { 30, 31, 32 })
            {
                CurveArrArray profile = null, path = null;
                Transform transf = null;
                Assert.True(id == 30 ? GeometryUtil.IsFamilyExtrusion(Instance(doc, id), ref profile, ref transf)
                    : GeometryUtil.IsFamilySweep(Instance(doc, id), ref profile, ref path, ref transf));
                // Every profile curve's start point must land on Z = 0 once the returned transform
                // is applied.
                foreach (CurveArray loop in profile)
                    foreach (Curve c in loop)
                        Assert.Equal(0, transf.OfPoint(c.GetEndPoint(0)).Z, 9);
                // Family P has no profile sketch with that origin, so the check that the origin
                // maps to zero is skipped for element 32.
                if (id != 32)
                    Assert.True(transf.OfPoint(new XYZ(1000, 2000, 3000) * Mm).IsAlmostEqualTo(XYZ.Zero));
            }
        }

        [Fact]
        public void FamilyDocumentsOpenedForEditingAreClosed()
        {
            Document doc = OpenFamilies();
            int closed = 0;
            // The handler counts every document closed by the calls below.
            doc.Application.DocumentClosed += (s, e) => closed++;
            CurveArrArray profile = null, path = null;
            Transform transf = null;
            Assert.True(GeometryUtil.IsFamilyExtrusion(Instance(doc, 30), ref profile, ref transf));
            Assert.False(GeometryUtil.IsFamilyExtrusion(Instance(doc, 33), ref profile, ref transf));
            Assert.True(GeometryUtil.IsFamilySweep(Instance(doc, 31), ref profile, ref path, ref transf));
            Assert.False(GeometryUtil.IsFamilySweep(Instance(doc, 33), ref profile, ref path, ref transf));
            Assert.False(GeometryUtil.IsFamilyGeomCombination(Instance(doc, 30)));
            Element solid = null;
            Assert.Equal(SolidType.OtherType, GeometryUtil.GetSolidTypeFromFamily(Instance(doc, 33), ref solid));
            // Six family calls are made, and six DocumentClosed events are expected in all.
            Assert.Equal(6, closed);
        }

        [Fact]
        public void CircleRadiusComesOutInMillimetres()
        {
            // The two half arcs of radius 0.5 ft make a full circle. 0.5 × 304.8 gives the
            // expected 152.4 mm.
            XYZ a = new XYZ(0.5, 0, 0), b = new XYZ(-0.5, 0, 0);
            CurveArray circle = new CurveArray();
            circle.Append(Arc.Create(a, b, new XYZ(0, 0.5, 0)));
            circle.Append(Arc.Create(b, a, new XYZ(0, -0.5, 0)));
            double radius = 0;
            Assert.True(GeometryUtil.IsCircle(circle, ref radius));
            Assert.Equal(152.4, radius, 9);
        }
    }
}
