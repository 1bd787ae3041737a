using System.Collections.Generic;

namespace Revit2GFCModel
{
    /// <summary>What a type converts to: GLD category, GLD type and original material.</summary>
    public class ElementTransInfo
    {
        public string GldCategory { get; set; } = "";
        public string GldType { get; set; } = "";
        public string OriginalMaterial { get; set; } = "";
    }

    /// <summary>A GLD type and the keywords that pick it (Keywords.xml ElementKeyword).</summary>
    public class KeywordConfig
    {
        public string NORMERIXType { get; set; }
        public List<string> Keywords { get; } = new List<string>();
        public List<string> EditWords { get; } = new List<string>();
    }

    /// <summary>Configurations are duplicates when they name the same type with the same keywords.</summary>
    public class KeywordConfigComparer : IEqualityComparer<KeywordConfig>
    {
        public static readonly KeywordConfigComparer Comparer = new KeywordConfigComparer();

        public bool Equals(KeywordConfig x, KeywordConfig y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.NORMERIXType == y.NORMERIXType && new HashSet<string>(x.Keywords).SetEquals(y.Keywords);
        }

        public int GetHashCode(KeywordConfig config)
        {
            return (config.NORMERIXType ?? "").GetHashCode();
        }
    }

    /// <summary>Keywords.xml SubKeyword: keyword (value attribute) → key attribute.</summary>
    public class SubKeywordConfig
    {
        public string NORMERIXType { get; set; }
        public Dictionary<string, string> Keywords { get; } = new Dictionary<string, string>();
        public List<string> EditWords { get; } = new List<string>();
    }

    /// <summary>A trade and the keywords that name it.</summary>
    public class ProfessionKeywordConfig
    {
        public string Profession { get; set; }
        public List<string> Keywords { get; } = new List<string>();
    }

    /// <summary>A GLD category and its GLD types, each flagged when it carries a material.</summary>
    public class NORMERIXElementConfig
    {
        public string Category { get; set; }
        public Dictionary<string, bool> SubCategory { get; } = new Dictionary<string, bool>();
    }

    /// <summary>The GLD types a Revit category may convert to (ProductConfig ElementExportContrast).</summary>
    public class NORMERIXTypeConfig
    {
        public string CategoryName { get; set; }
        public string Default { get; set; }
        public List<string> GLDTypes { get; } = new List<string>();
    }

    /// <summary>A trade and the GLD types it owns (ProductConfig ProfessionContrast).</summary>
    public class PressionPartition
    {
        public string Profession { get; set; }
        public List<string> GLDTypes { get; } = new List<string>();
    }
}
