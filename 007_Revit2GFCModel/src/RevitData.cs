using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit2GFCModel.Floor;

namespace Revit2GFCModel
{
    /// <summary>
    /// The data of one document: its elements nested category → families → types (symbols) →
    /// elements, the GLD type of each symbol, and its storeys.
    /// </summary>
    public class RevitData
    {
        /// <param name="uniqueId">-1 for the host document, the link instance id for a link.</param>
        public RevitData(int uniqueId)
        {
            UniqueID = uniqueId;
        }

        public int UniqueID { get; set; }
        public Document Document { get; set; }
        public List<Element> Elements { get; } = new List<Element>();
        public Transform Transform { get; set; }
        public VisibleData VData { get; } = new VisibleData();
        public List<RFloor> Levels { get; } = new List<RFloor>();
        public Dictionary<FamilyTag, HashSet<Element>> SymbolTable { get; } = new Dictionary<FamilyTag, HashSet<Element>>(FamilyTagComparer.Comparer);
        public Dictionary<FamilyTag, HashSet<FamilyTag>> FamilyTable { get; } = new Dictionary<FamilyTag, HashSet<FamilyTag>>(FamilyTagComparer.Comparer);
        public Dictionary<FamilyTag, HashSet<FamilyTag>> CategoryTable { get; } = new Dictionary<FamilyTag, HashSet<FamilyTag>>(FamilyTagComparer.Comparer);
        public Dictionary<FamilyTag, HashSet<string>> AdditionalTable { get; } = new Dictionary<FamilyTag, HashSet<string>>(FamilyTagComparer.Comparer);
        public Dictionary<FamilyTag, string> GLDTypeTable { get; } = new Dictionary<FamilyTag, string>(FamilyTagComparer.Comparer);
        /// <summary>The GLD types stored in the document; an empty value is a type the user cleared.</summary>
        public Dictionary<FamilyTag, string> GLDTypeTableStorage { get; } = new Dictionary<FamilyTag, string>(FamilyTagComparer.Comparer);
        public Dictionary<FamilyTag, ElementTransInfo> ElementTransData { get; set; } = new Dictionary<FamilyTag, ElementTransInfo>(FamilyTagComparer.Comparer);
        /// <summary>Element id → id of the storey (level) the element is assigned to.</summary>
        public Dictionary<int, int> FloorBelongTable { get; set; } = new Dictionary<int, int>();
        /// <summary>The elements chosen for export.</summary>
        public List<Element> SelectElement { get; } = new List<Element>();

        /// <summary>Every element whose symbol has one of the GLD types ("" = unclassified).</summary>
        public List<Element> FilterElementByGLDType_All(string[] gldTypes)
        {
            List<Element> result = new List<Element>();
            foreach (KeyValuePair<FamilyTag, HashSet<Element>> item in SymbolTable)
            {
                string gldType;
                if (!GLDTypeTable.TryGetValue(item.Key, out gldType))
                    gldType = "";
                if (gldTypes.Contains(gldType))
                    result.AddRange(item.Value);
            }
            return result;
        }

        /// <summary>
        /// Moves each set of elements from the symbol entry holding it to the new tag, which keeps
        /// the old entry's GLD type and conversion data but takes the new tag's GLD category. Old
        /// entries left empty are removed, and with them families and categories left empty.
        /// </summary>
        public void Update(Dictionary<FamilyTag, HashSet<Element>> newTable)
        {
            foreach (KeyValuePair<FamilyTag, HashSet<Element>> item in newTable)
            {
                foreach (Element element in item.Value)
                {
                    FamilyTag oldTag = SymbolTable.FirstOrDefault(s => s.Value.Contains(element)).Key;
                    if (oldTag == null || FamilyTagComparer.Comparer.Equals(oldTag, item.Key))
                        continue;
                    if (!SymbolTable.ContainsKey(item.Key))
                    {
                        SymbolTable[item.Key] = new HashSet<Element>(ElementComparer.Comparer);
                        if (GLDTypeTable.ContainsKey(oldTag))
                            GLDTypeTable[item.Key] = GLDTypeTable[oldTag];
                        ElementTransInfo oldInfo;
                        if (ElementTransData.TryGetValue(oldTag, out oldInfo))
                            ElementTransData[item.Key] = new ElementTransInfo { GldCategory = item.Key.GldCategory, GldType = oldInfo.GldType, OriginalMaterial = oldInfo.OriginalMaterial };
                        foreach (KeyValuePair<FamilyTag, HashSet<FamilyTag>> family in FamilyTable.Where(f => f.Value.Contains(oldTag)).ToList())
                            family.Value.Add(item.Key);
                    }
                    SymbolTable[item.Key].Add(element);
                    SymbolTable[oldTag].Remove(element);
                    if (SymbolTable[oldTag].Count == 0)
                        RemoveSymbol(oldTag);
                }
            }
        }

        void RemoveSymbol(FamilyTag symbol)
        {
            SymbolTable.Remove(symbol);
            GLDTypeTable.Remove(symbol);
            ElementTransData.Remove(symbol);
            AdditionalTable.Remove(symbol);
            foreach (KeyValuePair<FamilyTag, HashSet<FamilyTag>> family in FamilyTable.Where(f => f.Value.Remove(symbol) && f.Value.Count == 0).ToList())
            {
                FamilyTable.Remove(family.Key);
                foreach (KeyValuePair<FamilyTag, HashSet<FamilyTag>> category in CategoryTable.Where(c => c.Value.Remove(family.Key) && c.Value.Count == 0).ToList())
                    CategoryTable.Remove(category.Key);
            }
        }
    }

    /// <summary>
    /// The element-visibility pane's state for one document: a visibility flag per symbol and per
    /// storey.
    /// </summary>
    public class VisibleData
    {
        public Dictionary<FamilyTag, int> SymbolVisibleTable { get; set; } = new Dictionary<FamilyTag, int>(FamilyTagComparer.Comparer);
        public Dictionary<GFloor, int> FloorVisibleTable { get; set; } = new Dictionary<GFloor, int>();

        /// <summary>Starts the document's visibility state afresh; entries stored with it replace these later.</summary>
        public void FilterData(Document doc)
        {
            SymbolVisibleTable = new Dictionary<FamilyTag, int>(FamilyTagComparer.Comparer);
            FloorVisibleTable = new Dictionary<GFloor, int>();
        }
    }
}
