/*
 * Collects element instances, never element types, from a Revit document by category.
 * FilterElementsByCategory joins one category filter per category with a logical OR;
 * FilterVisibleElements feeds it every model, analytical-model and annotation category from the
 * document settings without checking any view's visibility; FilterVisibleElementsExcept removes a
 * given collection from that result using ElementComparer.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using System.Collections;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using Revit2GFCModel;
using RevitGeometryUtil;


namespace Revit2GFCCore
{
    public static class FilterUtils
    {

        /// <summary>
        /// 按类型过滤元素
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="categories"></param>
        /// <returns></returns>
        public static IList<Element> FilterElementsByCategory(Document doc, params Category[] categories)
        {
            // An element passes when it belongs to any listed category, and
            // WhereElementIsNotElementType then keeps instances and drops element and family
            // types.
            FilteredElementCollector coll = new FilteredElementCollector(doc);
            IList<ElementFilter> filters = new List<ElementFilter>();
            foreach (Category category in categories)
            {
                filters.Add(new ElementCategoryFilter((BuiltInCategory)category.Id.IntegerValue));
            }
            LogicalOrFilter filter = new LogicalOrFilter(filters);
            return coll.WherePasses(filter).WhereElementIsNotElementType().ToElements();
        }

        /// <summary>
        /// 过滤文档中可见的所有元素
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static IList<Element> FilterVisibleElements(Document doc)
        {
            List<Category> categories = new List<Category>();
            foreach (Category category in doc.Settings.Categories)
            {
                if (category.CategoryType == CategoryType.Model || category.CategoryType == CategoryType.AnalyticalModel || category.CategoryType == CategoryType.Annotation)
                {
                    categories.Add(category);
                }
            }
            IList<Element> visible = FilterElementsByCategory(doc, categories.ToArray<Category>());
            return visible;
        }

        public static List<Element> FilterVisibleElementsExcept(Document doc, ICollection<Element> exceptEles)
        {
            IList<Element> visible = FilterVisibleElements(doc);
            // Set membership follows ElementComparer, and the returned list's order is the set's
            // enumeration order rather than the collector's.
            HashSet<Element> visibleExceptEles = new HashSet<Element>(ElementComparer.Comparer);
            visibleExceptEles.UnionWith(visible);
            visibleExceptEles.ExceptWith(exceptEles);
            return visibleExceptEles.ToList();
        }


    }


}
