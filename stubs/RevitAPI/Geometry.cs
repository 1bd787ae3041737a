// Stand-in for Revit's API (the host program, not available here): geometry containers (geometry
// elements and instances, edges, face/edge arrays, meshes, options) and the solid utilities the
// add-in and the model reader call. Holds only those members; everything is computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Empty here, whereas Revit's GeometryObject carries an Id, a Visibility and a graphics style
    /// id.
    /// </summary>
    public class GeometryObject
    {
    }

    public enum ViewDetailLevel
    {
        Fine
    }

    public class Options
    {
        public ViewDetailLevel DetailLevel { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
    }

    /// <summary>Geometry as the model file gives it: solids only.</summary>
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        /// <summary>
        /// Every object is cast to Solid, so a geometry element holding curves, meshes or instances
        /// throws InvalidCastException here; Revit's GetTransformed transforms every kind of
        /// geometry object.
        /// </summary>
        public GeometryElement GetTransformed(Transform transform)
        {
            return new GeometryElement(objects.Select(o => SolidUtils.CreateTransformed((Solid)o, transform)));
        }
    }

    public class GeometryInstance : GeometryObject
    {
        readonly Transform transform;
        readonly GeometryElement symbol;
        internal GeometryInstance(Transform transform, GeometryElement symbolGeometry) { this.transform = transform; symbol = symbolGeometry; }
        public Transform Transform { get { return new Transform(transform); } }
        /// <summary>The symbol's geometry placed by this instance's transform.</summary>
        public GeometryElement GetInstanceGeometry() { return symbol.GetTransformed(transform); }
        public GeometryElement GetSymbolGeometry() { return symbol; }
        public GeometryElement GetSymbolGeometry(Transform transform) { return symbol.GetTransformed(transform); }
    }

    /// <summary>
    /// An edge between two faces. Its curve runs the way face 0's loop runs; face 1 runs it backwards.
    /// </summary>
    public class Edge : GeometryObject
    {
        internal readonly Curve Curve;
        internal Face Face0, Face1;
        internal Edge(Curve curve, Face face0, Face face1) { Curve = curve; Face0 = face0; Face1 = face1; }

        public double ApproximateLength { get { return Curve.Length; } }
        public Curve AsCurve() { return Curve.Clone(); }
        /// <summary>The curve in the direction of the given face's loop (counter-clockwise seen from outside).</summary>
        public Curve AsCurveFollowingFace(Face faceForDir) { return faceForDir == Face1 && Face1 != Face0 ? Curve.CreateReversed() : Curve.Clone(); }
        public Face GetFace(int index) { return index == 0 ? Face0 : index == 1 ? Face1 : throw new ArgumentOutOfRangeException("index"); }
        public IList<XYZ> Tessellate() { return Curve.Tessellate(); }
    }

    public class EdgeArray : IEnumerable
    {
        internal readonly List<Edge> Items = new List<Edge>();
        public int Size { get { return Items.Count; } }
        public Edge this[int index] { get { return Items[index]; } }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class EdgeArrayArray : IEnumerable
    {
        internal readonly List<EdgeArray> Items = new List<EdgeArray>();
        public int Size { get { return Items.Count; } }
        [IndexerName("Item_")]
        public EdgeArray this[int index] { get { return Items[index]; } }
        public EdgeArray get_Item(int index) { return Items[index]; }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class FaceArray : IEnumerable
    {
        readonly List<Face> items = new List<Face>();
        public int Size { get { return items.Count; } }
        public Face this[int index] { get { return items[index]; } }
        public void Append(Face item) { items.Add(item); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class MeshTriangle
    {
        readonly Mesh mesh;
        readonly int[] idx;
        internal MeshTriangle(Mesh mesh, int[] idx) { this.mesh = mesh; this.idx = idx; }
        public uint get_Index(int idx) { return (uint)this.idx[idx]; }
        public XYZ get_Vertex(int idx) { return mesh.Vertices[this.idx[idx]]; }
    }

    /// <summary>Triangles over a vertex list; each triangle runs counter-clockwise seen from outside.</summary>
    public class Mesh : GeometryObject
    {
        internal readonly List<int[]> Triangles;
        readonly List<XYZ> vertices;
        internal Mesh(List<XYZ> vertices, List<int[]> triangles) { this.vertices = vertices; Triangles = triangles; }
        public IList<XYZ> Vertices { get { return vertices.AsReadOnly(); } }
        public int NumTriangles { get { return Triangles.Count; } }
        public MeshTriangle get_Triangle(int idx) { return new MeshTriangle(this, Triangles[idx]); }
    }

    public enum SolidCurveIntersectionMode
    {
        CurveSegmentsInside
    }

    public class SolidCurveIntersectionOptions
    {
        public SolidCurveIntersectionMode ResultType { get; set; }
    }

    public class SolidCurveIntersection
    {
        internal readonly List<Curve> Segments = new List<Curve>();
        public int SegmentCount { get { return Segments.Count; } }
    }

    public static class SolidUtils
    {
        /// <summary>The solid's separate pieces: groups of faces joined through shared edges.</summary>
        public static IList<Solid> SplitVolumes(Solid solid)
        {
            List<Face> left = solid.Faces.Cast<Face>().ToList();
            List<Solid> result = new List<Solid>();
            while (left.Count > 0)
            {
                HashSet<Face> part = new HashSet<Face> { left[0] };
                Queue<Face> queue = new Queue<Face>(part);
                while (queue.Count > 0)
                    foreach (EdgeArray loop in queue.Dequeue().EdgeLoops)
                        foreach (Edge e in loop)
                            foreach (Face f in new[] { e.Face0, e.Face1 })
                                if (f != null && left.Contains(f) && part.Add(f)) queue.Enqueue(f);
                result.Add(new Solid(left.Where(part.Contains)));
                left.RemoveAll(part.Contains);
            }
            return result;
        }

        /// <summary>A copy of the solid (same topology) moved by a rigid transform.</summary>
        public static Solid CreateTransformed(Solid solid, Transform transform)
        {
            Dictionary<Face, Face> faces = new Dictionary<Face, Face>();
            Dictionary<Edge, Edge> edges = new Dictionary<Edge, Edge>();
            foreach (Face f in solid.Faces) faces[f] = f.Transformed(transform);
            foreach (Face f in solid.Faces)
                foreach (EdgeArray loop in f.EdgeLoops)
                {
                    EdgeArray copy = new EdgeArray();
                    foreach (Edge e in loop)
                    {
                        Edge ne;
                        if (!edges.TryGetValue(e, out ne))
                            edges[e] = ne = new Edge(e.Curve.CreateTransformed(transform), Map(faces, e.Face0), Map(faces, e.Face1));
                        copy.Items.Add(ne);
                    }
                    faces[f].EdgeLoops.Items.Add(copy);
                }
            return new Solid(solid.Faces.Cast<Face>().Select(f => faces[f]));
        }

        static Face Map(Dictionary<Face, Face> faces, Face f) { Face r; return f != null && faces.TryGetValue(f, out r) ? r : null; }
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>
        /// Extrudes planar loops (the largest is the outline, the others holes) along a direction
        /// across their plane. Lines give planar sides, arcs cylindrical sides.
        /// </summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            XYZ d = extrusionDir.Normalize(), h = d * extrusionDist;
            List<List<Curve>> loops = profileLoops.Select(l => l.Curves.ToList()).ToList();
            List<XYZ> normals = loops.Select(l => Kernel.LoopNormal(l.SelectMany(c => c.Tessellate().Skip(1)).ToList())).ToList();
            int outer = Enumerable.Range(0, loops.Count).OrderByDescending(i => normals[i].GetLength()).First();
            XYZ n = normals[outer].Normalize();
            if (n.DotProduct(d) < 0) n = n.Negate();
            if (Math.Abs(n.DotProduct(d)) < 1e-9) throw new Autodesk.Revit.Exceptions.ArgumentException("The extrusion direction lies in the profile plane.");
            if (extrusionDist <= 0) throw new Autodesk.Revit.Exceptions.ArgumentException("The extrusion distance must be positive.");
            for (int i = 0; i < loops.Count; i++)   // outline counter-clockwise about n, holes clockwise
                if ((normals[i].DotProduct(n) > 0) != (i == outer))
                {
                    loops[i].Reverse();
                    loops[i] = loops[i].Select(c => c.CreateReversed()).ToList();
                }
            loops.Insert(0, loops[outer]); loops.RemoveAt(outer + 1);

            PlanarFace bottom = new PlanarFace(loops[0][0].GetEndPoint(0), n.Negate());
            PlanarFace top = new PlanarFace(loops[0][0].GetEndPoint(0) + h, n);
            List<Face> faces = new List<Face> { bottom, top };
            Transform up = Transform.CreateTranslation(h);
            foreach (List<Curve> loop in loops)
            {
                int m = loop.Count;
                Face[] sides = new Face[m];
                for (int i = 0; i < m; i++)
                {
                    Curve c = loop[i];
                    if (c is Line)
                        sides[i] = new PlanarFace(c.GetEndPoint(0), ((Line)c).Direction.CrossProduct(n).Normalize());
                    else if (c is Arc)
                        sides[i] = CylindricalFace.FromArc((Arc)c, n, extrusionDist * d.DotProduct(n));
                    else throw new NotSupportedException("Only lines and arcs can be extruded.");
                }
                Edge[] bot = new Edge[m], tops = new Edge[m], vert = new Edge[m];
                for (int i = 0; i < m; i++)
                {
                    bot[i] = new Edge(loop[i].Clone(), sides[i], bottom);
                    tops[i] = new Edge(loop[i].CreateTransformed(up), top, sides[i]);
                    XYZ a = loop[i].GetEndPoint(0);
                    vert[i] = new Edge(Line.CreateBound(a, a + h), sides[(i + m - 1) % m], sides[i]);
                }
                for (int i = 0; i < m; i++)
                    sides[i].EdgeLoops.Items.Add(Kernel.Loop(bot[i], vert[(i + 1) % m], tops[i], vert[i]));
                bottom.EdgeLoops.Items.Add(Kernel.Loop(bot.Reverse().ToArray()));
                top.EdgeLoops.Items.Add(Kernel.Loop(tops));
                faces.AddRange(sides);
            }
            return new Solid(faces);
        }
    }
}
