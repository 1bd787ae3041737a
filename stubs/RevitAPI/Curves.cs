// Stand-in for Revit's API (the host program, not available here): curves (Line, Arc, Ellipse),
// curve arrays and loops, intersection results. Holds only the members the add-in calls; evaluation,
// projection, intersection and tessellation are computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    public enum SetComparisonResult
    {
        Disjoint,
        Overlap,
        Equal
    }

    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point, double parameter, double distance) { XYZPoint = point; Parameter = parameter; Distance = distance; }
        public XYZ XYZPoint { get; private set; }
        /// <summary>Raw parameter on the curve (curve projection / intersection).</summary>
        public double Parameter { get; private set; }
        public double Distance { get; private set; }
    }

    public class IntersectionResultArray : IEnumerable
    {
        internal readonly List<IntersectionResult> Items = new List<IntersectionResult>();
        public int Size { get { return Items.Count; } }
        public IntersectionResult get_Item(int index) { return Items[index]; }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    /// <summary>
    /// A curve over the raw parameter range [P0, P1]; subclasses give the point and derivatives at a
    /// raw parameter.
    /// </summary>
    public abstract class Curve : GeometryObject
    {
        internal const double Tol = 1e-9;
        internal double P0, P1;
        internal bool Bound = true;

        internal abstract XYZ Point(double t);
        internal abstract XYZ D1(double t);
        internal abstract XYZ D2(double t);
        internal abstract Curve Copy();
        internal abstract Curve Transformed(Transform transform);
        /// <summary>Tessellation step in raw parameter units.</summary>
        internal virtual int Segments { get { return 1; } }

        public bool IsBound { get { return Bound; } }
        public virtual bool IsCyclic { get { return false; } }

        public abstract double Length { get; }
        public double ApproximateLength { get { return Length; } }

        /// <summary>
        /// There is no index check here, so this stub returns P1 for any index other than 0. Revit
        /// throws ArgumentOutOfRangeException for an index that is not 0 or 1.
        /// </summary>
        public double GetEndParameter(int index) { return index == 0 ? P0 : P1; }
        public XYZ GetEndPoint(int index)
        {
            if (!Bound) throw new InvalidOperationException("The curve is unbound.");
            if (index != 0 && index != 1) throw new ArgumentOutOfRangeException("index");
            return Point(index == 0 ? P0 : P1);
        }
        public double ComputeNormalizedParameter(double rawParameter) { return (rawParameter - P0) / (P1 - P0); }
        double Raw(double parameter, bool normalized) { return normalized ? P0 + parameter * (P1 - P0) : parameter; }
        public XYZ Evaluate(double parameter, bool normalized) { return Point(Raw(parameter, normalized)); }

        /// <summary>Origin: the point; BasisX: 1st derivative; BasisY: 2nd derivative; BasisZ: unit binormal.</summary>
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            double t = Raw(parameter, normalized);
            XYZ d1 = D1(t), d2 = D2(t);
            return new Transform(d1, d2, d1.CrossProduct(d2).Normalize(), Point(t));
        }

        public bool IsInside(double parameter) { return !Bound || (parameter >= P0 - Tol && parameter <= P1 + Tol); }
        public void MakeUnbound() { Unbind(); }
        internal virtual void Unbind() { Bound = false; }
        public Curve Clone() { return Copy(); }
        public Curve CreateTransformed(Transform transform) { return Transformed(transform); }
        public abstract Curve CreateReversed();

        /// <summary>Closest point of the curve (its bound part, if bound).</summary>
        public abstract IntersectionResult Project(XYZ point);

        public virtual IList<XYZ> Tessellate()
        {
            int n = Segments;
            List<XYZ> pts = new List<XYZ>();
            for (int i = 0; i <= n; i++) pts.Add(Point(P0 + (P1 - P0) * i / n));
            return pts;
        }

        /// <summary>Intersections between lines and lines or arcs (in either order); no results give a null array.</summary>
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = new IntersectionResultArray();
            Line l1 = this as Line, l2 = curve as Line;
            if (l1 != null && l2 != null)
            {
                XYZ d1 = l1.Direction, d2 = l2.Direction, w = l1.Origin - l2.Origin;
                XYZ n = d1.CrossProduct(d2);
                if (n.GetLength() < Tol)
                {
                    if (w.CrossProduct(d1).GetLength() > Tol) { resultArray = null; return SetComparisonResult.Disjoint; }
                    double a0 = l2.P0 - w.DotProduct(d2), a1 = l2.P1 - w.DotProduct(d2);   // l2's range seen along l1 (up to orientation)
                    if (d1.DotProduct(d2) < 0) { double tmp = -a0; a0 = -a1; a1 = tmp; }
                    if (l1.Bound && l2.Bound && (a1 < l1.P0 - Tol || a0 > l1.P1 + Tol)) { resultArray = null; return SetComparisonResult.Disjoint; }
                    return SetComparisonResult.Equal;
                }
                // closest points of the two lines; they meet when the distance is zero
                double s = -(w.CrossProduct(d2)).DotProduct(n) / n.DotProduct(n);
                double t = -(w.CrossProduct(d1)).DotProduct(n) / n.DotProduct(n);
                XYZ p = l1.Point(s), q = l2.Point(t);
                if (p.DistanceTo(q) > 1e-6 || !l1.IsInside(s) || !l2.IsInside(t)) { resultArray = null; return SetComparisonResult.Disjoint; }
                resultArray.Items.Add(new IntersectionResult(p, s, 0));
                return SetComparisonResult.Overlap;
            }
            Line line = l1 ?? l2;
            Arc arc = (l1 == null ? this : curve) as Arc;
            // Any other pair of curve types throws NotSupportedException in this stub, whereas
            // Revit intersects curves of any type.
            if (line == null || arc == null) throw new NotSupportedException("Only line/line and line/arc intersections are supported.");
            foreach (double t in arc.LineHits(line))
            {
                XYZ p = line.Point(t);
                resultArray.Items.Add(new IntersectionResult(p, l1 != null ? t : arc.AngleOf(p), 0));
            }
            if (resultArray.Size == 0) { resultArray = null; return SetComparisonResult.Disjoint; }
            return SetComparisonResult.Overlap;
        }
    }

    public class Line : Curve
    {
        XYZ origin, dir;
        Line(XYZ origin, XYZ direction, double p0, double p1, bool bound) { this.origin = origin; dir = direction.Normalize(); P0 = p0; P1 = p1; Bound = bound; }

        /// <summary>Throws ArgumentsInconsistentException when the points (nearly) coincide.</summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double len = endpoint1.DistanceTo(endpoint2);
            // Revit rejects a line shorter than the application's short-curve tolerance, which is
            // far larger than this 1e-6. A very short line accepted here would therefore throw in
            // Revit.
            if (!(len > 1e-6)) throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The points are too close to each other.");
            return new Line(endpoint1, endpoint2 - endpoint1, 0, len, true);
        }
        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            return new Line(origin, direction, double.NegativeInfinity, double.PositiveInfinity, false);
        }

        public XYZ Origin { get { return origin; } }
        public XYZ Direction { get { return dir; } }
        public override double Length { get { return Bound ? P1 - P0 : double.PositiveInfinity; } }

        internal override XYZ Point(double t) { return origin + dir * t; }
        internal override XYZ D1(double t) { return dir; }
        internal override XYZ D2(double t) { return XYZ.Zero; }
        internal override Curve Copy() { return new Line(origin, dir, P0, P1, Bound); }
        internal override void Unbind() { Bound = false; P0 = double.NegativeInfinity; P1 = double.PositiveInfinity; }
        internal override Curve Transformed(Transform t)
        {
            return Bound ? CreateBound(t.OfPoint(GetEndPoint(0)), t.OfPoint(GetEndPoint(1))) : CreateUnbound(t.OfPoint(origin), t.OfVector(dir));
        }
        public override Curve CreateReversed()
        {
            return Bound ? CreateBound(GetEndPoint(1), GetEndPoint(0)) : CreateUnbound(origin, dir.Negate());
        }
        public override IntersectionResult Project(XYZ point)
        {
            double t = (point - origin).DotProduct(dir);
            if (Bound) t = Math.Max(P0, Math.Min(P1, t));
            XYZ p = Point(t);
            return new IntersectionResult(p, t, p.DistanceTo(point));
        }
    }

    /// <summary>Circular arc: Center + Radius*(cos t*XDirection + sin t*YDirection), t in [P0, P1].</summary>
    public class Arc : Curve
    {
        XYZ center, xDir, yDir;
        double radius;
        internal Arc(XYZ center, double radius, XYZ xDir, XYZ yDir, double p0, double p1)
        {
            this.center = center; this.radius = radius; this.xDir = xDir.Normalize(); this.yDir = yDir.Normalize(); P0 = p0; P1 = p1;
        }

        /// <summary>The arc from end0 through pointOnArc to end1.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = pointOnArc - end0, b = end1 - end0;
            XYZ n = a.CrossProduct(end1 - pointOnArc);
            if (n.GetLength() < 1e-9 * a.GetLength() * b.GetLength() || n.GetLength() < 1e-12)
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The points lie on a line.");
            // circumcentre of the triangle end0, pointOnArc, end1
            XYZ axb = a.CrossProduct(b);
            XYZ c = end0 + (axb.CrossProduct(a) * b.DotProduct(b) + b.CrossProduct(axb) * a.DotProduct(a)) / (2 * axb.DotProduct(axb));
            XYZ nz = n.Normalize(), x = (end0 - c).Normalize(), y = nz.CrossProduct(x);
            Arc arc = new Arc(c, end0.DistanceTo(c), x, y, 0, 0);
            double sweep = arc.AngleOf(end1);
            arc.P1 = sweep <= 0 ? sweep + 2 * Math.PI : sweep;
            return arc;
        }

        public XYZ Center { get { return center; } }
        public double Radius { get { return radius; } }
        public XYZ Normal { get { return xDir.CrossProduct(yDir); } }
        internal XYZ XDirection { get { return xDir; } }
        internal XYZ YDirection { get { return yDir; } }
        public override bool IsCyclic { get { return true; } }
        public override double Length { get { return radius * (P1 - P0); } }
        internal override int Segments { get { return Kernel.ArcSegments(P1 - P0); } }

        internal override XYZ Point(double t) { return center + (xDir * Math.Cos(t) + yDir * Math.Sin(t)) * radius; }
        internal override XYZ D1(double t) { return (xDir * -Math.Sin(t) + yDir * Math.Cos(t)) * radius; }
        internal override XYZ D2(double t) { return (xDir * Math.Cos(t) + yDir * Math.Sin(t)) * -radius; }
        internal override Curve Copy() { return new Arc(center, radius, xDir, yDir, P0, P1) { Bound = Bound }; }
        internal override void Unbind() { Bound = false; P1 = P0 + 2 * Math.PI; }
        internal override Curve Transformed(Transform t)
        {
            XYZ x = t.OfVector(xDir);
            return new Arc(t.OfPoint(center), radius * x.GetLength(), x, t.OfVector(yDir), P0, P1) { Bound = Bound };
        }
        public override Curve CreateReversed()
        {
            XYZ end = Point(P1);
            XYZ x = (end - center).Normalize();
            return new Arc(center, radius, x, Normal.Negate().CrossProduct(x), 0, P1 - P0);
        }

        /// <summary>Angle of a point around the centre, normalised to [P0, P0 + 2π).</summary>
        internal double AngleOf(XYZ p)
        {
            XYZ v = p - center;
            double a = Math.Atan2(v.DotProduct(yDir), v.DotProduct(xDir));
            while (a < P0 - 1e-12) a += 2 * Math.PI;
            while (a >= P0 + 2 * Math.PI - 1e-12) a -= 2 * Math.PI;
            return a;
        }

        bool OnArc(double angle) { return angle <= P1 + 1e-9 || angle >= P0 + 2 * Math.PI - 1e-9; }

        public override IntersectionResult Project(XYZ point)
        {
            XYZ v = point - center;
            XYZ inPlane = v - Normal * v.DotProduct(Normal);
            double a = inPlane.GetLength() < 1e-12 ? P0 : AngleOf(point);
            if (!OnArc(a)) a = Point(P0).DistanceTo(point) <= Point(P1).DistanceTo(point) ? P0 : P1;
            else if (a > P1) a = P0;
            XYZ p = Point(a);
            return new IntersectionResult(p, a, p.DistanceTo(point));
        }

        /// <summary>Raw line parameters where the line meets this arc.</summary>
        internal IEnumerable<double> LineHits(Line line)
        {
            XYZ n = Normal, d = line.Direction, w = line.Origin - center;
            List<double> ts = new List<double>();
            double dn = d.DotProduct(n);
            if (Math.Abs(dn) > 1e-12)
                ts.Add(-w.DotProduct(n) / dn);   // line crosses the arc's plane once
            else if (Math.Abs(w.DotProduct(n)) < 1e-9)
            {
                double bq = w.DotProduct(d), cq = w.DotProduct(w) - radius * radius, disc = bq * bq - cq;
                if (disc >= -1e-12) { disc = Math.Sqrt(Math.Max(0, disc)); ts.Add(-bq - disc); if (disc > 1e-12) ts.Add(-bq + disc); }
            }
            foreach (double t in ts)
            {
                XYZ p = line.Point(t);
                if (line.IsInside(t) && Math.Abs(p.DistanceTo(center) - radius) < 1e-6 && OnArc(AngleOf(p))) yield return t;
            }
        }
    }

    /// <summary>Only named by the add-in (a parameter type); nothing here makes an ellipse.</summary>
    public abstract class Ellipse : Curve
    {
        public abstract double RadiusX { get; }
    }

    public class CurveArray : IEnumerable
    {
        readonly List<Curve> items = new List<Curve>();
        public int Size { get { return items.Count; } }
        [IndexerName("Item_")]
        public Curve this[int index] { get { return items[index]; } }
        public Curve get_Item(int index) { return items[index]; }
        public void Append(Curve item) { items.Add(item); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class CurveArrArray : IEnumerable
    {
        readonly List<CurveArray> items = new List<CurveArray>();
        public void Append(CurveArray item) { items.Add(item); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        internal readonly List<Curve> Curves = new List<Curve>();
        /// <summary>Curves in order, each ending where the next begins.</summary>
        public static CurveLoop Create(IList<Curve> curves)
        {
            CurveLoop loop = new CurveLoop();
            // There is no check here that the curves join end to end. Revit's CurveLoop.Create
            // throws when the curves do not form a contiguous chain.
            loop.Curves.AddRange(curves);
            return loop;
        }
        public IEnumerator<Curve> GetEnumerator() { return Curves.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
