// Stand-in for Revit's API (the host program, not available here): solids and their faces (planar
// and cylindrical) with edge loops, area, volume, bounding box, projection, triangulation and
// curve intersection. Holds only the members the add-in calls; everything is computed for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A bounded face. Its outer edge loop runs counter-clockwise seen from outside the solid, hole
    /// loops clockwise.
    /// </summary>
    public abstract class Face : GeometryObject
    {
        readonly EdgeArrayArray loops = new EdgeArrayArray();
        public EdgeArrayArray EdgeLoops { get { return loops; } }
        public abstract double Area { get; }
        /// <summary>The closest point of the face when the foot of the point lies on the face; else null.</summary>
        public abstract IntersectionResult Project(XYZ point);
        /// <summary>Triangles counter-clockwise seen from outside.</summary>
        public abstract Mesh Triangulate();

        internal abstract Face Transformed(Transform t);
        /// <summary>Parameters of the (unbound) line where it crosses this face.</summary>
        internal abstract IEnumerable<double> LineHits(Line line);
        /// <summary>Integral of (position · outward normal) over the face (3 × its share of the volume).</summary>
        internal abstract double VolumeTerm { get; }

        internal IEnumerable<Curve> LoopCurves(EdgeArray loop) { return loop.Items.Select(e => e.AsCurveFollowingFace(this)); }
    }

    public class PlanarFace : Face
    {
        readonly XYZ origin, normal, u, v;
        internal PlanarFace(XYZ origin, XYZ normal)
        {
            this.origin = origin; this.normal = normal.Normalize();
            u = Kernel.RefX(this.normal); v = this.normal.CrossProduct(u);
        }
        /// <summary>A point of the face's plane.</summary>
        public XYZ Origin { get { return origin; } }
        /// <summary>Unit normal pointing out of the solid.</summary>
        public XYZ FaceNormal { get { return normal; } }

        public IList<CurveLoop> GetEdgesAsCurveLoops()
        {
            return EdgeLoops.Items.Select(l => CurveLoop.Create(LoopCurves(l).ToList())).ToList();
        }

        Kernel.P2 To2D(XYZ p) { XYZ w = p - origin; return new Kernel.P2(w.DotProduct(u), w.DotProduct(v)); }
        List<List<XYZ>> Loops3D() { return EdgeLoops.Items.Select(l => LoopCurves(l).SelectMany(c => c.Tessellate().Take(c.Tessellate().Count - 1)).ToList()).ToList(); }
        List<List<Kernel.P2>> Loops2D() { return Loops3D().Select(l => l.Select(To2D).ToList()).ToList(); }

        /// <summary>Signed areas of the loops (exact for arcs): holes count negative.</summary>
        public override double Area
        {
            get
            {
                double a = 0;
                foreach (EdgeArray loop in EdgeLoops)
                    foreach (Curve c in LoopCurves(loop))
                    {
                        Kernel.P2 p = To2D(c.GetEndPoint(0)), q = To2D(c.GetEndPoint(1));
                        a += (p.X * q.Y - q.X * p.Y) / 2;
                        Arc arc = c as Arc;
                        if (arc != null)
                        {
                            double th = arc.GetEndParameter(1) - arc.GetEndParameter(0);
                            a += Math.Sign(arc.Normal.DotProduct(normal)) * arc.Radius * arc.Radius / 2 * (th - Math.Sin(th));
                        }
                    }
                return Math.Abs(a);
            }
        }

        internal bool ContainsInPlane(XYZ p) { return Kernel.InLoops(Loops2D(), To2D(p)); }

        public override IntersectionResult Project(XYZ point)
        {
            double dist = (point - origin).DotProduct(normal);
            XYZ q = point - normal * dist;
            return ContainsInPlane(q) ? new IntersectionResult(q, 0, Math.Abs(dist)) : null;
        }

        public override Mesh Triangulate()
        {
            List<List<XYZ>> loops = Loops3D();
            List<XYZ> pts = loops.SelectMany(l => l).ToList();
            return new Mesh(pts, Kernel.Triangulate(loops.Select(l => l.Select(To2D).ToList()).ToList()));
        }

        internal override Face Transformed(Transform t) { return new PlanarFace(t.OfPoint(origin), t.OfVector(normal)); }
        internal override IEnumerable<double> LineHits(Line line)
        {
            double dn = line.Direction.DotProduct(normal);
            if (Math.Abs(dn) < 1e-12) yield break;
            double t = (origin - line.Origin).DotProduct(normal) / dn;
            if (ContainsInPlane(line.Origin + line.Direction * t)) yield return t;
        }
        internal override double VolumeTerm { get { return origin.DotProduct(normal) * Area; } }
    }

    /// <summary>
    /// Part of a cylinder: Center + Radius*(cos a*X + sin a*Y) + z*Axis for a in [A0, A1], z in [0, Height].
    /// </summary>
    public class CylindricalFace : Face
    {
        readonly XYZ center, axis, x, y;
        readonly double r, a0, a1, height;
        readonly int side;   // +1: normal points away from the axis, -1: towards it
        CylindricalFace(XYZ center, XYZ axis, XYZ x, XYZ y, double r, double a0, double a1, double height, int side)
        {
            this.center = center; this.axis = axis; this.x = x; this.y = y; this.r = r; this.a0 = a0; this.a1 = a1; this.height = height; this.side = side;
        }

        /// <summary>The side swept by an arc of a profile extruded along n by height.</summary>
        internal static CylindricalFace FromArc(Arc arc, XYZ n, double height)
        {
            XYZ x = Kernel.RefX(n), y = n.CrossProduct(x);
            Func<XYZ, double> ang = p => Math.Atan2((p - arc.Center).DotProduct(y), (p - arc.Center).DotProduct(x));
            double sweep = arc.GetEndParameter(1) - arc.GetEndParameter(0);
            bool ccw = arc.Normal.DotProduct(n) > 0;   // solid on the left of the loop: outside the circle when counter-clockwise
            double start = ang(arc.GetEndPoint(ccw ? 0 : 1));
            return new CylindricalFace(arc.Center, n, x, y, arc.Radius, start, start + sweep, height, ccw ? 1 : -1);
        }

        /// <summary>Radius vectors: index 0 along the face's X direction, 1 along its Y direction.</summary>
        public XYZ get_Radius(int index) { return (index == 0 ? x : y) * r; }

        XYZ Point(double a, double z) { return center + (x * Math.Cos(a) + y * Math.Sin(a)) * r + axis * z; }
        bool InRange(double a, double z)
        {
            while (a < a0 - 1e-9) a += 2 * Math.PI;
            while (a > a0 + 2 * Math.PI - 1e-9) a -= 2 * Math.PI;
            return (a <= a1 + 1e-9 || a >= a0 + 2 * Math.PI - 1e-9) && z >= -1e-9 && z <= height + 1e-9;
        }
        double AngleOf(XYZ w) { return Math.Atan2(w.DotProduct(y), w.DotProduct(x)); }

        public override double Area { get { return r * (a1 - a0) * height; } }

        public override IntersectionResult Project(XYZ point)
        {
            XYZ w = point - center;
            double z = w.DotProduct(axis);
            XYZ radial = w - axis * z;
            if (radial.GetLength() < 1e-12 || !InRange(AngleOf(radial), z)) return null;
            XYZ q = Point(AngleOf(radial), z);
            return new IntersectionResult(q, 0, q.DistanceTo(point));
        }

        public override Mesh Triangulate()
        {
            int n = Kernel.ArcSegments(a1 - a0);
            List<XYZ> pts = new List<XYZ>();
            List<int[]> tris = new List<int[]>();
            for (int i = 0; i <= n; i++) { double a = a0 + (a1 - a0) * i / n; pts.Add(Point(a, 0)); pts.Add(Point(a, height)); }
            for (int i = 0; i < n; i++)
            {
                int b0 = 2 * i, t0 = 2 * i + 1, b1 = 2 * i + 2, t1 = 2 * i + 3;
                if (side > 0) { tris.Add(new[] { b0, b1, t1 }); tris.Add(new[] { b0, t1, t0 }); }
                else { tris.Add(new[] { b0, t1, b1 }); tris.Add(new[] { b0, t0, t1 }); }
            }
            return new Mesh(pts, tris);
        }

        internal override Face Transformed(Transform t)
        {
            return new CylindricalFace(t.OfPoint(center), t.OfVector(axis), t.OfVector(x), t.OfVector(y), r, a0, a1, height, side);
        }

        internal override IEnumerable<double> LineHits(Line line)
        {
            XYZ o = line.Origin - center, d = line.Direction;
            XYZ op = o - axis * o.DotProduct(axis), dp = d - axis * d.DotProduct(axis);
            double qa = dp.DotProduct(dp), qb = op.DotProduct(dp), qc = op.DotProduct(op) - r * r;
            if (qa < 1e-12) yield break;
            double disc = qb * qb - qa * qc;
            if (disc < 0) yield break;
            foreach (double t in new[] { (-qb - Math.Sqrt(disc)) / qa, (-qb + Math.Sqrt(disc)) / qa }.Distinct())
            {
                XYZ w = line.Origin + d * t - center;
                if (InRange(AngleOf(w - axis * w.DotProduct(axis)), w.DotProduct(axis))) yield return t;
            }
        }

        internal override double VolumeTerm
        {
            get
            {
                return side * r * height * (center.DotProduct(x) * (Math.Sin(a1) - Math.Sin(a0)) - center.DotProduct(y) * (Math.Cos(a1) - Math.Cos(a0)) + r * (a1 - a0));
            }
        }
    }

    public class Solid : GeometryObject
    {
        readonly FaceArray faces = new FaceArray();
        internal Solid(IEnumerable<Face> faces) { foreach (Face f in faces) this.faces.Append(f); }

        public FaceArray Faces { get { return faces; } }

        /// <summary>By the divergence theorem over the faces.</summary>
        public double Volume { get { return faces.Cast<Face>().Sum(f => f.VolumeTerm) / 3; } }

        public BoundingBoxXYZ GetBoundingBox()
        {
            Outline box = null;
            foreach (Face f in faces)
                foreach (EdgeArray loop in f.EdgeLoops)
                    foreach (Edge e in loop)
                        foreach (XYZ p in Kernel.CurvePoints(e.Curve))
                            if (box == null) box = new Outline(p, p); else box.AddPoint(p);
            BoundingBoxXYZ bb = new BoundingBoxXYZ();
            if (box != null) { bb.Min = box.MinimumPoint; bb.Max = box.MaximumPoint; }
            return bb;
        }

        /// <summary>Every edge joins two faces of this solid.</summary>
        internal bool IsClosed
        {
            get
            {
                HashSet<Face> own = new HashSet<Face>(faces.Cast<Face>());
                return own.Count > 0 && own.All(f => f.EdgeLoops.Size > 0 && f.EdgeLoops.Items.All(l => l.Items.All(e => own.Contains(e.Face0) && own.Contains(e.Face1) && e.Face0 != e.Face1)));
            }
        }

        /// <summary>Point-in-solid by counting face crossings of a ray.</summary>
        internal bool Contains(XYZ p)
        {
            Line ray = Line.CreateUnbound(p, new XYZ(0.3716, 0.5217, 0.7682));
            List<double> ts = faces.Cast<Face>().SelectMany(f => f.LineHits(ray)).Where(t => t > 1e-9).OrderBy(t => t).ToList();
            int count = 0;
            for (int i = 0; i < ts.Count; i++) if (i == 0 || ts[i] - ts[i - 1] > 1e-9) count++;
            return count % 2 == 1;
        }

        /// <summary>The parts of a line inside the solid. Throws ArgumentException for a solid that is not closed.</summary>
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            if (!IsClosed) throw new Autodesk.Revit.Exceptions.ArgumentException("The solid is not closed.");
            Line line = curve as Line;
            // Only a Line is accepted here, and any other curve throws NotSupportedException,
            // whereas Revit's Solid.IntersectWithCurve also intersects other bounded curves such
            // as arcs.
            if (line == null) throw new NotSupportedException("Only lines can be intersected with a solid.");
            // The options argument is never read, so the result is always the segments inside the
            // solid; in Revit, the options' ResultType can ask for the segments outside instead.
            double p0 = line.GetEndParameter(0), p1 = line.GetEndParameter(1);
            Line full = Line.CreateUnbound(line.Origin, line.Direction);
            List<double> ts = faces.Cast<Face>().SelectMany(f => f.LineHits(full)).Where(t => t > p0 && t < p1).ToList();
            ts.Add(p0); ts.Add(p1); ts.Sort();
            SolidCurveIntersection result = new SolidCurveIntersection();
            double start = double.NaN;
            for (int i = 0; i + 1 < ts.Count; i++)
            {
                if (ts[i + 1] - ts[i] < 1e-9) continue;
                bool inside = Contains(full.Evaluate((ts[i] + ts[i + 1]) / 2, false));
                if (inside && double.IsNaN(start)) start = ts[i];
                if (!inside && !double.IsNaN(start)) { result.Segments.Add(Line.CreateBound(full.Evaluate(start, false), full.Evaluate(ts[i], false))); start = double.NaN; }
            }
            if (!double.IsNaN(start)) result.Segments.Add(Line.CreateBound(full.Evaluate(start, false), full.Evaluate(p1, false)));
            return result;
        }
    }

    /// <summary>Helpers of the stand-in's geometry kernel.</summary>
    internal static class Kernel
    {
        /// <summary>How many pieces an arc of this sweep (radians) is tessellated into: one per 10°.</summary>
        internal static int ArcSegments(double sweep) { return Math.Max(2, (int)Math.Ceiling(sweep / (Math.PI / 18))); }

        internal struct P2
        {
            public readonly double X, Y;
            public P2(double x, double y) { X = x; Y = y; }
        }

        /// <summary>Reference X direction in the plane across n (world X for horizontal planes).</summary>
        internal static XYZ RefX(XYZ n)
        {
            n = n.Normalize();
            if (Math.Abs(n.Z) >= 0.9) return (XYZ.BasisX - n * n.X).Normalize();
            return XYZ.BasisZ.CrossProduct(n).Normalize();
        }

        /// <summary>Newell normal of a closed polygon; its length is twice the area.</summary>
        internal static XYZ LoopNormal(List<XYZ> pts)
        {
            double nx = 0, ny = 0, nz = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                XYZ a = pts[i], b = pts[(i + 1) % pts.Count];
                nx += (a.Y - b.Y) * (a.Z + b.Z); ny += (a.Z - b.Z) * (a.X + b.X); nz += (a.X - b.X) * (a.Y + b.Y);
            }
            return new XYZ(nx, ny, nz);
        }

        internal static EdgeArray Loop(params Edge[] edges) { EdgeArray a = new EdgeArray(); a.Items.AddRange(edges); return a; }

        /// <summary>Tessellation points of a curve plus, for an arc, its extreme points on each axis.</summary>
        internal static IEnumerable<XYZ> CurvePoints(Curve c)
        {
            List<XYZ> pts = c.Tessellate().ToList();
            Arc arc = c as Arc;
            if (arc != null)
                for (int k = 0; k < 3; k++)
                {
                    double a = Math.Atan2(arc.YDirection[k], arc.XDirection[k]);
                    foreach (double cand in new[] { a, a + Math.PI })
                    {
                        double t = arc.AngleOf(arc.Center + arc.XDirection * Math.Cos(cand) + arc.YDirection * Math.Sin(cand));
                        if (t <= arc.GetEndParameter(1)) pts.Add(arc.Evaluate(t, false));
                    }
                }
            return pts;
        }

        static double Cross(P2 a, P2 b, P2 c) { return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X); }

        static double SegDist(P2 p, P2 a, P2 b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
            double t = l2 < 1e-300 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2));
            double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        /// <summary>Even-odd rule over all loops; points on a boundary count as inside.</summary>
        internal static bool InLoops(List<List<P2>> loops, P2 p)
        {
            bool inside = false;
            foreach (List<P2> l in loops)
                for (int i = 0, j = l.Count - 1; i < l.Count; j = i++)
                {
                    if (SegDist(p, l[j], l[i]) < 1e-7) return true;
                    if ((l[i].Y > p.Y) != (l[j].Y > p.Y) && p.X < (l[j].X - l[i].X) * (p.Y - l[i].Y) / (l[j].Y - l[i].Y) + l[i].X) inside = !inside;
                }
            return inside;
        }

        static bool Crosses(P2 a, P2 b, P2 c, P2 d)
        {
            double d1 = Cross(a, b, c), d2 = Cross(a, b, d), d3 = Cross(c, d, a), d4 = Cross(c, d, b);
            return ((d1 > 1e-12 && d2 < -1e-12) || (d1 < -1e-12 && d2 > 1e-12)) && ((d3 > 1e-12 && d4 < -1e-12) || (d3 < -1e-12 && d4 > 1e-12));
        }

        /// <summary>
        /// Ear clipping of loop 0 (counter-clockwise) with holes (clockwise) joined to it by bridges.
        /// Indices refer to the loops' points taken in order. Each triangle's first and last vertex
        /// span the cut that clipped it.
        /// </summary>
        internal static List<int[]> Triangulate(List<List<P2>> loops)
        {
            List<P2> pts = loops.SelectMany(l => l).ToList();
            List<List<int>> idx = new List<List<int>>();
            int k = 0;
            foreach (List<P2> l in loops) { idx.Add(Enumerable.Range(k, l.Count).ToList()); k += l.Count; }
            List<int> poly = idx[0];
            List<List<int>> holes = idx.Skip(1).OrderByDescending(h => h.Max(i => pts[i].X)).ToList();
            for (int hi = 0; hi < holes.Count; hi++)
            {
                List<int> hole = holes[hi];
                int m = hole.OrderByDescending(i => pts[i].X).First();
                List<List<int>> blockers = new List<List<int>> { poly };
                blockers.AddRange(holes.Skip(hi));
                int best = -1; double bestD = double.MaxValue;
                for (int pi = 0; pi < poly.Count; pi++)
                {
                    P2 a = pts[m], b = pts[poly[pi]];
                    double dd = Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
                    if (dd >= bestD) continue;
                    bool free = blockers.All(l => Enumerable.Range(0, l.Count).All(j => !Crosses(a, b, pts[l[j]], pts[l[(j + 1) % l.Count]])));
                    if (free) { best = pi; bestD = dd; }
                }
                if (best < 0) best = 0;
                int start = hole.IndexOf(m);
                List<int> merged = poly.Take(best + 1).ToList();
                for (int j = 0; j <= hole.Count; j++) merged.Add(hole[(start + j) % hole.Count]);
                merged.AddRange(poly.Skip(best));
                poly = merged;
            }

            List<int[]> tris = new List<int[]>();
            List<int> v = new List<int>(poly);
            while (v.Count > 3)
            {
                int n = v.Count, ear = -1;
                for (int i = 0; i < n && ear < 0; i++)
                {
                    P2 a = pts[v[(i + n - 1) % n]], b = pts[v[i]], c = pts[v[(i + 1) % n]];
                    if (Cross(a, b, c) <= 1e-12) continue;
                    bool empty = true;
                    for (int j = 0; j < n && empty; j++)
                    {
                        P2 p = pts[v[j]];
                        if (Same(p, a) || Same(p, b) || Same(p, c)) continue;
                        empty = !(Cross(a, b, p) >= -1e-12 && Cross(b, c, p) >= -1e-12 && Cross(c, a, p) >= -1e-12);
                    }
                    if (empty) ear = i;
                }
                if (ear < 0)
                {
                    // no ear: drop a flat vertex (or, failing that, clip the first one)
                    ear = Enumerable.Range(0, n).OrderBy(i => Math.Abs(Cross(pts[v[(i + n - 1) % n]], pts[v[i]], pts[v[(i + 1) % n]]))).First();
                    if (Math.Abs(Cross(pts[v[(ear + n - 1) % n]], pts[v[ear]], pts[v[(ear + 1) % n]])) < 1e-12) { v.RemoveAt(ear); continue; }
                }
                tris.Add(new[] { v[(ear + n - 1) % n], v[ear], v[(ear + 1) % n] });
                v.RemoveAt(ear);
            }
            if (v.Count == 3 && Math.Abs(Cross(pts[v[0]], pts[v[1]], pts[v[2]])) > 1e-12) tris.Add(v.ToArray());
            return tris;
        }

        static bool Same(P2 a, P2 b) { return Math.Abs(a.X - b.X) < 1e-9 && Math.Abs(a.Y - b.Y) < 1e-9; }
    }
}
