// Stand-in for Revit's API (the host program, not available here): the element collector and its
// filters, evaluated over the document's element table. Holds only called members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly int category;
        public ElementCategoryFilter(BuiltInCategory category) { this.category = (int)category; }
        internal override bool Passes(Element e) { return e.Category != null && e.Category.Id.IntegerValue == category; }
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        internal override bool Passes(Element e) { return type.IsInstanceOfType(e); }
    }

    public class LogicalOrFilter : ElementFilter
    {
        readonly List<ElementFilter> filters;
        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = new List<ElementFilter>(filters); }
        internal override bool Passes(Element e) { return filters.Any(f => f.Passes(e)); }
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        readonly Outline outline; readonly double tolerance;
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) { this.outline = outline; this.tolerance = tolerance; }
        internal override bool Passes(Element e)
        {
            BoundingBoxXYZ b = e.get_BoundingBox(null);
            return b != null && outline.Intersects(new Outline(b.Min, b.Max), tolerance);
        }
    }

    public class BoundingBoxIsInsideFilter : ElementFilter
    {
        readonly Outline outline; readonly double tolerance;
        public BoundingBoxIsInsideFilter(Outline outline, double tolerance) { this.outline = outline; this.tolerance = tolerance; }
        internal override bool Passes(Element e)
        {
            BoundingBoxXYZ b = e.get_BoundingBox(null);
            return b != null && outline.ContainsOtherOutline(new Outline(b.Min, b.Max), tolerance);
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        IEnumerable<Element> current;

        public FilteredElementCollector(Document document) { current = document.Elements; }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            if (elementIds.Count == 0) throw new Autodesk.Revit.Exceptions.ArgumentException("The input element id collection is empty.");
            if (elementIds.Any(id => document.GetElement(id) == null)) throw new Autodesk.Revit.Exceptions.ArgumentException("An input element id is not an element of the document.");
            HashSet<ElementId> ids = new HashSet<ElementId>(elementIds);
            current = document.Elements.Where(e => ids.Contains(e.Id));
        }

        public FilteredElementCollector OfClass(Type type) { return WherePasses(new ElementClassFilter(type)); }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            IEnumerable<Element> before = current;
            current = before.Where(filter.Passes);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            IEnumerable<Element> before = current;
            current = before.Where(e => !(e is ElementType));
            return this;
        }

        /// <summary>
        /// Revit throws InvalidOperationException when a collector with no filter applied is read;
        /// this stub returns every element of the document instead, so ToElements, ToElementIds and
        /// enumeration never complain about a missing filter.
        /// </summary>
        public IList<Element> ToElements() { return current.ToList(); }
        public ICollection<ElementId> ToElementIds() { return current.Select(e => e.Id).ToList(); }
        public IEnumerator<Element> GetEnumerator() { return current.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
