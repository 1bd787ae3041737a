using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BraneDor
{
    /// <summary>
    /// 多版本兼容函数: calls whose form differs between Revit versions go through here, so the rest of
    /// the add-in calls one form.
    /// </summary>
    public static class MultiVersionFunctions
    {
        /// <summary>
        /// 平面的法线: the unit normal of the planar face, pointing out of its solid.
        /// </summary>
        public static XYZ GetPlanceFaceNormal(PlanarFace face)
        {
            return face.FaceNormal;
        }

        /// <summary>
        /// 类别名称到内置类别的映射: every BuiltInCategory under its enum name (e.g. "OST_PipeCurves").
        /// </summary>
        public static Dictionary<string, BuiltInCategory> GetCategoryMap()
        {
            Dictionary<string, BuiltInCategory> map = new Dictionary<string, BuiltInCategory>();
            foreach (BuiltInCategory category in Enum.GetValues(typeof(BuiltInCategory)))
            {
                map[category.ToString()] = category;
            }
            return map;
        }

        /// <summary>
        /// 按名称取参数; null when the element has no parameter of that name.
        /// </summary>
        public static Parameter GetElementParameter(Element element, string name)
        {
            if (element == null)
                return null;
            return element.LookupParameter(name);
        }

        /// <summary>
        /// 族名称: the family name the family filters give the element (empty when none claims it).
        /// </summary>
        public static string FilterFamilyName(Element element)
        {
            return new FamilyFilterFactory().FilterFamilyName(element);
        }
    }
}
