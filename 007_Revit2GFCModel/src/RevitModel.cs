using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Revit2GFCModel
{
    /// <summary>
    /// Process-wide model: the loaded product configuration and the data of the current document,
    /// one RevitData per host or linked document (index 0 is the host).
    /// </summary>
    public class RevitModel
    {
        static RevitModel model = null;
        private RevitModel() { }
        public static RevitModel Current()
        {
            if (model == null)
                model = new RevitModel();
            return model;
        }

        public string ProductName { get; set; }
        public string Title { get; set; }
        public string CopyRight { get; set; }
        public string Company { get; set; }
        public string Descript { get; set; }
        public string Version { get; set; }
        public bool ChangeProduct { get; set; }
        /// <summary>Set when a later export must rebuild its data.</summary>
        public bool DocumentChanged { get; set; }

        public List<PressionPartition> ProfessionTable { get; } = new List<PressionPartition>();
        public List<int> CheckContents { get; } = new List<int>();
        public HashSet<KeywordConfig> KeywordTable { get; } = new HashSet<KeywordConfig>(KeywordConfigComparer.Comparer);
        public Dictionary<string, HashSet<KeywordConfig>> KeywordTableGTJ { get; } = new Dictionary<string, HashSet<KeywordConfig>>();
        public List<ProfessionKeywordConfig> ProfessionKeywordTable { get; } = new List<ProfessionKeywordConfig>();
        public List<SubKeywordConfig> SubKeywordTable { get; } = new List<SubKeywordConfig>();
        public List<NORMERIXElementConfig> NORMERIXElementCategoryTable { get; } = new List<NORMERIXElementConfig>();
        public List<NORMERIXTypeConfig> GCLTypeConfigTable { get; } = new List<NORMERIXTypeConfig>();
        public List<BuiltInCategory> Categories { get; } = new List<BuiltInCategory>();

        public Document CurDocument { get; set; }
        public List<RevitData> RevitDataCollection { get; } = new List<RevitData>();
        public RevitData CurRevitData { get; set; }
        /// <summary>A wall finish wider than this (in UnitConverter.LengthUnit) counts as a wall.</summary>
        public double WallRefValue { get; set; } = DefaultRefValue;
        /// <summary>A floor finish thicker than this (mm) counts as a slab.</summary>
        public double GroundRefValue { get; set; } = DefaultRefValue;
        const double DefaultRefValue = 100;
        /// <summary>Keys "ProjectName", "LinkIds" (comma-separated link instance ids) and "Floors"
        /// (the storeys ticked in the setup, as comma-separated document:level ids).</summary>
        public IDictionary<string, string> ProjectInfoSettingTable { get; set; } = new Dictionary<string, string>();
        public List<ElementId> RevitLinks { get; } = new List<ElementId>();

        /// <summary>
        /// Drops the document's data and the tables ReadConfig fills, so a restart does not add them
        /// twice. ProductName stays, since ReadConfig compares it with the new one.
        /// </summary>
        public void Clear()
        {
            CurDocument = null;
            CurRevitData = null;
            RevitDataCollection.Clear();
            RevitLinks.Clear();
            ProjectInfoSettingTable = new Dictionary<string, string>();
            ProfessionTable.Clear();
            CheckContents.Clear();
            SubKeywordTable.Clear();
            GCLTypeConfigTable.Clear();
            Categories.Clear();
            WallRefValue = DefaultRefValue;
            GroundRefValue = DefaultRefValue;
        }

        public static FamilyTag Category(Element element)
        {
            Category category = element.Category;
            if (category == null)
                return null;
            return new FamilyTag(category.Name, category.Id.IntegerValue, "");
        }

        /// <summary>
        /// A family instance gives its loaded family; a system element the name the family filters
        /// assign (e.g. the duct shape), else its type's family name; null when it has none.
        /// </summary>
        public static FamilyTag Family(Element element)
        {
            FamilyInstance instance = element as FamilyInstance;
            if (instance != null && instance.Symbol != null)
                return new FamilyTag(instance.Symbol.Family.Name, instance.Symbol.Family.Id.IntegerValue, "");
            string name = BraneDor.MultiVersionFunctions.FilterFamilyName(element);
            ElementType type = element.Document.GetElement(element.GetTypeId()) as ElementType;
            if (string.IsNullOrEmpty(name) && type != null)
                name = type.FamilyName;
            if (string.IsNullOrEmpty(name))
                return null;
            return new FamilyTag(name, -1, "");
        }

        public static FamilyTag ElementType(Element element)
        {
            ElementType type = element.Document.GetElement(element.GetTypeId()) as ElementType;
            if (type == null)
                return null;
            return new FamilyTag(type.Name, type.Id.IntegerValue, "");
        }

        public static RevitData FindRevtiDataById(int uniqueId)
        {
            foreach (RevitData data in Current().RevitDataCollection)
            {
                if (data.UniqueID == uniqueId)
                    return data;
            }
            return null;
        }
    }
}
