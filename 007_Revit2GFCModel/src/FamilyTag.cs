using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Revit2GFCModel
{
    /// <summary>
    /// Names a category, family or type (symbol): its name, id and the GLD category it is grouped
    /// under ("" until a fitting is regrouped under the category of its connected curve).
    /// </summary>
    public class FamilyTag
    {
        public FamilyTag(string name, int id, string gldCategory)
        {
            Name = name;
            ID = id;
            GldCategory = gldCategory ?? "";
        }

        public string Name { get; set; }
        public int ID { get; set; }
        public string GldCategory { get; set; }

        public override string ToString()
        {
            return Name + "|" + ID + "|" + GldCategory;
        }
    }

    /// <summary>
    /// Tags are equal by value, so tags built afresh or read back from storage find their entries.
    /// </summary>
    public class FamilyTagComparer : IEqualityComparer<FamilyTag>
    {
        public static readonly FamilyTagComparer Comparer = new FamilyTagComparer();

        public bool Equals(FamilyTag x, FamilyTag y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.ID == y.ID && x.Name == y.Name && x.GldCategory == y.GldCategory;
        }

        public int GetHashCode(FamilyTag tag)
        {
            return tag.ID ^ (tag.Name ?? "").GetHashCode();
        }
    }

    /// <summary>
    /// Elements are equal when they are the same element of the same document.
    /// </summary>
    public class ElementComparer : IEqualityComparer<Element>
    {
        public static readonly ElementComparer Comparer = new ElementComparer();

        public bool Equals(Element x, Element y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.Id.IntegerValue == y.Id.IntegerValue && x.Document == y.Document;
        }

        public int GetHashCode(Element element)
        {
            return element.Id.IntegerValue;
        }
    }
}
