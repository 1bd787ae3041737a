using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit2GFCModel;

namespace Revit2GFCCore.ElementTransformation
{
    /// <summary>
    /// Converts one element's type (symbol) into its GLD category, GLD type and original material.
    /// </summary>
    public class ElementTransformator
    {
        /// <summary>
        /// Fittings, valves and accessories: their trade is the one of the curve they sit on.
        /// </summary>
        public static ICollection<string> NoProfessionElements { get; } = new HashSet<string> { "管件", "阀门法兰", "管道附件" };

        protected RevitData curData;
        protected Element element;

        public ElementTransformator(RevitData curData, Element element)
        {
            this.curData = curData;
            this.element = element;
            ElementTypeNameTag = RevitModel.ElementType(element);
        }

        public FamilyTag ElementTypeNameTag { get; protected set; }

        /// <summary>
        /// "阀门法兰(给排水)" → "阀门法兰": the type without its trade suffix.
        /// </summary>
        public static string GetSimpleGldTypeName(string gldType)
        {
            int index = gldType.IndexOfAny(new[] { '(', '（' });
            return index < 0 ? gldType : gldType.Substring(0, index);
        }

        /// <summary>
        /// The GLD type stored with the document (even a cleared one) wins; otherwise the keyword
        /// rules give it, with thick finishes re-assigned. The GLD category is the first
        /// GQIElementCategory entry that lists the type; the original material is read only for
        /// types flagged HasMaterial.
        /// </summary>
        public void Transformation(ref string gldCategory, ref string gldType, ref string originalMaterial)
        {
            // Matched by name and id: a fitting is stored under the GLD category it was regrouped into.
            KeyValuePair<FamilyTag, string> stored = curData.GLDTypeTableStorage.FirstOrDefault(s => s.Key.ID == ElementTypeNameTag.ID && s.Key.Name == ElementTypeNameTag.Name);
            if (stored.Key != null)
            {
                gldType = stored.Value;
            }
            else
            {
                FamilyTag family = RevitModel.Family(element);
                HashSet<string> additionals;
                curData.AdditionalTable.TryGetValue(ElementTypeNameTag, out additionals);
                gldType = KeywordUtil.GetGLDType(RevitModel.Category(element).Name, family.Name, ElementTypeNameTag.Name, additionals == null ? null : additionals.ToArray());
                ElementTransUtility.ReAssignNormerixType(element, ElementTypeNameTag.Name, family.Name, ref gldType);
            }
            foreach (NORMERIXElementConfig config in RevitModel.Current().NORMERIXElementCategoryTable)
            {
                bool hasMaterial;
                if (config.SubCategory.TryGetValue(gldType, out hasMaterial))
                {
                    gldCategory = config.Category;
                    originalMaterial = hasMaterial ? ElementTransUtility.GetMaterial(element) : "";
                    return;
                }
            }
        }
    }
}
