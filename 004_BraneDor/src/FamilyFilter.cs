/*
 * Maps a Revit element to a family name string through a chain of filters. Each subclass of
 * FamilyFilter overrides Family to recognise one kind of element by a type test or a category id
 * comparison. It returns either the element's category name from the base method or a fixed
 * constant chosen from the wall kind, roof grids, compound structure or connector shape, and an
 * empty string for anything it does not recognise. FamilyFilterFactory holds one instance of each
 * filter, and FilterFamilyName asks them in a fixed order, so the first non-empty answer decides
 * the result. A null element yields an empty string at every level.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections;
using System.Collections.Generic;

namespace BraneDor
{
    /// <summary>
    /// 族类型过滤器
    /// </summary>
    class FamilyFilter
    {
        /// <summary>
        /// Base result is the element's category name, or empty for null. Subclasses call it only
        /// after their own match, so for them the returned text is whatever Category.Name holds.
        /// </summary>
        public virtual string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            return element.Category.Name;
        } 
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class FloorFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts only Floor instances and reports their category name through the base method.
        /// Any other element gives an empty string, which tells the factory to try the next filter.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //楼板
            if (element is Floor)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class CurtainSystemFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts only CurtainSystem instances and reports their category name. Everything else
        /// returns empty.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //幕墙系统
            if (element is CurtainSystem)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class WallFamilyFilter : FamilyFilter
    {
        //基本墙、幕墙、层叠墙（含面墙）
        const string BASIC = "基本墙";
        const string CURTAIN = "幕墙";
        const string STACKED = "层叠墙";
        const string FACEWALL = "面墙";

        /// <summary>
        /// FaceWall is tested before Wall and maps straight to FACEWALL. Only a real Wall reaches
        /// the switch on its WallType.Kind. For example, a wall whose type kind is Stacked yields
        /// STACKED. A kind outside the three handled cases falls out of the switch and returns the
        /// empty string.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //面墙
            if (element is FaceWall)
            {
                return FACEWALL;
            }
            else if (!(element is Wall))
                return string.Empty;

            Wall wall = element as Wall;
            switch (wall.WallType.Kind)
            {
                case WallKind.Basic:
                    return BASIC;
                case WallKind.Curtain:
                    return CURTAIN;
                case WallKind.Stacked:
                    return STACKED;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class RoofFamilyFilter : FamilyFilter
    {
        //基本屋顶、玻璃斜窗
        const string BASIC = "基本屋顶";
        const string GLASS = "玻璃斜窗";

        /// <summary>
        /// FootPrintRoof and ExtrusionRoof are checked before RoofBase because both derive from
        /// RoofBase. Testing the general type first would send them to the compound-structure test
        /// instead of the curtain-grid test.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //平板屋顶
            if (element is FootPrintRoof)
            {
                FootPrintRoof roof = element as FootPrintRoof;
                // A null CurtainGrids collection classifies the roof as BASIC, and any non-null
                // collection classifies it as GLASS. The extrusion branch below applies the same
                // rule.
                if (roof.CurtainGrids == null)
                    return BASIC;
                else
                    return GLASS;
            }
            //拉伸屋顶
            else if (element is ExtrusionRoof)
            {
                ExtrusionRoof roof = element as ExtrusionRoof;
                if (roof.CurtainGrids == null)
                    return BASIC;
                else
                    return GLASS;
            }
            //复合屋顶（采用CurtainGrids属性无法区分玻璃斜窗对象）
            else if (element is RoofBase)
            {
                RoofBase roof = element as RoofBase;
                // For other roofs the roof type's compound structure decides, and the logic is
                // inverted relative to the ceiling filter. A missing compound structure means
                // GLASS, and a present one means BASIC.
                if (roof.RoofType.GetCompoundStructure() == null)
                    return GLASS;
                else
                    return BASIC;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class WallFoundationFamilyFilter : FamilyFilter
    {
        //条形基础
        const string WALLFOUNDATION = "条形基础";

        /// <summary>
        /// ContFooting elements map to WALLFOUNDATION whatever their type. No other element
        /// matches.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            if (element is ContFooting)
            {
                return WALLFOUNDATION;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class SlabEdgeFamilyFilter : FamilyFilter
    {
        //楼板边缘
        const string SLABEDGE = "楼板边缘";

        /// <summary>
        /// SlabEdge elements map to the fixed SLABEDGE constant rather than their category name.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //楼板边缘
            if (element is SlabEdge)
            {
                return SLABEDGE;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class OpenningFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts only Opening instances and returns their category name.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //开洞
            if (element is Opening)
            {
                return base.Family(element);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class WallSweepFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts only WallSweep instances and returns their category name.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //墙饰条
            if (element is WallSweep)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class RoofSoffitFamilyFilter : FamilyFilter
    {
        //封檐板类别ID
        const int ROOFSOFFIT_CATEGORY_ID = -2001393;

        /// <summary>
        /// Matches by comparing the integer value of the element's category id with
        /// ROOFSOFFIT_CATEGORY_ID rather than by a type test. On a match the base category name is
        /// returned.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //封檐板
            if (element.Category.Id.IntegerValue == ROOFSOFFIT_CATEGORY_ID)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class FasciaFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts Fascia from the Architecture namespace, fully qualified with global::, and
        /// returns its category name.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //檐板
            if (element is global::Autodesk.Revit.DB.Architecture.Fascia)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class GutterFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts Gutter from the Architecture namespace and returns its category name.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //檐沟
            if (element is global::Autodesk.Revit.DB.Architecture.Gutter)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class CeilingFamilyFilter : FamilyFilter
    {
        //复合天花板、基本天花板
        const string LAMINATED = "复合天花板";
        const string BASIC = "基本天花板";

        /// <summary>
        /// Classifies a ceiling by looking up its type element in the owning document. A type with
        /// a compound structure gives LAMINATED, and a type without one gives BASIC.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //天花板
            if (element is Ceiling)
            {
                Document document = element.Document;
                try
                {
                    // The type is fetched through the document by the element's type id. A missing
                    // type, or one that is not a CeilingType, yields empty instead of a guess.
                    Element elementType = document.GetElement(element.GetTypeId());
                    if (elementType == null || !(elementType is CeilingType))
                        return string.Empty;
                    CeilingType ceilingType = elementType as CeilingType;
                    if (ceilingType.GetCompoundStructure() != null)
                    {
                        return LAMINATED;
                    }
                    return BASIC;
                }
                catch
                {
                    // Any exception during the type lookup is swallowed and reported as an empty
                    // name, so the factory continues with the remaining filters.
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class RailingFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts Railing from the Architecture namespace and returns its category name.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //栏杆扶手
            if (element is global::Autodesk.Revit.DB.Architecture.Railing)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class RampFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Matches ramps by comparing the category id's integer value with
        /// BuiltInCategory.OST_Ramps cast to int.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //坡道
            if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Ramps)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class StairsFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Matches stairs by comparing the category id's integer value with
        /// BuiltInCategory.OST_Stairs cast to int.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //楼梯
            if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Stairs)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class DuctFamilyFilter : FamilyFilter
    {
        //圆形风管、矩形风管、椭圆形风管
        const string ROUND = "圆形风管";
        const string RECTANGULAR = "矩形风管";
        const string OVAL = "椭圆形风管";

        /// <summary>
        /// Names a duct by the profile shape of its first non-null connector. Round, Rectangular
        /// and Oval map to ROUND, RECTANGULAR and OVAL. Any other shape leaves the switch and
        /// returns empty.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //风管类型
            if (element is global::Autodesk.Revit.DB.Mechanical.Duct)
            {
                global::Autodesk.Revit.DB.Mechanical.Duct duct = element as global::Autodesk.Revit.DB.Mechanical.Duct;
                ConnectorSet cons = duct.ConnectorManager.Connectors;
                Connector con = null;
                // The loop stops at the first non-null connector in enumeration order. Only that
                // one connector's shape is used.
                foreach (Connector c in cons)
                {
                    if (c == null)
                        continue;
                    con = c;
                    break;
                }
                switch (con.Shape)
                {
                    case ConnectorProfileType.Round:
                        return ROUND;
                    case ConnectorProfileType.Rectangular:
                        return RECTANGULAR;
                    case ConnectorProfileType.Oval:
                        return OVAL;
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class PipeFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts Pipe from the Plumbing namespace and returns its category name.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //管道类型
            if (element is global::Autodesk.Revit.DB.Plumbing.Pipe)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class CableTrayFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts CableTray from the Electrical namespace and returns its category name.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //电缆桥架
            if (element is global::Autodesk.Revit.DB.Electrical.CableTray)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 针对部分族类型返回族名称
    /// </summary>
    class ConduitFamilyFilter : FamilyFilter
    {
        /// <summary>
        /// Accepts Conduit from the Electrical namespace and returns its category name.
        /// </summary>
        public override string Family(Element element)
        {
            if (element == null)
                return string.Empty;

            //电管
            if (element is global::Autodesk.Revit.DB.Electrical.Conduit)
            {
                return base.Family(element);
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// 族类型过滤器工厂
    /// </summary>
    class FamilyFilterFactory
    {
        /// <summary>
        /// Ordered list of filters consulted by FilterFamilyName. It is filled once in the
        /// constructor and not modified anywhere in this class.
        /// </summary>
        IList<FamilyFilter> familyFilters = new List<FamilyFilter>();

        /// <summary>
        /// Insertion order sets priority, because FilterFamilyName returns the first non-empty
        /// answer. WallFamilyFilter is asked first and StairsFamilyFilter last. Reordering these
        /// lines changes the result for any element that more than one filter would accept.
        /// </summary>
        public FamilyFilterFactory()
        {
            familyFilters.Add(new WallFamilyFilter());
            familyFilters.Add(new FloorFamilyFilter());
            familyFilters.Add(new RoofFamilyFilter());
            familyFilters.Add(new WallFoundationFamilyFilter());
            familyFilters.Add(new SlabEdgeFamilyFilter());
            familyFilters.Add(new OpenningFamilyFilter());
            familyFilters.Add(new WallSweepFamilyFilter());
            familyFilters.Add(new RoofSoffitFamilyFilter());
            familyFilters.Add(new FasciaFamilyFilter());
            familyFilters.Add(new GutterFamilyFilter());
            familyFilters.Add(new CeilingFamilyFilter());
            familyFilters.Add(new RailingFamilyFilter());
            familyFilters.Add(new DuctFamilyFilter());
            familyFilters.Add(new CableTrayFamilyFilter());
            familyFilters.Add(new ConduitFamilyFilter());
            familyFilters.Add(new PipeFamilyFilter());
            familyFilters.Add(new CurtainSystemFamilyFilter());
            familyFilters.Add(new RampFamilyFilter());
            familyFilters.Add(new StairsFamilyFilter());
        }

        /// <summary>
        /// Walks the filters in list order and returns the first non-empty name. If every filter
        /// returns null or empty, the result is the empty string. This includes a null element,
        /// which each filter rejects.
        /// </summary>
        public string FilterFamilyName(Element element)
        {
            foreach (FamilyFilter filter in familyFilters)
            {
                string familyName = filter.Family(element);
                // Both null and empty answers count as no match, so a filter can decline by
                // returning string.Empty.
                if (string.IsNullOrEmpty(familyName))
                    continue;
                return familyName;
            }

            return string.Empty;
        }
    }
}
