/*
 * Keeps a three-level index in RevitData and measures and classifies Revit elements. The index
 * maps category tags to family tags, family tags to symbol tags and symbol tags to elements, with
 * side tables for GLD type and transformation info. AddNewTag and RemoveOldTag grow and prune the
 * index together, RemoveOldTag deleting emptied levels upward, and GetFamilyTag searches it.
 * GetThickness turns a layer parameter, or the gap between the faces found by GetTopFaces and
 * GetBottomFaces, into whole millimetres. ReAssignNormerixType compares that thickness with
 * configured reference values and then uses material and keyword tables to move a thick wall or
 * floor finish to a wall or slab type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using RevitGeometryUtil;
using BraneDor;
using Revit2GFCModel;

namespace Revit2GFCCore.ElementTransformation
{
    public class ElementTransUtility
    {
        /// <summary>
        /// Each element is filed under newTag, but only the element that creates newTag registers
        /// it under its family, registers the family under its category when the family is also
        /// new, and stores the GLD type and info. For elements A and B, A creates the entries; B
        /// then finds newTag present and is only added to the symbol set, so B's own family and
        /// category are never read.
        /// </summary>
        public static void AddNewTag(RevitData curData, List<Element> changedElements, FamilyTag newTag, ElementTransInfo newInfo)
        {
            foreach (var curElement in changedElements)
            {
                if (curData.SymbolTable.ContainsKey(newTag))
                {
                    curData.SymbolTable[newTag].Add(curElement);
                }
                else
                {
                    FamilyTag newFamilyTag = RevitModel.Family(curElement);
                    if (curData.FamilyTable.ContainsKey(newFamilyTag))
                    {
                        curData.FamilyTable[newFamilyTag].Add(newTag);
                    }
                    else
                    {
                        // A family seen for the first time has no category link yet, so the
                        // category table is touched only in this branch; for a known family the
                        // category entry is left as it is.
                        HashSet<FamilyTag> newSymbolTags = new HashSet<FamilyTag>(FamilyTagComparer.Comparer);
                        newSymbolTags.Add(newTag);
                        curData.FamilyTable[newFamilyTag] = newSymbolTags;

                        FamilyTag newCateoryTag = RevitModel.Category(curElement);
                        if (curData.CategoryTable.ContainsKey(newCateoryTag))
                        {
                            curData.CategoryTable[newCateoryTag].Add(newFamilyTag);
                        }
                        else
                        {
                            HashSet<FamilyTag> newFamilyTags = new HashSet<FamilyTag>(FamilyTagComparer.Comparer);
                            newFamilyTags.Add(newFamilyTag);
                            curData.CategoryTable[newCateoryTag] = newFamilyTags;
                        }
                    }

                    // These sets use ElementComparer, so later Contains lookups in RemoveOldTag
                    // and GetFamilyTag match elements through that comparer.
                    HashSet<Element> newElements = new HashSet<Element>(ElementComparer.Comparer);
                    newElements.Add(curElement);
                    curData.SymbolTable[newTag] = newElements;
                    // The side tables are written only when newTag is created, and indexer
                    // assignment replaces any earlier entry under the same key.
                    curData.GLDTypeTable[newTag] = newInfo.GldType;
                    curData.ElementTransData[newTag] = newInfo;
                }
            }
        }

        /// <summary>
        /// Finds the first symbol set that holds the first changed element and removes every
        /// changed element from that set alone. If the set becomes empty, the cleanup climbs
        /// upward: the symbol tag leaves the first family holding it, the family leaves the first
        /// category holding it, and each level that empties is deleted. changedElements must not be
        /// empty, because First() throws on an empty set, and changed elements sitting in other
        /// symbol sets stay where they are.
        /// </summary>
        public static void RemoveOldTag(RevitData curData, HashSet<Element> changedElements)
        {
            for (int i = 0; i < curData.SymbolTable.Count; i++)
            {
                // Entries are read by index through ElementAt, and every removal below is followed
                // by a break, so no index is read again from a dictionary that has just changed.
                var curSymbol = curData.SymbolTable.ElementAt(i);
                if (curSymbol.Value.Contains(changedElements.First()))
                {
                    // 从载体表中删除一个构件
                    curSymbol.Value.ExceptWith(changedElements);
                    // Example: a symbol holding {A, B} with changedElements {A, B} drops to zero
                    // and starts the cleanup; with changedElements {A} it keeps B and nothing else
                    // changes.
                    if (curSymbol.Value.Count < 1)
                    {
                        // 载体表中载体构件没有构件，删除该以载体构件为元素的载体族
                        for (int j = 0; j < curData.FamilyTable.Count; j++)
                        {
                            var curFamily = curData.FamilyTable.ElementAt(j);
                            if (curFamily.Value.Contains(curSymbol.Key))
                            {
                                curFamily.Value.Remove(curSymbol.Key);
                                if (curFamily.Value.Count < 1)
                                {
                                    // 族表中账面族没有元素，删除该以票房族为元素的账面分类
                                    for (int k = 0; k < curData.CategoryTable.Count; k++)
                                    {
                                        var curCategory = curData.CategoryTable.ElementAt(k);
                                        if (curCategory.Value.Contains(curFamily.Key))
                                        {
                                            curCategory.Value.Remove(curFamily.Key);
                                            if (curCategory.Value.Count < 1)
                                            {
                                                curData.CategoryTable.Remove(curCategory.Key);
                                            }
                                            break;
                                        }
                                    }
                                    // The family is removed only after the category loop, because
                                    // that loop needs the family key to find and prune the owning
                                    // category.
                                    curData.FamilyTable.Remove(curFamily.Key);
                                }
                                break;
                            }
                        }
                        // 删除该载体表中载体构件族
                        curData.SymbolTable.Remove(curSymbol.Key);
                        // The side tables lose the key only when the symbol leaves SymbolTable, so
                        // all three tables stay keyed alike.
                        if (curData.GLDTypeTable.ContainsKey(curSymbol.Key))
                            curData.GLDTypeTable.Remove(curSymbol.Key);
                        if (curData.ElementTransData.ContainsKey(curSymbol.Key))
                            curData.ElementTransData.Remove(curSymbol.Key);
                        i--;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Scans every symbol set in order and returns the first tag whose set contains the
        /// element, or null when no set does.
        /// </summary>
        public static FamilyTag GetFamilyTag(RevitData curData, Element element)
        {
            FamilyTag symbolTag = null;
            for (int i = 0; i < curData.SymbolTable.Count; i++)
            {
                var curSymbol = curData.SymbolTable.ElementAt(i);
                if (curSymbol.Value.Contains(element))
                {
                    return curSymbol.Key;
                }
            }
            return symbolTag;
        }

        /// <summary>
        /// Returns whole millimetres. The wall width parameter is tried first, then floor
        /// thickness; with bFaceSlab the exterior and interior non-core layer widths are subtracted
        /// to leave the core. When neither parameter exists, it takes the Z of the first
        /// triangulated vertex of the first top face minus the same value for the first bottom
        /// face.
        /// </summary>
        public static double GetThickness(Element elem, bool bFaceSlab = false)
        {
            double thickness = 0;
            try
            {
                Parameter para;                
                if (null != (para = elem.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM))
                    || null != (para = elem.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM)))
                {
                    if (bFaceSlab)
                    {
                        var totalThick = para.AsDouble();
                        var exteriorThick = GetExteriorLayersThickness(elem);
                        var interiorThick = GetInteriorLayersThickness(elem);
                        // Example: a total of 0.82 ft with 0.05 ft exterior and 0.05 ft interior
                        // layers leaves 0.72 ft, which becomes 219.456 mm and then 219.
                        thickness = totalThick - exteriorThick - interiorThick;
                    }
                    else
                    {
                        thickness = para.AsDouble();
                    }
                }
                else
                {
                    var topOuter = GetTopFaces(elem)
                        .First().Triangulate()
                        .Vertices.First().Z;
                    var bottomOuter = GetBottomFaces(elem)
                        .First().Triangulate()
                        .Vertices.First().Z;
                    thickness = topOuter - bottomOuter;
                }
                // Revit keeps lengths in feet, and 304.8 converts them to millimetres;
                // Convert.ToInt32 rounds to the nearest integer with ties to even, so 0.5 ft gives
                // 152.4 and then 152.
                return Convert.ToInt32(thickness * 304.8);
            }
            catch (Exception)
            {
                // Any exception, such as First() on an empty face list, lands here and returns the
                // variable as it stands, still in internal units.
                return thickness;
            }
        }

        /// <summary>
        /// Sums the widths of the layers before the first core layer, the exterior side of the
        /// compound structure. Returns 0 when the type is missing, is not a host type or has no
        /// compound structure. Example: layers of 0.05, 0.6 and 0.05 ft with the core at index 1
        /// give 0.05.
        /// </summary>
        public static double GetExteriorLayersThickness(Element elem)
        {
            var type = elem.Document.GetElement(elem.GetTypeId()) as ElementType;
            if (null == type) return 0;

            if (!(type is HostObjAttributes)) return 0;
            HostObjAttributes e = type as HostObjAttributes;

            var layout = e.GetCompoundStructure();
            if (null == layout) return 0;

            double depth = 0;
            var lys = layout.GetLayers();

            int firstCoreLayerIndex = layout.GetFirstCoreLayerIndex();
            for (int outerIndex = 0; outerIndex < firstCoreLayerIndex; outerIndex++)
            {
                CompoundStructureLayer layer = lys[outerIndex];
                depth += layer.Width;
            }
            return depth;
        }

        /// <summary>
        /// Works like GetExteriorLayersThickness but sums the layers after the last core layer;
        /// with layers of 0.05, 0.6 and 0.05 ft and the last core at index 1, only index 2 is
        /// added, giving 0.05.
        /// </summary>
        public static double GetInteriorLayersThickness(Element elem)
        {
            var type = elem.Document.GetElement(elem.GetTypeId()) as ElementType;
            if (null == type) return 0;

            if (!(type is HostObjAttributes)) return 0;
            HostObjAttributes e = type as HostObjAttributes;

            var layout = e.GetCompoundStructure();
            if (null == layout) return 0;

            double depth = 0;
            var lys = layout.GetLayers();

            int firstCoreLayerIndex = layout.GetLastCoreLayerIndex();
            for (int outerIndex = firstCoreLayerIndex + 1; outerIndex < lys.Count; outerIndex++)
            {
                CompoundStructureLayer layer = lys[outerIndex];
                depth += layer.Width;
            }
            return depth;
        }

        // 返回元素外表面的上表面集合，若是墙，则表示上墙面
        public static List<Face> GetTopFaces(Element elem, bool bColumnCap = false)
        {
            var faces = new List<Face>();
            try {
                // Host floors, roofs and ceilings use the API's top-face references resolved back
                // to geometry, and any reference that does not resolve to a Face is skipped.
                if ((elem is Floor) || (elem is RoofBase) || (elem is Ceiling))
                {
                    var faceList = HostObjectUtils.GetTopFaces(elem as HostObject);
                    foreach (var item in faceList)
                    {
                        var face = elem.GetGeometryObjectFromReference(item);
                        if (face is Face)
                        {
                            faces.Add(face as Face);
                        }
                    }
                }
                else
                {
                    var faceList = GetElementFaces(elem);

                    var planFaces = faceList.OfType<PlanarFace>().ToList();
                    // 必须是平面，并且上表面法线方向为(0, 0, 1)
                    planFaces = planFaces.Where(face => MathUtil.IsAlmostEqual(
                        MultiVersionFunctions.GetPlanceFaceNormal(face).Z, 1, 0.000001)).ToList();
                    // With bColumnCap, every upward face is returned whatever its height.
                    if (bColumnCap)
                    {
                        faces.AddRange(planFaces);
                        return faces;
                    }

                    // Otherwise all upward faces must lie at the first face's origin height within
                    // 0.0001 ft, and a single face at another level returns the empty list.
                    // Example: faces at Z 3.0 and 3.00005 are both kept, while faces at 3.0 and
                    // 2.5 give none.
                    double maxHeight = 0;
                    int index = 0;

                    foreach (var item in planFaces)
                    {
                        if (index < 1)
                        {
                            maxHeight = item.Origin.Z;
                        }
                        if (Math.Abs(item.Origin.Z - maxHeight) > 0.0001)
                        {
                            return faces;
                        }

                        ++index;
                    }

                    faces.AddRange(planFaces);
                }
                
            } catch(Exception) {
                
            }
            // Exceptions while reading geometry are swallowed, so callers get whatever faces were
            // gathered so far, possibly none.
            return faces;
        }

        // 返回元素外表面的下表面集合，如果是墙，则表示下墙面
        public static List<Face> GetBottomFaces(Element elem, bool bColumnCap = false)
        {
            var faces = new List<Face>();
            try {
                // Takes the same host-object path as GetTopFaces, but with bottom-face references.
                if ((elem is Floor) || (elem is RoofBase) || (elem is Ceiling))
                {
                    var faceList = HostObjectUtils.GetBottomFaces(elem as HostObject);
                    foreach (var item in faceList)
                    {
                        var face = elem.GetGeometryObjectFromReference(item);
                        if (face is Face)
                        {
                            faces.Add(face as Face);
                        }
                    }
                }
                else
                {
                    var faceList = GetElementFaces(elem);
                    // Outside the column-cap case, one non-planar face anywhere on the element,
                    // such as a curved side, makes the result empty.
                    if (!bColumnCap)
                    {
                        foreach (var item in faceList)
                        {
                            if (!(item is PlanarFace))
                                return faces;
                        }
                    }

                    var planFaces = faceList.OfType<PlanarFace>().ToList();
                    // 必须是平面，并且下表面法线方向为(0, 0, -1)
                    planFaces = planFaces.Where(face => MathUtil.IsAlmostEqual(
                        MultiVersionFunctions.GetPlanceFaceNormal(face).Z, -1, 0.000001)).ToList();
                    // Column-cap callers get every downward face; for others, the same
                    // single-level check as in GetTopFaces applies.
                    if (bColumnCap)
                    {
                        faces.AddRange(planFaces);
                        return faces;
                    }

                    double maxHeight = 0;
                    int index = 0;

                    foreach (var item in planFaces)
                    {
                        if (index < 1)
                        {
                            maxHeight = item.Origin.Z;
                        }
                        if (Math.Abs(item.Origin.Z - maxHeight) > 0.0001)
                        {
                            return faces;
                        }
                        ++index;
                    }
                    faces.AddRange(planFaces);
                }

            } catch(Exception) {

            }
            return faces;
        }

        // 返回元素的所有表面的集合
        public static List<Face> GetElementFaces(Element elem)
        {
            // Only solids contribute faces; the meshes collected alongside them are not used.
            List<Solid> geoSolids = new List<Solid>();
            List<Mesh> geoMeshes = new List<Mesh>();
            GeometryUtil.GetSolidsAndMeshs(elem, ref geoSolids, ref geoMeshes);
            List<Face> faceList = geoSolids.SelectMany(solid => solid.Faces.Cast<Face>(), (Solid solid, Face face) => face).ToList();
            return faceList;
        }

        /// <summary>
        /// Tries each source in turn until one yields a Material: the first core layer of the host
        /// type's compound structure, the family instance's structural material, the first
        /// non-paint material id, a named parameter on the family symbol, and, for one category id,
        /// the type's structural material parameter. Returns the material name, or an empty string
        /// when every source fails.
        /// </summary>
        public static string GetMaterial(Element element)
        {
            var curDoc = element.Document;

            FamilyInstance familyInstance = element as FamilyInstance;
            // When the element's type is not a host type, this cast yields null and the
            // compound-structure source is skipped.
            HostObjAttributes hostObjAttributes = curDoc.GetElement(element.GetTypeId()) as HostObjAttributes;
            Material mat = null;
            if (hostObjAttributes != null)
            {
                // 目前是暂时取构造层第一个索引材质
                CompoundStructure structure = hostObjAttributes.GetCompoundStructure();
                if (structure != null)
                {
                    var index = structure.GetFirstCoreLayerIndex();
                    ElementId materialId = structure.GetMaterialId(index);
                    mat = curDoc.GetElement(materialId) as Material;   
                }
            }
            if (mat == null && familyInstance != null)
            {
                mat = curDoc.GetElement(familyInstance.StructuralMaterialId) as Material;
            }
            // 如果第一次没有，尝试第二次
            if (mat == null)
            {
                // GetMaterialIds(false) leaves out paint materials. Only the first id in the
                // collection is tried, and if it resolves to no Material the later sources are
                // used.
                if (element.GetMaterialIds(false) != null)
                {
                    foreach (var materialId in element.GetMaterialIds(false))
                    {
                        mat = curDoc.GetElement(materialId) as Material;
                        break;
                    }                    
                }
            }
            if (mat == null)
            {
                if (element is FamilyInstance)
                {
                    var curFamilyInstance = element as FamilyInstance;
                    if (curFamilyInstance != null)
                    {
                        var symbol = curFamilyInstance.Symbol;
                        if (symbol != null)
                        {
                            var curParameter = MultiVersionFunctions.GetElementParameter(symbol, "材质");
                            if (curParameter != null)
                            {
                                mat = curDoc.GetElement(curParameter.AsElementId()) as Material;
                            }
                        }
                    }
                }
            }
            if (mat == null)
            {
                // The category is matched by its integer id, and only that category reaches the
                // type's structural material parameter.
                if (element.Category.Id.IntegerValue == -2000180)
                {
                    ElementType type = curDoc.GetElement(element.GetTypeId()) as ElementType;
                    if (type != null)
                    {
                        var para = type.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
                        if (para != null)
                            mat = curDoc.GetElement(para.AsElementId()) as Material;
                    }
                }
            }
            if (mat == null)
            {
                return "";
            }
            return mat.Name;
        }

        /// <summary>
        /// True only when the finish is strictly thicker than refValue. For the wall face type, the
        /// wall type's width, converted by UnitConverter to its length unit, is compared. For the
        /// ground face type, the millimetre value from GetThickness is compared. Any other type, a
        /// non-wall element or a missing width gives false.
        /// </summary>
        private static bool IsFaceSpecialOperate(Element element, string normerixType, double refValue)
        {
            bool bFind = false;
            if (normerixType.CompareTo(WallFaceName) == 0)
            {
                var curWall = element as Wall;
                if (curWall != null)
                {
                    WallType wallType = curWall.WallType;
                    if (wallType != null)
                    {
                        Parameter para = wallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
                        if (para != null)
                        {
                            double data = UnitConverter.CovertFromAPI(para.AsDouble(), UnitConverter.LengthUnit);
                            if (data > refValue)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else if (normerixType.CompareTo(GroundFaceName) == 0)
            {
                double getValue = GetThickness(element, false);
                if (getValue > refValue)
                {
                    return true;
                }
            }
            return bFind;
        }

        /// <summary>
        /// Uses an ordinal, case-sensitive substring test against each keyword; an empty name or an
        /// empty keyword set gives false, while an empty keyword string would match any non-empty
        /// name.
        /// </summary>
        private static bool IsContainKeyword(string name, HashSet<string> keyWords)
        {
            bool bFind = false;
            if (string.IsNullOrEmpty(name) || keyWords.Count == 0)
            {
                return false;
            }
            foreach (var keyWord in keyWords)
            {
                if (name.Contains(keyWord))
                {
                    return true;
                }
            }
            return bFind;
        }

        /// <summary>
        /// Merges every KeywordConfig from all lists in KeywordTableGTJ, with duplicates removed by
        /// KeywordConfigComparer, and splits their keywords into one set for DefaultWallType and
        /// one for DefaultBrickWallType. The symbol name, family name and material are tested
        /// against the first set before any test against the second, so a name matching both sets
        /// yields DefaultWallType. When nothing matches, the result is DefaultBrickWallType.
        /// </summary>
        private static string GetSpecialWallType(Element element, string symbolName, string familyName)
        {
            string specialWallType = "";
            // The material name comes from GetMaterial's fallback chain, and an empty name never
            // matches a keyword.
            string material = GetMaterial(element);
            HashSet<string> keywordsYjq = new HashSet<string>();
            HashSet<string> keywordsSty = new HashSet<string>();
            HashSet<KeywordConfig> keywordConfigs = new HashSet<KeywordConfig>(KeywordConfigComparer.Comparer);
            foreach (var item in RevitModel.Current().KeywordTableGTJ)
            {
                foreach (var config in item.Value)
                {
                    keywordConfigs.Add(config);
                }
            }
            foreach (var keywordConfig in keywordConfigs)
            {
                if (keywordConfig.NORMERIXType.CompareTo(DefaultWallType) == 0)
                {
                    keywordsYjq.UnionWith(keywordConfig.Keywords);
                }
                else if (keywordConfig.NORMERIXType.CompareTo(DefaultBrickWallType) == 0)
                {
                    keywordsSty.UnionWith(keywordConfig.Keywords);
                }
            }
            bool bContain = false;

            bContain = IsContainKeyword(symbolName, keywordsYjq);
            if (bContain)
                return DefaultWallType;
            bContain = IsContainKeyword(familyName, keywordsYjq);
            if (bContain)
                return DefaultWallType;
            bContain = IsContainKeyword(material, keywordsYjq);
            if (bContain)
                return DefaultWallType;

            bContain = IsContainKeyword(symbolName, keywordsSty);
            if (bContain)
                return DefaultBrickWallType;
            bContain = IsContainKeyword(familyName, keywordsSty);
            if (bContain)
                return DefaultBrickWallType;
            bContain = IsContainKeyword(material, keywordsSty);
            if (bContain)
                return DefaultBrickWallType;

            // 都没有命中，使用上次找到的gldType，否则使用默认类型
            if (specialWallType.Length < 1)
                return DefaultBrickWallType;

            return specialWallType;
        }

        /// <summary>
        /// Re-classifies a face finish thicker than the configured reference as a wall or slab
        /// type; thinner finishes keep normerixType unchanged.
        /// </summary>
        public static void ReAssignNormerixType(Element curEle, string symbolName, string familyName, ref string normerixType)
        {
            // A wall finish is compared with WallRefValue and, when thicker, replaced by the
            // keyword-based choice of DefaultWallType or DefaultBrickWallType.
            if (normerixType.CompareTo(WallFaceName) == 0)
            {
                bool bIsSpecialOp = IsFaceSpecialOperate(curEle, normerixType, RevitModel.Current().WallRefValue);
                if (bIsSpecialOp)
                {
                    normerixType = GetSpecialWallType(curEle, symbolName, familyName);
                }
            }
            else if (normerixType.CompareTo(GroundFaceName) == 0)
            {
                // A floor finish is compared with GroundRefValue through GetThickness, and a
                // thicker one always becomes DefaultGroundNormerixType; for example, 150 mm
                // against a reference of 120 is replaced. Values matching neither constant are
                // left unchanged.
                bool bIsSpecialOp = IsFaceSpecialOperate(curEle, normerixType, RevitModel.Current().GroundRefValue);
                if (bIsSpecialOp)
                {
                    normerixType = DefaultGroundNormerixType;
                }
            }
        }

        /// <summary>
        /// These constants are matched with CompareTo, a culture-sensitive comparison, against
        /// normerixType and each KeywordConfig.NORMERIXType.
        /// </summary>
        public const string WallFaceName = "墙面";
        public const string DefaultWallType = "剪力墙";
        public const string DefaultBrickWallType = "砌体墙";
        public const string GroundFaceName = "楼地面";
        public const string DefaultGroundNormerixType = "有梁板";
    }
}
