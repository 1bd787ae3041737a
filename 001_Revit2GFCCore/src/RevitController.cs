/*
 * Loads a Revit document and its linked models into per-document RevitData sets, gives each
 * element type a GLD type, and answers later queries about those sets. Start is the entry point.
 * It saves the previous document's GLD types and clears the shared RevitModel and FloorModel
 * singletons. It then reads configuration and builds one RevitData for the host (ID -1), plus one
 * per loaded link for the GQI and GMP products, before reapplying tables kept in the document's
 * storage. BuildRevitData fills each set's category, family, symbol and GLD type tables, and
 * BuildGQIRelationShip then regroups GQI fittings under the category of a connected curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit2GFCModel;
using Revit2GFCModel.Floor;
using RevitGeometryUtil;
using Revit2GFCCore.ElementTransformation;

namespace Revit2GFCCore
{
    /// <summary>
    /// All members are static and work on the RevitModel.Current() and FloorModel.Current()
    /// singletons, so Start must have run before the lookup methods return anything.
    /// </summary>
    public class RevitController
    {
        //数据初始化
        public static void Restart()
        {
            // Restart reuses the document of the last Start; with no document set it throws
            // instead of rebuilding from nothing.
            if (RevitModel.Current().CurDocument == null)
            {
                throw new Exception("RevitController" + "重启失败");
            }
            // save keeps its default of true, so the GLD types of the data being replaced are
            // written back before the rebuild.
            Start(RevitModel.Current().CurDocument);

        }

        private static void ReadCurDataGldType(Autodesk.Revit.DB.Document doc, RevitData curData)
        {
            try
            {               
                // The stored table is always read from the host document; one table holds entries
                // for every set keyed by UniqueID, which is -1 for the host and the link
                // instance's element id for a link.
                IDictionary<int, Dictionary<FamilyTag, string>> GldTypeData = StoragerManager.GetInstance(doc).GetGLDTypeTable();
                if (GldTypeData != null)
                {

                    foreach (KeyValuePair<int, Dictionary<FamilyTag, string>> item in GldTypeData)
                    {
                        if (item.Key == curData.UniqueID)
                        {
                            // The storage table is replaced rather than merged, so only entries
                            // saved for this set remain; if no entry matches, or the read throws,
                            // the table is left as it was.
                            curData.GLDTypeTableStorage.Clear();
                            foreach (KeyValuePair<FamilyTag, string> kvp in item.Value)
                            {
                                curData.GLDTypeTableStorage[kvp.Key] = kvp.Value;
                            }
                            break;
                        }

                    }
                }
            }
            catch (Exception e)
            {

            }

        }

        /// <summary>
        /// Works in a fixed order: save old GLD types, reset models, read configuration, set
        /// CurDocument, build the host set, then the link sets, then floors, then restore stored
        /// tables. Restoring must come after building, because each stored table is attached by
        /// looking its set up by ID.
        /// </summary>
        public static void Start(Autodesk.Revit.DB.Document doc, bool save = true)
        {
            //如果初始化成功，在初始化之前对之前的构件的GldType进行保存
            if (RevitModel.Current().RevitDataCollection.Count > 0 & save)
            {
                // The earlier document may have been closed, so it is written to only while it is
                // still a valid object; the write goes to that earlier document, not to doc.
                if (RevitModel.Current().CurDocument != null && RevitModel.Current().CurDocument.IsValidObject)
                {
                    StoragerManager.GetInstance(RevitModel.Current().CurDocument).SetGLDTypeTable();
                }

            }

            // Both singletons are emptied here, so anything read from them before this point
            // describes the previous document.
            RevitModel.Current().Clear();
            FloorModel.Current().Resert();

            //读取配置文件

            ConfigUtil.ReadConfig("");
            ConfigUtil.ReadKeywords("");
            // GQI reads its own category list; every other product name, known or not, falls back
            // to the GMP list.
            switch (RevitModel.Current().ProductName)
            {
                case "GQI":
                    ConfigUtil.ReadGQIElementCategory("");
                    break;
                case "GGJ":
                case "GCL":
                case "GMP":
                default:
                    ConfigUtil.ReadGMPElementCategory("");
                    break;
            }

            // CurDocument must be set now, because the storage reads further down and
            // GetDocLinkIds go through it.
            RevitModel.Current().CurDocument = doc;

            //首先读取首集的构件，如果存在链接文档，则读取链接文档中的构件 
            IList<Element> elements = CollectElements(RevitModel.Current().Categories, doc);
            RevitData curData = new RevitData(-1);//基础Revit文档的ID为-1
            curData.UniqueID = -1;
            // The stored GLD types must be loaded before BuildRevitData, which prefers them over
            // fresh keyword results for products other than GQI.
            ReadCurDataGldType(doc, curData);
            curData.Document = doc;
            curData.Elements.AddRange(elements);
            // Host elements are already in host coordinates, so the identity transform leaves
            // their positions and level elevations unchanged.
            curData.Transform = new Autodesk.Revit.DB.Transform(Autodesk.Revit.DB.Transform.Identity);
            curData.VData.FilterData(doc);

            // A stored value of zero or less counts as unset and keeps the current wall reference
            // value; the floor value below follows the same rule.
            double refValue = StoragerManager.GetInstance(doc).GetWallFaceSetVal();
            if (refValue > 0)
            {
                RevitModel.Current().WallRefValue = refValue;
            }
            refValue = StoragerManager.GetInstance(doc).GetFloorFaceSetVal();
            if (refValue > 0)
            {
                RevitModel.Current().GroundRefValue = refValue;
            }


            //处理基础Revit文档
            BuildRevitData(elements, ref curData);
            RevitModel.Current().RevitDataCollection.Add(curData);

            // Links are read only for GQI and GMP, compared without case, so "gmp" also qualifies;
            // for GGJ and GCL only the host set is built.
            if (string.Compare(RevitModel.Current().ProductName, "GQI", true) == 0 || string.Compare(RevitModel.Current().ProductName, "GMP", true) == 0)
            {
                List<RevitLinkInstance> linkDocs = new List<RevitLinkInstance>();
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>();

                linkDocs.AddRange(collector.OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>());

                foreach (RevitLinkInstance linkDoc in linkDocs)
                {
                    // A link that is not loaded returns no document and is skipped, so its ID gets
                    // no set and stored tables for it are dropped later.
                    if (linkDoc.GetLinkDocument() == null)
                        continue;
                    elements = CollectElements(RevitModel.Current().Categories, linkDoc.GetLinkDocument());
                    curData = new RevitData(-1);
                    // The link instance's element id becomes the set's key, matching the keys in
                    // the stored GLD type, visibility, floor and conversion tables.
                    curData.UniqueID = linkDoc.Id.IntegerValue;
                    curData.Document = linkDoc.GetLinkDocument();
                    ReadCurDataGldType(doc, curData);
                    if (elements != null)
                    {
                        curData.Elements.AddRange(elements);
                    }
                    // The link transform maps the linked model into host coordinates;
                    // BuildRevitData adds its Z offset to level elevations, and the parent lookups
                    // use it to compare positions.
                    curData.Transform = linkDoc.GetTransform();
                    BuildRevitData(elements, ref curData);
                    RevitModel.Current().RevitDataCollection.Add(curData);
                }
            }
            // Index 0 becomes the current data; the host set is the first set this method adds.
            RevitModel.Current().CurRevitData = RevitModel.Current().RevitDataCollection[0];
            // BuildRFloor gets the link IDs taken from the project settings, BuildGFloor runs
            // after it, and the floor manager is then initialised with the resulting GFloors.
            FloorModel.Current().BuildRFloor(GetDocLinkIds());
            FloorModel.Current().BuildGFloor();
            //初始化分楼层楼板管理器
            RevitExport.GMP.GFloorManager.Instance().init(FloorModel.Current().GFloors);

            //重新设置可见性表

            IDictionary<int, Dictionary<FamilyTag, int>> symbolvisibletable = StoragerManager.GetInstance(doc).GetSymbolVisibleTable();
            // Each stored visibility table replaces the table of the set with the same ID; IDs
            // with no loaded set are ignored.
            if (symbolvisibletable != null)
            {

                foreach (KeyValuePair<int, Dictionary<FamilyTag, int>> item in symbolvisibletable)
                {
                    RevitData revitData = RevitModel.FindRevtiDataById(item.Key);
                    if (revitData != null)
                    {
                        revitData.VData.SymbolVisibleTable = item.Value;
                    }
                }
            }
            IDictionary<int, Dictionary<GFloor, int>> floorvisibletable = StoragerManager.GetInstance(doc).GetFloorVisibleTable();
            if (floorvisibletable != null)
            {
                foreach (KeyValuePair<int, Dictionary<GFloor, int>> item in floorvisibletable)
                {
                    RevitData revitData = RevitModel.FindRevtiDataById(item.Key);
                    if (revitData != null)
                    {
                        revitData.VData.FloorVisibleTable = item.Value;
                    }

                }
            }

            //重置楼层和部分构件的附属关系

            var floorBelongTable = StoragerManager.GetInstance(RevitModel.Current().CurDocument).GetFloorBelongData();
            // Floor-belonging data is read through CurDocument, which is doc at this point, and
            // attached by set ID in the same way.
            if (floorBelongTable != null)
            {
                foreach (var item in floorBelongTable)
                {
                    RevitData revitData = RevitModel.FindRevtiDataById(item.Key);
                    if (revitData != null)
                    {
                        revitData.FloorBelongTable = item.Value;
                    }

                }
            }

            // RFloors is sorted only after every floor step above has run.
            FloorModel.Current().RFloors.Sort(RFloor.OrderByBigger);
            // For GQI the conversion data built by BuildRevitData is kept. For every other product
            // it comes only from storage, because BuildRevitData never runs the transformator for
            // them. Any exception here leaves the sets as built.
            try
            {
                //重置构件转换表

                switch (RevitModel.Current().ProductName)
                {
                    case "GQI":
                        break;
                    case "GMP":
                    case "GCL":
                    case "GGJ":
                    default:
                        var elementTransTable = StoragerManager.GetInstance(RevitModel.Current().CurDocument).GetElementTransData();
                        if (elementTransTable == null)
                            break;
                        foreach (var item in elementTransTable)
                        {
                            RevitData revitData = RevitModel.FindRevtiDataById(item.Key);
                            if (revitData != null)
                            {
                                revitData.ElementTransData = item.Value;
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {

            }

            // Runs last, so it sees the conversion data restored above; it returns at once for
            // products other than GQI.
            BuildGQIRelationShip();

        }

        //重建GQI关系
        public static void BuildGQIRelationShip()
        {
            // This comparison is exact and case-sensitive, unlike the GQI check in Start.
            if (RevitModel.Current().ProductName != "GQI")
                return;
            foreach (RevitData data in RevitModel.Current().RevitDataCollection)
            {
                // Maps each fitting-like element to one connected curve, per data set, with
                // elements compared by ElementComparer.
                Dictionary<Element, Element> VENTdcToDct = new Dictionary<Element, Element>(ElementComparer.Comparer);
                foreach (KeyValuePair<FamilyTag, HashSet<Element>> item in data.SymbolTable)
                {
                    FamilyTag symTag = item.Key;
                    HashSet<Element> elements = item.Value;
                    // Symbols without conversion data are skipped, since their GLD type cannot be
                    // read.
                    if (!data.ElementTransData.ContainsKey(symTag))
                        continue;
                    foreach (Element element in elements)
                    {
                        string type = data.ElementTransData[symTag].GldType;
                        string gldType = ElementTransformator.GetSimpleGldTypeName(type);
                        // Only elements whose simplified GLD type is in NoProfessionElements are
                        // regrouped; every other element keeps its tag.
                        if (!ElementTransformation.ElementTransformator.NoProfessionElements.Contains(gldType))
                            continue;
                        HashSet<MEPCurve> connectedEdos = new HashSet<MEPCurve>(ElementComparer.Comparer);
                        HashSet<FamilyInstance> houstingInstances = new HashSet<FamilyInstance>(ElementComparer.Comparer);
                        HashSet<FamilyInstance> belongFloor = new HashSet<FamilyInstance>(ElementComparer.Comparer);

                        // Connector links are tried first, and the body intersection test is the
                        // fallback when no curve was found. An element with neither gets no entry,
                        // and when several curves are found, the first the set yields is used.
                        EdoCommonOperation.GetConnectedEdoByConnector(data, element, ref connectedEdos, ref houstingInstances, ref belongFloor);
                        //VENT_得到管件的连接管段

                        if (connectedEdos.Count == 0)//如果构件连接关系构件失败，则分析体积的关系
                        {
                            EdoCommonOperation.GetConnectedEdoByBodyIntersect(data, element, ref connectedEdos,ref belongFloor);
                        }

                        //将管件的连接管段加入VENT_dcToDctList
                        if(connectedEdos.Count>0)
                        VENTdcToDct[element] = connectedEdos.First();
                    }
                }

                // The new tag keeps the element's own type name and ID but takes the GLD category
                // of the connected curve's type. For example, two elbows of type ID 101 joined to
                // curves whose conversion data gives category C both land under the tag (name,
                // 101, C).
                Dictionary<FamilyTag, HashSet<Element>> newTable = new Dictionary<FamilyTag, HashSet<Element>>(FamilyTagComparer.Comparer);
                foreach (KeyValuePair<Element, Element> item in VENTdcToDct)
                {
                    Element dct = item.Value;
                    FamilyTag temp = RevitModel.ElementType(item.Key);
                    FamilyTag dctKey = RevitModel.ElementType(dct);
                    string GLDType = string.Empty;
                    if (data.GLDTypeTable.ContainsKey(temp))
                        GLDType = data.GLDTypeTable[temp];
                    if (dct == null)
                        continue;

                    // If the curve's type has no conversion data, the element is left out of
                    // newTable and keeps its old grouping.
                    if (!data.ElementTransData.ContainsKey(dctKey))
                    { continue; }
                    ElementTransInfo elementInfo = data.ElementTransData[dctKey];
                    FamilyTag newTag = new FamilyTag(temp.Name, temp.ID, elementInfo.GldCategory);
                    if (newTable.ContainsKey(newTag))
                    {
                        newTable[newTag].Add(item.Key);
                    }
                    else
                    {
                        HashSet<Element> set = new HashSet<Element>(ElementComparer.Comparer);
                        set.Add(item.Key);
                        newTable.Add(newTag, set);
                    }

                }

                //VENT_使用新的名称，替换FamilyTypeName
                data.Update(newTable);
            }

        }


        /// <summary>
        /// 根据楼层过滤构件
        /// </summary>
        public static IList<Element> FilterElementsByFloor(RevitData data)
        {
            // Keeps only the selected elements whose bounding box FloorManger accepts for this
            // set's levels; SelectElement is edited in place, and that same list is returned.
            FloorManger floorManager = new FloorManger(data.Levels);
            IList<Element> tempelements = new List<Element>();
            foreach (Element element in data.SelectElement)
            {
                if (floorManager.CanExportByBoundingBox(element))
                    tempelements.Add(element);
            }
            // Matches are collected first and copied back afterwards, because SelectElement is
            // being enumerated above.
            data.SelectElement.Clear();
            data.SelectElement.AddRange(tempelements);
            return data.SelectElement;
        }

        /// <summary>
        /// 获取类目下可以被定义的GLDType集合
        /// 与additonal无关
        /// </summary>
        /// <param name="category"></param>
        /// <param name="symbol"></param>
        /// <param name="curData"></param>
        /// <returns></returns>
        public static HashSet<string> GetCanBeGLDType(string category, FamilyTag symbol, RevitData curData)
        {
            // values stays null when the symbol has no additional names, so the keyword lookup
            // then works from the category alone; otherwise it also gets the stored additional
            // names.
            string[] values = null;
            if (curData.AdditionalTable.ContainsKey(symbol))
            {
                values = curData.AdditionalTable[symbol].ToArray<string>();
            }
            return KeywordUtil.GetGLDTypeByCategory(category, values);
        }

        /// <summary>
        /// 收集对应类目的构件
        /// </summary>
        /// <param name="categories"></param>
        /// <param name="doc"></param>
        public static IList<Element> CollectElements(IList<BuiltInCategory> categories, Document doc)
        {
            // A null document gives null rather than an empty list; Start checks for this only on
            // the link path.
            if (doc == null)
                return null;

            FilteredElementCollector collector = new FilteredElementCollector(doc);

            IList<ElementFilter> fliters = new List<ElementFilter>();
            foreach (BuiltInCategory category in categories)
            {
                // One filter per requested category, combined with OR, so an element of any listed
                // category passes.
                fliters.Add(new ElementCategoryFilter(category));
            }
            LogicalOrFilter CategoryFilter = new LogicalOrFilter(fliters);

            List<Element> Filerelements = new List<Element>();

            // Only instances are taken; element types of the same categories are excluded.
            Filerelements.AddRange(collector.WherePasses(CategoryFilter).WhereElementIsNotElementType().ToElements());

            //add import instances
            FilteredElementCollector importcollector = new FilteredElementCollector(doc);

            // Import instances are added whatever their category, except those with no category or
            // whose category name contains ".dwg".
            Filerelements.AddRange(importcollector.OfClass(typeof(ImportInstance)).ToElements().Where(elem => elem.Category != null && !elem.Category.Name.Contains(".dwg")));

            return Filerelements;
        }

        /// <summary>
        /// 根据GldType过滤构件
        /// </summary>
        /// <param name="gldType"></param>
        /// <param name="data"></param>
        public static List<Element> FilterElementByGLDType(string gldType, RevitData data)
        {

            List<Element> elements = new List<Element>();
            IList<FamilyTag> symbols = new List<FamilyTag>();
            // GLD types are compared without case, so "Wall" and "WALL" select the same symbols.
            foreach (KeyValuePair<FamilyTag, string> item in data.GLDTypeTable)
            {
                if (string.Compare(gldType, item.Value, true) == 0)
                {
                    symbols.Add(item.Key);
                }
            }
            foreach (FamilyTag symbol in symbols)
            {
                // A symbol that is in the GLD type table but not in the symbol table adds no
                // elements.
                if (data.SymbolTable.ContainsKey(symbol))
                {
                    elements.AddRange(data.SymbolTable[symbol]);
                }
            }
            return elements;
        }

        /// <summary>
        /// 获取指定Element的gldType
        /// </summary>
        /// <param name="element"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetGLDType(Element element, RevitData data)
        {
            // A fitting regrouped under its curve's GLD category is held under that group's tag.
            FamilyTag tag = ElementTransUtility.GetFamilyTag(data, element) ?? ElementType(element);
            // A tag with no entry gives an empty string rather than null.
            if (data.GLDTypeTable.ContainsKey(tag))
            {
                return data.GLDTypeTable[tag];
            }

            return "";
        }

        public static Element GetFamilyTypeElement(int categoryId, int familyTypeID, RevitData revitData)
        {
            // Returns the first element of the category whose type tag ID equals familyTypeID, or
            // null if none match.
            Element resultElem = null;
            FilteredElementCollector collector = new FilteredElementCollector(revitData.Document);
            //只获取Category属性等于categoryId的Element
            collector.WherePasses(new ElementCategoryFilter((BuiltInCategory)categoryId));
            IList<Element> listElem = collector.ToElements();
            foreach (Element elem in listElem)
            {
                FamilyTag familyInfo = ElementType(elem);
                if (familyInfo.ID == familyTypeID)
                {
                    resultElem = elem;
                    break;
                }
            }
            return resultElem;
        }

        /// <summary>
        /// 获取指定ElementId的gldType
        /// </summary>
        /// <param name="elementId"></param>
        /// <param name="data"></param>
        public static string GetGLDType(ElementId elementId, RevitData data)
        {
            // An id not found in this set's document gives an empty string, the same as an element
            // with no GLD type.
            Element element = data.Document.GetElement(elementId);
            if (element == null)
                return "";
            return GetGLDType(element, data);
        }

        /// <summary>
        /// 根据关键字更新UpdateGLDType
        /// </summary>
        public static void UpdateGLDType()
        {
            //获取当前所有项目表GLDType的值
            ConfigUtil.ReadKeywords("");
            // Keywords are reread first, so each symbol's GLD type is recomputed from the current
            // keyword file; unlike BuildRevitData, this also overwrites types that came from
            // storage.
            foreach (RevitData data in RevitModel.Current().RevitDataCollection)
            {
                foreach (KeyValuePair<FamilyTag, HashSet<Element>> item in data.SymbolTable)
                {

                    //修改为新的关键字后，在输出时将会以最新的GldType为基础
                    Element element = item.Value.ElementAt(0);
                    // The first element of each symbol stands for the whole group, since every
                    // element in one set shares the same type tag.
                    if (element is ImportInstance)
                    {
                        // Import instances get the fixed custom-point type without a keyword
                        // lookup.
                        data.GLDTypeTable[item.Key] = "自定义点";
                    }
                    else
                    {
                        FamilyTag familyTag = Family(element);
                        FamilyTag categoryTag = Category(element);
                        HashSet<string> additionals = new HashSet<string>();
                        if (data.AdditionalTable.ContainsKey(item.Key))
                            additionals = data.AdditionalTable[item.Key];


                        // The lookup uses category, family and type names plus the additional
                        // names, and ReAssignNormerixType may then change the result based on this
                        // element.
                        string gldType = KeywordUtil.GetGLDType(categoryTag.Name, familyTag.Name, item.Key.Name, additionals.ToArray<string>());
                        ElementTransUtility.ReAssignNormerixType(element, item.Key.Name, familyTag.Name, ref gldType);
                        data.GLDTypeTable[item.Key] = gldType;
                    }
                }
            }
        }

        /// <summary>
        /// 生成段落数据
        /// </summary>
        public static bool BuildRevitData(IList<Element> elements, ref RevitData revitData)
        {

            if (revitData == null) revitData = new RevitData(-1);

            // Levels come from the set's own document and are appended to Levels, so each call
            // adds that document's levels again.
            FilteredElementCollector levelCollector = new FilteredElementCollector(revitData.Document);
            IEnumerable<Level> levels = levelCollector.OfClass(typeof(Level)).OfType<Level>();
            //楼层数据
            foreach (Level level in levels)
            {
                RFloor rFloor = new RFloor();
                rFloor.Id = level.Id.IntegerValue;
                rFloor.Name = level.Name;
                string IsBuildLevel = level.get_Parameter(BuiltInParameter.LEVEL_IS_BUILDING_STORY).AsValueString();
                string IsStructureLevel = level.get_Parameter(BuiltInParameter.LEVEL_IS_STRUCTURAL).AsValueString();
                // The flags compare the parameter's display text, so only the English "Yes" or its
                // Chinese counterpart counts as true; other interface languages give false.
                rFloor.IsBuildLevel = (IsBuildLevel == "Yes" || IsBuildLevel == "是");
                rFloor.IsStructureLevel = (IsStructureLevel == "Yes" || IsStructureLevel == "是");

                if (revitData.Document.IsLinked)
                {
                    // Linked levels get the document name appended, e.g. "Level 1-Tower", so they
                    // stay distinct from host levels.
                    rFloor.Name = level.Name + "-" + GetDocName(revitData.Document);
                }

                //获得楼层的高程
                rFloor.Elevation = level.Elevation + revitData.Transform.Origin.Z;
                // The elevation above adds the set's Z offset: a level at 3.0 in a link placed
                // 10.0 higher is stored at 13.0, in host coordinates. Every new floor starts
                // unselected.
                rFloor.Selected = false;
                revitData.Levels.Add(rFloor);
            }

            //楼层排序
            revitData.Levels.Sort(RFloorComparer.SortComparer);

            // Levels are built even when elements is null; false only tells the caller that no
            // elements were processed.
            if (elements == null) return false;
            foreach (Element elem in elements)
            {
                FamilyTag categotyTag = Category(elem);
                FamilyTag familyTag = Family(elem);
                FamilyTag symbolTag = ElementType(elem);
                // An element missing any of the three tags is left out of every table.
                if (categotyTag == null || familyTag == null || symbolTag == null)
                    continue;
                //CategoryTable
                if (revitData.CategoryTable.ContainsKey(categotyTag))
                {
                    HashSet<FamilyTag> familys = revitData.CategoryTable[categotyTag];
                    familys.Add(familyTag);
                }
                else
                {
                    HashSet<FamilyTag> familyNames = new HashSet<FamilyTag>(FamilyTagComparer.Comparer);
                    familyNames.Add(familyTag);
                    revitData.CategoryTable.Add(categotyTag, familyNames);
                }


                //AdditionalTable
                HashSet<string> additionalNames = FilterAdditional(elem);

                //FamilyTable
                if (revitData.FamilyTable.ContainsKey(familyTag))
                {
                    HashSet<FamilyTag> symbols = revitData.FamilyTable[familyTag];
                    symbols.Add(symbolTag);
                }
                else
                {
                    HashSet<FamilyTag> symbolNames = new HashSet<FamilyTag>(FamilyTagComparer.Comparer);
                    symbolNames.Add(symbolTag);
                    revitData.FamilyTable.Add(familyTag, symbolNames);
                }


                //SymbolTable
                if (revitData.SymbolTable.ContainsKey(symbolTag))
                {
                    HashSet<Element> elementArr = revitData.SymbolTable[symbolTag];
                    elementArr.Add(elem);
                }
                else
                {
                    HashSet<Element> elementArr = new HashSet<Element>(ElementComparer.Comparer);
                    elementArr.Add(elem);
                    revitData.SymbolTable.Add(symbolTag, elementArr);
                }

                if (additionalNames.Count > 0)
                {
                    if (revitData.AdditionalTable.ContainsKey(symbolTag))
                    {
                        // When the symbol already has additional names, the new ones are merged in
                        // and additionalNames then refers to the stored set. The keyword lookup
                        // below therefore sees every name gathered for that symbol so far.
                        revitData.AdditionalTable[symbolTag].UnionWith(additionalNames);
                        additionalNames = revitData.AdditionalTable[symbolTag];
                    }
                    else
                    {
                        revitData.AdditionalTable.Add(symbolTag, additionalNames);
                    }
                }


                //VENT-得到专业名称
                switch (RevitModel.Current().ProductName)
                {
                    // GQI uses the GLD type table only as a cache: a symbol already typed is
                    // skipped, and a new one goes on to the transformator below the switch.
                    case "GQI":
                        //gqi类型时仅仅使用GLDType列表缓存
                        if (!revitData.GLDTypeTable.ContainsKey(symbolTag))
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }

                    // Other products never reach the transformator. Each new symbol takes its
                    // stored GLD type if there is one, otherwise the keyword result, and a symbol
                    // already typed is skipped.
                    case "GMP":
                    case "GCL":
                    case "GGJ":
                    default:
                        //如果没有，则进行构件转换过程
                        if (!revitData.GLDTypeTable.ContainsKey(symbolTag))
                        {
                            //存储表存在
                            if (revitData.GLDTypeTableStorage.ContainsKey(symbolTag))
                            {

                                // A stored type wins over the keyword result, so a type kept in
                                // storage survives a restart.
                                revitData.GLDTypeTable[symbolTag] = revitData.GLDTypeTableStorage[symbolTag];

                                continue;
                            }
                            else
                            {
                                string gldType = string.Empty;
                                if (elem is ImportInstance)
                                {
                                    gldType = "自定义点";
                                }
                                else
                                {
                                    // This is the same keyword path that UpdateGLDType uses.
                                    gldType = KeywordUtil.GetGLDType(categotyTag.Name, familyTag.Name, symbolTag.Name, additionalNames.ToArray());

                                    ElementTransUtility.ReAssignNormerixType(elem, symbolTag.Name, familyTag.Name, ref gldType);
                                }

                                revitData.GLDTypeTable[symbolTag] = gldType;
                                continue;
                            }

                        }

                        continue;
                }

                string GLDCategory = "";//VENT-GLD类型
                string GLDType = "";//VENT-GLD名称
                string OriginalMaterial = "";//VENT-原始材质

                if (elem is ImportInstance)
                {
                    GLDType = "自定义点";
                }
                else
                {
                    //VENT-构件类转换过程 
                    ElementTransformator tranformer = new ElementTransformator(revitData, elem);

                    // The transformator fills in the GLD category, GLD type and original material
                    // for this element.
                    tranformer.Transformation(ref GLDCategory, ref GLDType, ref OriginalMaterial);

                    ElementTransInfo transInfo = new ElementTransInfo();
                    transInfo.GldCategory = GLDCategory;
                    transInfo.GldType = GLDType;
                    transInfo.OriginalMaterial = OriginalMaterial;

                    // The transformator may report a different type tag, and results are then
                    // keyed by that tag. The original tag never enters the GLD type table, so the
                    // next element with it runs the transformator again.
                    if(symbolTag.ToString().CompareTo(tranformer.ElementTypeNameTag.ToString()) != 0)
                    {
                        symbolTag = tranformer.ElementTypeNameTag;
                    }   

                    revitData.ElementTransData[symbolTag] = transInfo;
                }

                // An empty stored type stays empty, so a type cleared earlier is not refilled by
                // the transformator; any other stored value is replaced by the new result.
                if (revitData.GLDTypeTableStorage.ContainsKey(symbolTag) && string.IsNullOrEmpty(revitData.GLDTypeTableStorage[symbolTag]))
                {
                    revitData.GLDTypeTable[symbolTag] = "";
                }
                else
                {
                    revitData.GLDTypeTable[symbolTag] = GLDType;
                }
            }
            // true means the element list was processed, whether or not any table entry was added.
            return true;
        }

        /// <summary>
        /// 过滤附属值
        /// </summary>
        public static HashSet<string> FilterAdditional(Element element)
        {
            // Returns an empty set for null or a family instance; any other element contributes
            // its family name as its only additional name.
            HashSet<string> relates = new HashSet<string>();
            if (element == null || element is FamilyInstance)
                return relates;
            relates.Add(RevitController.Family(element).Name);
            return relates;
        }
        /// <summary>
        /// 直接获取的Category
        /// </summary>
        public static FamilyTag Category(Element element)
        {
            // Delegates to RevitModel, as ElementType and Family below do; BuildRevitData treats a
            // null result from any of them as a missing tag.
            return RevitModel.Category(element);
        }
        /// <summary>
        /// 直接获取的ElementType
        /// </summary>
        public static FamilyTag ElementType(Element element)
        {
            return RevitModel.ElementType(element);
        }
        /// <summary>
        /// 直接获取的Family
        /// </summary>
        public static FamilyTag Family(Element element)
        {
            return RevitModel.Family(element);
        }

        /// <summary>
        /// 返回对象所在的Document
        /// </summary>
        /// <param name="listData"></param>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static RevitData GetRevitData(List<RevitData> listData, Element elem)
        {
            // Searches the sets in list order and returns the first whose document resolves the
            // element's UniqueId, or null if none does.
            RevitData curData = null;
            foreach (RevitData data in listData)
            {
                Element tempElem = data.Document.GetElement(elem.UniqueId);
                if (tempElem != null)
                {
                    curData = data;
                    break;
                }
            }
            return curData;
        }

        /// <summary>
        /// 返回对象所在的Document
        /// </summary>
        /// <param name="listData"></param>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static RevitData GetRevitData(List<RevitData> listData, string strUniqueId)
        {
            RevitData curData = null;
            foreach (RevitData data in listData)
            {
                // Same search as the element overload, but by a unique id string.
                Element tempElem = data.Document.GetElement(strUniqueId);
                if (tempElem != null)
                {
                    curData = data;
                    break;
                }
            }
            return curData;
        }

        /// <summary>
        /// 通过父构建的位置不同，返回对象所在的Document
        /// </summary>
        /// <param name="listData"></param>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static RevitData GetRevitDataByParent(List<RevitData> listData, Element parentElem, RevitData curData, string strUniqueId)
        {
            RevitData resultData = null;
            // Without a parent, the result is the first set whose document contains the id, as in
            // GetRevitData.
            if(parentElem == null)
            {
                foreach (RevitData data in listData)
                {
                    Element tempElem = data.Document.GetElement(strUniqueId);
                    if (tempElem != null)
                    {
                        resultData = data;
                        break;
                    }
                }
                return resultData;
            }

            // With a parent, several sets may contain the id, and the one whose copy lies nearest
            // the parent in host coordinates is chosen. For example, copies at distances 5 and 2
            // give the set at 2. On equal distances the earlier set is kept, since only a strictly
            // smaller distance replaces it.
            double maxDis = double.MaxValue;
            BoundingBoxXYZ boxPar = parentElem.get_BoundingBox(null);
            // The parent's box centre goes through the box's own transform and then through
            // curData's transform to reach host coordinates.
            XYZ ptParam = boxPar.Transform.OfPoint(GeometryUtil.MidPoint(boxPar.Max, boxPar.Min));
            ptParam = curData.Transform.OfPoint(ptParam);

            foreach (RevitData data in listData)
            {
                Element tempElem = data.Document.GetElement(strUniqueId);
                if (tempElem == null)
                    continue;
                BoundingBoxXYZ boxChild = tempElem.get_BoundingBox(null);
                XYZ ptChild = GeometryUtil.MidPoint(boxChild.Max, boxChild.Min);
                // The child's centre is moved into host coordinates through its set's transform
                // only.
                ptChild = data.Transform.OfPoint(ptChild);
                double tempmaxDis = ptChild.DistanceTo(ptParam);
                if (tempmaxDis < maxDis)
                {
                    resultData = data;
                    maxDis = tempmaxDis;
                }

            }

            return resultData;
        }

        /// <summary>
        /// 得到当前构建的依附构建
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="listData"></param>
        /// <returns></returns>
        public static List<Element> GetParentRelation(Element elem, List<RevitData> listData, string[] strParent)
        {
            // This empty list is what the method returns when anything in the search throws.
            List<Element> tempListBase = new List<Element>();

            try
            {
                //得到提取数据所在的Document
                RevitData curData = GetRevitData(listData, elem);

                //获取用作判断依附关系的构建
                List<Element> listParents = new List<Element>();
                // Parent candidates are all elements, across every set, whose GLD type is one of
                // strParent.
                foreach (RevitData data in listData)
                {
                    listParents.AddRange(data.FilterElementByGLDType_All(strParent));
                }

                //判断当前构建是否为Family,是否有Host
                List<Element> listResultParent = new List<Element>();
                if (elem is FamilyInstance)
                {
                    FamilyInstance instance = elem as FamilyInstance;
                    if (instance.Host != null)
                    {
                        // A hosted family instance whose host is not a level is decided by its
                        // host alone. The host is returned if it is a candidate, otherwise an
                        // empty list, and no spatial test runs.
                        if (!(instance.Host is Level))
                        {
                            if (listParents.Any(e => e.UniqueId == instance.Host.UniqueId))
                            {
                                listResultParent.Add(instance.Host);
                            }
                            return listResultParent;
                        }

                    }
                }

                //空间包含判断
                BoundingBoxXYZ box = elem.get_BoundingBox(null);
                // An element without a bounding box has no parents.
                if (box == null)
                    return new List<Element>();

                Dictionary<RevitData, BoundingBoxIsInsideFilter> insideFilters = new Dictionary<RevitData, BoundingBoxIsInsideFilter>();
                Dictionary<RevitData, BoundingBoxIntersectsFilter> intersectFilters = new Dictionary<RevitData, BoundingBoxIntersectsFilter>();
                // The element's box is moved into host coordinates, then back into each document's
                // own coordinates below; each time the box encloses all the turned corners.
                BoundingBoxXYZ hostBox = BoundingBoxUtils.CreateTransfom(box, curData.Transform);
                foreach (RevitData data in listData)
                {
                    BoundingBoxXYZ dataBox = BoundingBoxUtils.CreateTransfom(hostBox, data.Transform.Inverse);
                    Outline singleOutline = new Outline(dataBox.Min, dataBox.Max);
                    // A set whose moved outline is empty gets no filters, so none of its elements
                    // can be found.
                    if (singleOutline.IsEmpty) { continue; }
                    // Tolerances are in Revit's internal length unit, feet: 0.05 for lying inside
                    // the box and 0.1 for touching it.
                    insideFilters.Add(data, new BoundingBoxIsInsideFilter(singleOutline, 0.05));
                    intersectFilters.Add(data, new BoundingBoxIntersectsFilter(singleOutline, 0.1));
                }

                //VENT-获取用做判断依附关系的构件数据
                List<Element> listChildParents = new List<Element>();
                foreach (RevitData data in listData)
                {
                    //获取Parent构建的Id
                    List<ElementId> ids = listParents.Where(element => element.Document.Equals(data.Document)).Select<Element, ElementId>(element => element.Id).ToList<ElementId>();

                    // Each set has at most one filter of each kind, so these loops run zero or one
                    // time.
                    foreach (BoundingBoxIsInsideFilter filter in insideFilters.Where(f => f.Key == data).Select(f => f.Value))
                    {
                        // When this set holds no parent candidates, the search in it is skipped.
                        if (!ids.Any())
                            continue;
                        // The collector starts from the candidate ids, so only candidates are
                        // tested against the box.
                        FilteredElementCollector collector = new FilteredElementCollector(data.Document, ids).WherePasses(filter);
                        if (collector.Any())
                        {
                            listChildParents.AddRange(collector.ToElements());
                        }
                    }

                    foreach (BoundingBoxIntersectsFilter filter in intersectFilters.Where(f => f.Key == data).Select(f => f.Value))
                    {
                        if (!ids.Any())
                            continue;

                        FilteredElementCollector collector = new FilteredElementCollector(data.Document, ids).WherePasses(filter);
                        if (collector.Any())
                        {
                            listChildParents.AddRange(collector.ToElements());
                        }
                    }

                }

                //VENT-去除重复构件
                foreach (Element parentElem in listChildParents)
                {
                    // A parent found by both filters is kept once, matched by UniqueId.
                    if (listResultParent.All(e => e.UniqueId != parentElem.UniqueId))
                    {
                        listResultParent.Add(parentElem);
                    }

                }
                return listResultParent;
            }
            catch (Exception e)
            {

            }
            return tempListBase;
        }

        /// <summary>
        /// 返回doc的项目名称
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static string GetDocName(Autodesk.Revit.DB.Document doc)
        {
            // The title is used when present; otherwise the project name comes from the stored
            // project settings, which are loaded once and cached on RevitModel.
            string docName = doc.Title;
            if (string.IsNullOrEmpty(docName))
            {
                if (RevitModel.Current().ProjectInfoSettingTable == null || RevitModel.Current().ProjectInfoSettingTable.Count == 0)
                {
                    IDictionary<string, string> settingTable = StoragerManager.GetInstance(RevitModel.Current().CurDocument).GetProjectSetInfo();
                    if (settingTable != null)
                    {
                        RevitModel.Current().ProjectInfoSettingTable = settingTable;
                    }
                }
                IDictionary<string, string> infoTable = RevitModel.Current().ProjectInfoSettingTable;
                docName = RevitModel.Current().ProjectInfoSettingTable["ProjectName"];

            }

            // A ".rvt" anywhere in the name removes the last four characters, e.g. "Tower.rvt"
            // becomes "Tower".
            if (docName.Contains(".rvt"))
            {
                docName = docName.Substring(0, docName.Length - 4);
            }
            return docName;
        }

        /// <summary>
        /// 得到链接项目的ID
        /// </summary>
        /// <returns></returns>
        public static List<int> GetDocLinkIds()
        {
            List<int> tempId = new List<int>();
            try
            {
                // Project settings are loaded from storage only when none are cached yet, the same
                // way as in GetDocName.
                if (RevitModel.Current().ProjectInfoSettingTable == null || RevitModel.Current().ProjectInfoSettingTable.Count == 0)
                {
                    IDictionary<string, string> settingTable = StoragerManager.GetInstance(RevitModel.Current().CurDocument).GetProjectSetInfo();
                    if (settingTable != null)
                    {
                        RevitModel.Current().ProjectInfoSettingTable = settingTable;
                    }
                }

                IDictionary<string, string> infoTable = RevitModel.Current().ProjectInfoSettingTable;
                if (infoTable == null || infoTable.Count == 0)
                    return tempId;
                string strids = RevitModel.Current().ProjectInfoSettingTable["LinkIds"];
                if (!string.IsNullOrEmpty(strids))
                {
                    // The ids are comma-separated integers, e.g. "12,34" gives 12 and 34.
                    string[] ids = strids.Split(',');
                    foreach (string strid in ids)
                    {
                        tempId.Add(int.Parse(strid));
                    }
                }
                return tempId;

            }
            catch (Exception e)
            {
                // A failing parse or a missing LinkIds key ends here with the ids added so far, so
                // "12,x,34" gives only 12.
                return tempId;
            }

        }

    }
}
