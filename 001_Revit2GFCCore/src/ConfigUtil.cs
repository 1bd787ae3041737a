/*
 * Loads plug-in settings from files in the work path and user path into the shared RevitModel,
 * FloorModel and Global singletons, and writes the keyword tables back out. ReadConfig is the main
 * entry: it reads version.ini, then ProductConfig.xml, takes the product name, derives UserPath
 * from it, and passes the same XmlDocument to the section readers in a fixed order. The keyword
 * and element-category readers look in UserPath first and fall back to WorkPath, so they rely on
 * ReadConfig having set UserPath. By default WriteKeywords saves to UserPath in the layout
 * ReadKeywords parses, so a saved table is what the next read finds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using RevitGeometryUtil;
using Revit2GFCModel;
using System.Xml;
using System.Collections;
using Revit2GFCModel.Floor;
using BraneDor;

namespace Revit2GFCCore
{
    public static class ConfigUtil
    {
        /// <summary>
        /// Returns true only when ProductConfig.xml loaded and every section reader finished; any
        /// exception yields false, and whatever the readers already added stays in the models. None
        /// of the lists filled here is cleared first, so a second call appends to them.
        /// </summary>
        public static bool ReadConfig(string path = "")
        {
            try
            {
                // The version result is ignored: without a readable version.ini, Version keeps its
                // previous value and loading goes on.
                ReadVersion();
                if (String.IsNullOrEmpty(path)) path = Global.Current().WorkPath;
                // Saved before ReadProductType overwrites ProductName, for the ChangeProduct
                // comparison at the end.
                string oldProductName = RevitModel.Current().ProductName;
                XmlDocument xmlDoc = new XmlDocument();
                string fileName = path + @"\ProductConfig.xml";
                // A missing or malformed ProductConfig.xml throws here, and the method returns
                // false before any model has changed, apart from Version.
                xmlDoc.Load(fileName);
                ReadProductType(xmlDoc);
                // Must follow ReadProductType, since the folder name ends with the product name
                // just read; it sits under the user's Personal (Documents) folder and is the
                // default location for the keyword and category files.
                Global.Current().UserPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GrandSoft\Revit2GFC For " + RevitModel.Current().ProductName;
                ReadCategories(xmlDoc);
                ReadPressionPartition(xmlDoc);
                ReadCheckContent(xmlDoc);
                ReadNORMERIXType(xmlDoc);
                // readFloorSetting runs last and throws on any missing floor attribute, so a
                // malformed floor section makes the whole call return false even though the
                // earlier sections are already loaded.
                readFloorSetting(xmlDoc);
                // Case-insensitive: changing the product from "abc" to "ABC" leaves ChangeProduct
                // false, while any other change of name sets it true.
                if (String.Compare(oldProductName, RevitModel.Current().ProductName, true) == 0)
                {
                    RevitModel.Current().ChangeProduct = false;
                }
                else
                {
                    RevitModel.Current().ChangeProduct = true;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Joins the lines of version.ini with dots and stores the result in RevitModel.Version;
        /// for lines "3", "1" and "12" the version is "3.1.12". An empty file gives an empty
        /// string. A missing file throws inside the try, returns false and leaves Version
        /// unchanged.
        /// </summary>
        public static bool ReadVersion()
        {
            try
            {
                string pathPlugin = Global.Current().WorkPath;
                string fileName = Global.Current().WorkPath + @"\version.ini";
                //Open the File
                System.Collections.ArrayList GetFileArray = new ArrayList();
                StreamReader m_streamReaderrr = new StreamReader(fileName);

                string line = string.Empty;
                while ((line = m_streamReaderrr.ReadLine()) != null)
                    GetFileArray.Add(line);

                string version = string.Empty;
                for (int i = 0; i < GetFileArray.Count; i++)
                {
                    // The last line gets no trailing dot, so a single line "5" yields "5".
                    if (i == GetFileArray.Count - 1) version += GetFileArray[i];
                    else version += GetFileArray[i] + ".";
                }
                RevitModel.Current().Version = version;
                m_streamReaderrr.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills FloorModel from four sections under FloorSeting (the element name as the file
        /// spells it): grid column settings, concrete codes, thickness rows and element rows.
        /// Sections absent from the file are skipped, but inside a present section every listed
        /// attribute is required: a missing one makes the indexer return null so .Value throws, and
        /// a non-numeric number throws FormatException; both end ReadConfig with false.
        /// </summary>
        static void readFloorSetting(XmlDocument oDoc)
        {
            XmlNodeList nodeList = oDoc.SelectNodes("/ProductConfig/FloorSeting/Columns/Node");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (var item in nodeList)
                {
                    XmlElement ele = item as XmlElement;
                    if (ele == null) continue;
                    ColumnInfo columnInfo = new ColumnInfo();
                    var str = ele.Attributes["Name"];
                    columnInfo.Name = ele.Attributes["Name"].Value;
                    columnInfo.ColumnType = ele.Attributes["ColumnType"].Value;
                    columnInfo.HeaderText = ele.Attributes["HeaderText"].Value;
                    // Alignment, AutoSizeMode and SortMode are stored as raw integers taken
                    // straight from the file.
                    columnInfo.Alignment = Convert.ToInt32(ele.Attributes["Alignment"].Value);
                    columnInfo.AutoSizeMode = Convert.ToInt32(ele.Attributes["AutoSizeMode"].Value);
                    columnInfo.SortMode = Convert.ToInt32(ele.Attributes["SortMode"].Value);
                    columnInfo.MinimumWidth = Convert.ToInt32(ele.Attributes["MinimumWidth"].Value);
                    columnInfo.Width = Convert.ToInt32(ele.Attributes["Width"].Value);
                    columnInfo.ReadOnly = Convert.ToBoolean(ele.Attributes["ReadOnly"].Value);
                    columnInfo.Visible = Convert.ToBoolean(ele.Attributes["Visible"].Value);
                    // Widths below 5 are clamped to 5: Width="0" becomes 5, MinimumWidth="3"
                    // becomes 5, and "120" stays 120.
                    if (columnInfo.MinimumWidth < 5)
                    {
                        columnInfo.MinimumWidth = 5;
                    }
                    if (columnInfo.Width < 5)
                    {
                        columnInfo.Width = 5;
                    }
                    // Columns are appended in document order with no duplicate check.
                    FloorModel.Current().ColumInfos.Add(columnInfo);
                }
            }

            // Each Sfrcs element holds slash-separated codes in its Value attribute; all elements
            // are collected in document order and appended to ConcreteCode in one AddRange. For
            // Value="20/25" and Value="30" the codes 20, 25 and 30 are added. An empty segment, as
            // in "20//30", fails Convert.ToInt32 and throws.
            nodeList = oDoc.SelectNodes("/ProductConfig/FloorSeting/Sfrcs");
            if (nodeList != null && nodeList.Count > 0)
            {
                List<int> sfrcs = new List<int>();
                foreach (var item in nodeList)
                {
                    XmlElement ele = item as XmlElement;  
                    if (ele == null) continue;
                    string s = ele.Attributes["Value"].Value;
                    string[] cs = s.Split('/');
                    for (int i = 0; i < cs.Length; i++)
                    {
                        sfrcs.Add(Convert.ToInt32(cs[i]));
                    }
                }
                FloorModel.Current().ConcreteCode.AddRange(sfrcs);
            }

            // These thickness rows must be loaded before the Elements section below, which tests
            // every element row against them.
            nodeList = oDoc.SelectNodes("/ProductConfig/FloorSeting/ProLayerThicknes/Node");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (var item in nodeList)
                {
                    XmlElement ele = item as XmlElement;
                    if (ele == null) continue;
                    ProLayerThickness layerThickness = new ProLayerThickness();
                    layerThickness.TypeIds = ele.Attributes["TypeIds"].Value;
                    layerThickness.MaxSfrc = Convert.ToInt32(ele.Attributes["MaxSfrc"].Value);
                    layerThickness.MinSfrc = Convert.ToInt32(ele.Attributes["MinSfrc"].Value);
                    // The thickness comes from the attribute named Value, while the bounds come
                    // from MinSfrc and MaxSfrc.
                    layerThickness.Thickness = Convert.ToInt32(ele.Attributes["Value"].Value);
                    FloorModel.Current().ProLayers.Add(layerThickness);
                }
            }

            // Each element row keeps every attribute as a property under its own name, so rows may
            // carry any set of columns; only TypeId and Sfrc are read here.
            nodeList = oDoc.SelectNodes("/ProductConfig/FloorSeting/Elements/Node");
            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (var item in nodeList)
                {
                    XmlElement ele = item as XmlElement;
                    if (ele == null) continue;
                    ElementSetNode setNode = new ElementSetNode();
                    foreach (XmlAttribute item1 in ele.Attributes)
                    {
                        setNode.AddProperty(item1.Name, item1.Value);   
                    }
                    object oType = setNode.GetProperty("TypeId");
                    object oSfrc = setNode.GetProperty("Sfrc");
                    // Rows lacking TypeId or Sfrc get no thickness lookup but are still added
                    // below.
                    if (oType != null && oSfrc != null)
                    {
                        string type = oType.ToString();
                        // Sfrc comes from the attribute as a string, so "25" converts to 25; a
                        // non-numeric value throws and aborts the floor settings.
                        int sfrc = Convert.ToInt32(oSfrc);
                        foreach (var thickness in FloorModel.Current().ProLayers)
                        {
                            // Every thickness row is tested in list order, and each result other
                            // than -1 is written under ProLayerThickne; with several matches, what
                            // remains on the node depends on how AddProperty treats a repeated
                            // key.
                            int po = thickness.TestThickne(type, sfrc);
                            if (po != -1)
                            {
                                setNode.AddProperty("ProLayerThickne", po);
                            }
                        }
                    }
                    // Every row is appended, with or without a thickness.
                    FloorModel.Current().ElementSetNodes.Add(setNode);
                }
            }
        }

        /// <summary>
        /// 将配置文件中的 软件类型和帮助内容转入内存
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool ReadProductType(XmlDocument doc)
        {
            // Reads the product name and the about-box texts into RevitModel; it always returns
            // true, and problems surface as exceptions.
            XmlNode node = doc.SelectSingleNode(@"/ProductConfig/ProductInfo");
            // When ProductInfo has children, a Name child with a lower-case value attribute is
            // required: without it typeNode is null and the next line throws. Without ProductInfo,
            // ProductName keeps its old value, so ReadConfig sees no product change.
            if (node != null && node.ChildNodes != null && node.ChildNodes.Count > 0)
            {
                XmlNode typeNode = node.SelectSingleNode(@"Name");
                RevitModel.Current().ProductName = typeNode.Attributes["value"].Value;
            }

            //用于生成界面中关于我们对应的字符串
            XmlNode aboutNode = doc.SelectSingleNode("ProductConfig/AboutInfo");
            // The path has no leading slash and so starts at the document node, whose element
            // child is the root; it finds the same node as /ProductConfig/AboutInfo.
            if (aboutNode != null && aboutNode.ChildNodes != null && aboutNode.ChildNodes.Count > 0)
            {
                // Each of the four texts is optional; a missing element leaves that field as it
                // was.
                XmlNode titlenode = aboutNode.SelectSingleNode("Title");
                if (titlenode != null)
                    RevitModel.Current().Title = titlenode.InnerText;

                titlenode = aboutNode.SelectSingleNode("CopyRight");
                if (titlenode != null)
                    RevitModel.Current().CopyRight = titlenode.InnerText;

                titlenode = aboutNode.SelectSingleNode("CompanyName");
                if (titlenode != null)
                    RevitModel.Current().Company = titlenode.InnerText;

                titlenode = aboutNode.SelectSingleNode("Descript");
                if (titlenode != null)
                    RevitModel.Current().Descript = titlenode.InnerText;

            }
            return true;
        }

        /// <summary>
        /// 读取专业进行匹配的，材料和清单项之间的匹配关系
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool ReadPressionPartition(XmlDocument doc)
        {
            // Builds one PressionPartition per SystemNode: the node's value attribute names the
            // profession and each child element's value attribute adds a type to GLDTypes.
            // Comments and text nodes are skipped, and partitions are appended without a duplicate
            // check.
            XmlNodeList nodes = doc.SelectNodes("ProductConfig/ProfessionContrast/SystemNode");
            if (nodes != null && nodes.Count > 0)
            {
                foreach (object node in nodes)
                {
                    PressionPartition p = new PressionPartition();
                    XmlElement element = node as XmlElement;
                    if (element == null) continue;
                   
                    // The value attribute is required on every SystemNode; without it the indexer
                    // returns null and ReadConfig fails.
                    string profession = element.Attributes["value"].Value;
                    p.Profession = profession;
                    if (element.ChildNodes != null)
                    {
                        foreach (object child in element.ChildNodes)
                        {
                            XmlElement item = child as XmlElement;
                            if (item == null) continue;
                            string gldtype = item.Attributes["value"].Value;
                            p.GLDTypes.Add(gldtype);
                        }
                    }

                    RevitModel.Current().ProfessionTable.Add(p);
                }
            }
            return true;
        }

        /// <summary>
        /// 读取模型文件校验选项
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool ReadCheckContent(XmlDocument doc)
        {
            // Reads the comma-separated integers in CheckContent and appends them to
            // CheckContents.
            String checkStrs = "";
            XmlNode node = doc.SelectSingleNode("ProductConfig/CheckContent");
            if (node != null)
            {
                checkStrs = node.InnerText;
            }

            if (!String.IsNullOrEmpty(checkStrs))
            {
                String[] checks = checkStrs.Split(',');
                foreach (String s in checks)
                {
                    int num = -1;
                    // int.TryParse skips what isn't an integer and tolerates surrounding spaces:
                    // "1, 3,x,5" adds 1, 3 and 5. A missing or empty node adds nothing.
                    if (int.TryParse(s, out num)) RevitModel.Current().CheckContents.Add(num);
                }
            }
            return true;
        }

        /// <summary>
        /// 读取模型元素与关键字之间的匹配关系表
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool ReadKeywords(string path = "")
        {
            // Rebuilds the keyword tables from Keywords.xml: KeyNodes grouped by Type go to
            // KeywordTableGTJ, ungrouped KeyNodes to KeywordTable, SubKeyword nodes to
            // SubKeywordTable and Profession nodes to ProfessionKeywordTable. These three tables
            // are cleared before loading, so a failed load leaves them empty rather than stale.
            // Returns false only when loading fails; absent sections are left empty.
            RevitModel.Current().KeywordTable.Clear();
            RevitModel.Current().KeywordTableGTJ.Clear();
            RevitModel.Current().ProfessionKeywordTable.Clear();
            // With no argument this relies on UserPath, which ReadConfig sets; when no
            // Keywords.xml exists there, the work-path copy is read instead.
            if (String.IsNullOrEmpty(path)) path = Global.Current().UserPath;
            XmlDocument doc = new XmlDocument();
            string fileName = path + @"\Keywords.xml";
            if (!File.Exists(fileName)) fileName = Global.Current().WorkPath + @"\Keywords.xml";
            try
            {
                doc.Load(fileName);
                // Type nodes hold keywords grouped by element type; for this product name a loaded
                // file with none of them is deleted from disk, while the document already in
                // memory is still parsed below.
                if (RevitModel.Current().ProductName == "GMP")
                {
                    XmlNodeList typeNodes = doc.SelectNodes("KeywordConfig/ElementKeyword/Type");//旧的文件是分类型存的关键字，新版本归为模型存
                    if (typeNodes == null || typeNodes.Count == 0) File.Delete(fileName);
                    fileName = Global.Current().WorkPath + @"\Keywords.xml";
                }
            }
            catch (Exception)
            {
                // An unreadable user file is deleted so the next call falls back to the work-path
                // copy; the work-path copy itself is kept.
                if (fileName != Global.Current().WorkPath + @"\Keywords.xml") File.Delete(fileName);
                // Returning here skips all parsing, so the cleared tables stay empty.
                return false;
            }
            // Each Type element becomes one dictionary entry keyed by its value attribute, holding
            // the KeyNodes beneath it.
            XmlNodeList typeNodeList = doc.SelectNodes("KeywordConfig/ElementKeyword/Type");
            if (typeNodeList != null && typeNodeList.Count > 0)
            {
                foreach (object node in typeNodeList)
                {
                    XmlElement item = node as XmlElement;
                    if (item == null) continue;
                    // The set uses KeywordConfigComparer, so a KeyNode the comparer calls equal to
                    // one already kept under the same Type is dropped; the first one wins.
                    HashSet<KeywordConfig> keywordConfigs = new HashSet<KeywordConfig>(KeywordConfigComparer.Comparer);

                    XmlNodeList keyNodeList = item.ChildNodes;
                    foreach (object node1 in keyNodeList)
                    {
                        XmlElement item1 = node1 as XmlElement;
                        if (item1 == null) continue;
                        KeywordConfig keywordConfig = new KeywordConfig();
                        XmlNodeList valueNodeList = item1.ChildNodes;
                        // The KeyNode's value attribute is required; its ValueNode children supply
                        // the keywords. IsEditable is not read in this grouped section.
                        String value = item1.Attributes["value"].Value;
                        keywordConfig.NORMERIXType = value;
                        if (valueNodeList != null && valueNodeList.Count > 0)
                        {
                            foreach (object node2 in valueNodeList)
                            {
                                XmlElement item2 = node2 as XmlElement;
                                if (item2 == null) continue;
                                String keyword = item2.Attributes["value"].Value;
                                keywordConfig.Keywords.Add(keyword);

                            }
                        }
                        if (keywordConfigs.Contains(keywordConfig)) continue;
                        keywordConfigs.Add(keywordConfig);
                    }
                    // A repeated Type value keeps the first group and drops the later ones
                    // entirely.
                    if (RevitModel.Current().KeywordTableGTJ.ContainsKey(item.Attributes["value"].Value)) continue;
                    RevitModel.Current().KeywordTableGTJ.Add(item.Attributes["value"].Value, keywordConfigs);
                }
            }
            // KeyNodes directly under ElementKeyword, outside any Type, fill the flat
            // KeywordTable.
            XmlNodeList NodeList = doc.SelectNodes("KeywordConfig/ElementKeyword/KeyNode");
            if (NodeList != null && NodeList.Count > 0)
            {
                foreach (object node in NodeList)
                {
                    XmlElement item = node as XmlElement;
                    if (item == null) continue;
                    KeywordConfig keywordConfig = new KeywordConfig();
                    XmlNodeList keyNodeList = item.ChildNodes;
                    String value = item.Attributes["value"].Value;
                    keywordConfig.NORMERIXType = value;
                    if (keyNodeList != null && keyNodeList.Count > 0)
                    {
                        foreach (object node1 in keyNodeList)
                        {
                            XmlElement item1 = node1 as XmlElement;
                            if (item1 == null) continue;
                            String keyword = item1.Attributes["value"].Value;
                            keywordConfig.Keywords.Add(keyword);
                            // Only the attribute's presence is checked, so IsEditable="false"
                            // still marks the keyword editable.
                            if (item1.HasAttribute("IsEditable"))
                            {
                                keywordConfig.EditWords.Add(keyword);
                            }
                        }
                    }

                    // Entries the table's Contains already reports are skipped, so the first of
                    // two matching KeyNodes is kept.
                    if (RevitModel.Current().KeywordTable.Contains(keywordConfig)) continue;
                    RevitModel.Current().KeywordTable.Add(keywordConfig);
                }
            }

            // SubKeyword KeyNodes become SubKeywordConfigs whose Keywords map one string to
            // another for each ValueNode.
            XmlNodeList NodeList1 = doc.SelectNodes("KeywordConfig/SubKeyword/KeyNode");
            if (NodeList1 != null && NodeList1.Count > 0)
            {
                foreach (object node in NodeList1)
                {
                    XmlElement item = node as XmlElement;
                    if (item == null) continue;
                    SubKeywordConfig keywordConfig = new SubKeywordConfig();
                    XmlNodeList keyNodeList = item.ChildNodes;
                    String value = item.Attributes["value"].Value;
                    keywordConfig.NORMERIXType = value;
                    if (keyNodeList != null && keyNodeList.Count > 0)
                    {
                        foreach (object node1 in keyNodeList)
                        {
                            XmlElement item1 = node1 as XmlElement;
                            if (item1 == null) continue;
                            String key = item1.Attributes["value"].Value;
                            // The value attribute becomes the dictionary key and the key attribute
                            // its value: <ValueNode value="A" key="B"/> gives Keywords["A"] = "B".
                            // WriteKeywords writes them back the same way round.
                            String svalue = item1.Attributes["key"].Value;
                            // A repeated value attribute within one KeyNode keeps the first
                            // mapping and its editable flag; later ones are ignored.
                            if (!keywordConfig.Keywords.ContainsKey(key))
                            {
                                keywordConfig.Keywords.Add(key, svalue);
                                if (item1.HasAttribute("IsEditable"))
                                {
                                    keywordConfig.EditWords.Add(key);
                                }
                            }

                        }
                    }

                    if (RevitModel.Current().SubKeywordTable.Contains(keywordConfig)) continue;
                    RevitModel.Current().SubKeywordTable.Add(keywordConfig);
                }
            }

            // Each Profession element lists, through its children's value attributes, the keywords
            // tied to that profession.
            XmlNodeList NodeList2 = doc.SelectNodes("KeywordConfig/ProfessionKeyword/Profession");
            if (NodeList2 != null && NodeList2.Count > 0)
            {
                foreach (object node in NodeList2)
                {
                    XmlElement item = node as XmlElement;
                    if (item == null) continue;
                    ProfessionKeywordConfig keywordConfig = new ProfessionKeywordConfig();
                    XmlNodeList keyNodeList = item.ChildNodes;
                    String value = item.Attributes["value"].Value;
                    keywordConfig.Profession = value;
                    if (keyNodeList != null && keyNodeList.Count > 0)
                    {
                        foreach (object node1 in keyNodeList)
                        {
                            XmlElement item1 = node1 as XmlElement;
                            if (item1 == null) continue;
                            String keyword = item1.Attributes["value"].Value;
                            keywordConfig.Keywords.Add(keyword);

                        }
                    }
                    if (RevitModel.Current().ProfessionKeywordTable.Contains(keywordConfig)) continue;
                    RevitModel.Current().ProfessionKeywordTable.Add(keywordConfig);
                }
            }
            return true;
        }

        /// <summary>
        /// 读取导出模型文件中的模型与关键字之间的对应关系
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool ReadExistKeywords(string filePath)
        {
            // Loads the flat KeyNode and Profession sections from an explicit file, such as one
            // saved with an exported model; KeywordTableGTJ and SubKeywordTable are left as they
            // are. An empty path returns false after the two tables are cleared, and there is no
            // try block, so a missing or malformed file throws to the caller.
            RevitModel.Current().KeywordTable.Clear();
            RevitModel.Current().ProfessionKeywordTable.Clear();
            if (String.IsNullOrEmpty(filePath)) return false;

            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlNodeList NodeList = doc.SelectNodes("KeywordConfig/ElementKeyword/KeyNode");
            if (NodeList != null && NodeList.Count > 0)
            {
                foreach (object node in NodeList)
                {
                    XmlElement item = node as XmlElement;
                    if (item == null) continue;
                    KeywordConfig keywordConfig = new KeywordConfig();
                    XmlNodeList keyNodeList = item.ChildNodes;
                    String value = item.Attributes["value"].Value;
                    keywordConfig.NORMERIXType = value;
                    if (keyNodeList != null && keyNodeList.Count > 0)
                    {
                        foreach (object node1 in keyNodeList)
                        {
                            XmlElement item1 = node1 as XmlElement;
                            if (item1 == null) continue;
                            String keyword = item1.Attributes["value"].Value;
                            keywordConfig.Keywords.Add(keyword);
                            if (item1.HasAttribute("IsEditable"))
                            {
                                keywordConfig.EditWords.Add(keyword);
                            }
                        }
                    }
                    if (RevitModel.Current().KeywordTable.Contains(keywordConfig)) continue;
                    RevitModel.Current().KeywordTable.Add(keywordConfig);
                }
            }

            XmlNodeList NodeList2 = doc.SelectNodes("KeywordConfig/ProfessionKeyword/Profession");
            if (NodeList2 != null && NodeList2.Count > 0)
            {
                foreach (object node in NodeList2)
                {
                    XmlElement item = node as XmlElement;
                    if (item == null) continue;
                    ProfessionKeywordConfig keywordConfig = new ProfessionKeywordConfig();
                    XmlNodeList keyNodeList = item.ChildNodes;
                    String value = item.Attributes["value"].Value;
                    keywordConfig.Profession = value;
                    if (keyNodeList != null && keyNodeList.Count > 0)
                    {
                        foreach (object node1 in keyNodeList)
                        {
                            XmlElement item1 = node1 as XmlElement;
                            if (item1 == null) continue;
                            String keyword = item1.Attributes["value"].Value;
                            keywordConfig.Keywords.Add(keyword);
                        }
                    }
                    if (RevitModel.Current().ProfessionKeywordTable.Contains(keywordConfig)) continue;
                    RevitModel.Current().ProfessionKeywordTable.Add(keywordConfig);
                }
            }
            return true;
        }


        /// <summary>
        /// 读取国龙码所拥有的模型元素类别
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool ReadGQIElementCategory(string path = "")
        {
            // Fills NORMERIXElementCategoryTable from GQIElementCategory.xml, user path first and
            // work path as fallback. Returns true only when the file loads and holds at least one
            // Category node; any exception is swallowed and returns false.
            bool bln = false;
            try
            {
                // Cleared inside the try, so a failed load leaves the table empty or partly
                // refilled.
                RevitModel.Current().NORMERIXElementCategoryTable.Clear();
                if (String.IsNullOrEmpty(path)) path = Global.Current().UserPath;
                XmlDocument doc = new XmlDocument();
                string fileName = path + @"\GQIElementCategory.xml";
                if (!File.Exists(fileName)) fileName = Global.Current().WorkPath + @"\GQIElementCategory.xml";
                doc.Load(fileName);
                XmlNodeList NodeList = doc.SelectNodes("ElementConfig/ElementList/Category");
                if (NodeList != null && NodeList.Count > 0)
                {
                    foreach (object node in NodeList)
                    {
                        XmlElement item = node as XmlElement;
                        if (item == null) continue;
                        NORMERIXElementConfig NORMERIXElementConfig = new NORMERIXElementConfig();
                        String value = item.Attributes["value"].Value;
                        NORMERIXElementConfig.Category = value;

                        XmlNodeList subList = item.ChildNodes;
                        if (subList != null && subList.Count > 0)
                        {
                            foreach (object node1 in subList)
                            {
                                XmlElement item1 = node1 as XmlElement;
                                if (item1 == null) continue;
                                String value1 = item1.Attributes["value"].Value;
                                bool hashMaterial = false;
                                if (item1.HasAttribute("HasMaterial"))
                                {
                                    hashMaterial = true;
                                }
                                // Assigning through the indexer lets a repeated sub-category
                                // overwrite the earlier one, so the last occurrence wins;
                                // HasMaterial is true whenever the attribute is present, whatever
                                // its value.
                                NORMERIXElementConfig.SubCategory[value1] = hashMaterial;
                            }
                        }
                        if (RevitModel.Current().NORMERIXElementCategoryTable.Contains(NORMERIXElementConfig)) continue;
                        RevitModel.Current().NORMERIXElementCategoryTable.Add(NORMERIXElementConfig);
                    }
                    // Set only after the whole list is read, so a file with no Category nodes
                    // returns false even though it loaded.
                    bln = true;
                }
            }
            catch (Exception)
            {

            }
            return bln;
        }

        /// <summary>
        /// Same parsing as ReadGQIElementCategory but from GMPElementCategory.xml; both clear and
        /// fill the same NORMERIXElementCategoryTable, so only the one called last has effect.
        /// </summary>
        public static bool ReadGMPElementCategory(string path = "")
        {
            bool bln = false;
            try
            {
                RevitModel.Current().NORMERIXElementCategoryTable.Clear();
                if (String.IsNullOrEmpty(path)) path = Global.Current().UserPath;
                XmlDocument doc = new XmlDocument();
                string fileName = path + @"\GMPElementCategory.xml";
                if (!File.Exists(fileName)) fileName = Global.Current().WorkPath + @"\GMPElementCategory.xml";
                doc.Load(fileName);
                XmlNodeList NodeList = doc.SelectNodes("ElementConfig/ElementList/Category");
                if (NodeList != null && NodeList.Count > 0)
                {
                    foreach (object node in NodeList)
                    {
                        XmlElement item = node as XmlElement;
                        if (item == null) continue;
                        NORMERIXElementConfig NORMERIXElementConfig = new NORMERIXElementConfig();
                        String value = item.Attributes["value"].Value;
                        NORMERIXElementConfig.Category = value;

                        XmlNodeList subList = item.ChildNodes;
                        if (subList != null && subList.Count > 0)
                        {
                            foreach (object node1 in subList)
                            {
                                XmlElement item1 = node1 as XmlElement;
                                if (item1 == null) continue;
                                String value1 = item1.Attributes["value"].Value;
                                bool hashMaterial = false;
                                if (item1.HasAttribute("HasMaterial"))
                                {
                                    hashMaterial = true;
                                }
                                NORMERIXElementConfig.SubCategory[value1] = hashMaterial;
                            }
                        }
                        if (RevitModel.Current().NORMERIXElementCategoryTable.Contains(NORMERIXElementConfig)) continue;
                        RevitModel.Current().NORMERIXElementCategoryTable.Add(NORMERIXElementConfig);
                    }
                    bln = true;
                }
            }
            catch (Exception)
            {

            }
            return bln;
        }

        /// <summary>
        /// 读取清单类型与族类型之间的匹配关系
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool ReadNORMERIXType(XmlDocument doc)
        {
            // Maps each SourceElement to a NORMERIXTypeConfig: the value attribute gives the
            // category name, the attribute spelled defalut gives the default, and each child
            // element's value adds to GLDTypes. Both attributes are required, so a missing one
            // throws out of ReadConfig.
            XmlNodeList Nodes = doc.SelectNodes("ProductConfig/ElementExportContrast/SourceElement");
            if (Nodes != null && Nodes.Count > 0)
            {
                // The path selects only elements, so every item casts to XmlElement.
                foreach (XmlElement element in Nodes)
                {
                    NORMERIXTypeConfig normeRixTypeConfig = new NORMERIXTypeConfig();
                    XmlNodeList normerixTypeNodes = element.ChildNodes;

                    Object value = element.Attributes["value"].Value;
                    Object de = element.Attributes["defalut"].Value;
                    normeRixTypeConfig.CategoryName = value.ToString();
                    normeRixTypeConfig.Default = de.ToString();
                    if (normerixTypeNodes != null && normerixTypeNodes.Count > 0)
                    {
                        foreach (object child in normerixTypeNodes)
                        {
                            XmlElement node = child as XmlElement;
                            if (node != null)
                            {
                                Object normerixTypeName = node.Attributes["value"].Value;
                                normeRixTypeConfig.GLDTypes.Add(normerixTypeName.ToString());
                            }
                        }
                    }
                    // Entries GCLTypeConfigTable already reports as contained are skipped; it is
                    // the only list ReadConfig fills with such a check.
                    if (RevitModel.Current().GCLTypeConfigTable.Contains(normeRixTypeConfig)) continue;
                    RevitModel.Current().GCLTypeConfigTable.Add(normeRixTypeConfig);
                }
            }
            return true;
        }

        /// <summary>
        /// 读取模型元素分类
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool ReadCategories(XmlDocument doc)
        {
            // Translates each Category value through the name-to-BuiltInCategory map from
            // MultiVersionFunctions and appends the match to RevitModel.Categories; names missing
            // from the map are skipped without error.
            XmlNodeList Nodes = doc.SelectNodes("/ProductConfig/Categorys/Category");
            if (Nodes != null && Nodes.Count > 0)
            {
                foreach (XmlElement element in Nodes)
                {
                    // The map is fetched again for every Category node.
                    Dictionary<String, BuiltInCategory> cs = MultiVersionFunctions.GetCategoryMap();
                    if (cs.ContainsKey(element.Attributes["value"].Value))
                    {
                        RevitModel.Current().Categories.Add(cs[element.Attributes["value"].Value]);
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// 把用于工程量导出的模型和关键字之间的匹配关系写到文件中
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool WriteKeywords(string path = "")
        {
            // Serialises the four keyword tables into the layout ReadKeywords parses: flat
            // KeyNodes and Type groups share one ElementKeyword element, while SubKeyword and
            // ProfessionKeyword appear only when their tables are non-empty. With no argument it
            // writes UserPath\Keywords.xml, and that copy is then read instead of the work-path
            // file.
            if (String.IsNullOrEmpty(path))
            {
                // The folder is created only for the default path; an explicit path must point
                // into an existing folder for Save to succeed.
                if (!Directory.Exists(Global.Current().UserPath)) Directory.CreateDirectory(Global.Current().UserPath);
                path = Global.Current().UserPath + @"\Keywords.xml";
            }
            if (File.Exists(path)) File.Delete(path);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
            XmlNode root = xmlDoc.CreateElement("KeywordConfig");
            XmlNode ElementKeyword = xmlDoc.CreateElement("ElementKeyword");
            // Flat KeyNodes come first, then the Type groups, all inside ElementKeyword.
            foreach (KeywordConfig keywordConfig in RevitModel.Current().KeywordTable)
            {
                XmlNode key = xmlDoc.CreateElement("KeyNode");
                XmlAttribute v = xmlDoc.CreateAttribute("value");
                v.Value = keywordConfig.NORMERIXType;
                key.Attributes.Append(v);
                ElementKeyword.AppendChild(key);
                foreach (string keyword in keywordConfig.Keywords)
                {
                    XmlNode valueNode = xmlDoc.CreateElement("ValueNode");
                    XmlAttribute v2 = xmlDoc.CreateAttribute("value");
                    v2.Value = keyword;
                    valueNode.Attributes.Append(v2);
                    // Only editable keywords get the IsEditable attribute; ReadKeywords treats its
                    // mere presence as editable.
                    if (keywordConfig.EditWords.Contains(keyword))
                    {
                        XmlAttribute e = xmlDoc.CreateAttribute("IsEditable");
                        e.Value = "true";
                        valueNode.Attributes.Append(e);
                    }
                    key.AppendChild(valueNode);
                }
            }
            // GMP reads its keywords from the Type nodes, grouped by element type.
            foreach (KeyValuePair<string, HashSet<KeywordConfig>> typeConfig in RevitModel.Current().KeywordTableGTJ)
            {
                XmlNode type = xmlDoc.CreateElement("Type");
                XmlAttribute t = xmlDoc.CreateAttribute("value");
                t.Value = typeConfig.Key;
                type.Attributes.Append(t);
                ElementKeyword.AppendChild(type);
                foreach (KeywordConfig keywordConfig in typeConfig.Value)
                {
                    XmlNode key = xmlDoc.CreateElement("KeyNode");
                    XmlAttribute v = xmlDoc.CreateAttribute("value");
                    v.Value = keywordConfig.NORMERIXType;
                    key.Attributes.Append(v);
                    type.AppendChild(key);
                    foreach (string keyword in keywordConfig.Keywords)
                    {
                        // Grouped keywords are written without IsEditable, matching ReadKeywords,
                        // which does not read it in Type groups.
                        XmlNode valueNode = xmlDoc.CreateElement("ValueNode");
                        XmlAttribute v2 = xmlDoc.CreateAttribute("value");
                        v2.Value = keyword;
                        valueNode.Attributes.Append(v2);
                        key.AppendChild(valueNode);
                    }
                }
            }
            root.AppendChild(ElementKeyword);

            // An empty SubKeywordTable writes no SubKeyword element; ReadKeywords then finds no
            // nodes and adds none.
            if (RevitModel.Current().SubKeywordTable.Count > 0)
            {
                XmlNode SubKeyword = xmlDoc.CreateElement("SubKeyword");
                foreach (SubKeywordConfig keywordConfig in RevitModel.Current().SubKeywordTable)
                {
                    XmlNode key = xmlDoc.CreateElement("KeyNode");
                    XmlAttribute v = xmlDoc.CreateAttribute("value");
                    v.Value = keywordConfig.NORMERIXType;
                    key.Attributes.Append(v);
                    SubKeyword.AppendChild(key);
                    foreach (KeyValuePair<string, string> keyword in keywordConfig.Keywords)
                    {
                        // The keyword goes in the value attribute and what it maps to in the key
                        // attribute, as ReadKeywords reads them.
                        XmlNode valueNode = xmlDoc.CreateElement("ValueNode");
                        XmlAttribute v2 = xmlDoc.CreateAttribute("value");
                        v2.Value = keyword.Key;
                        valueNode.Attributes.Append(v2);
                        XmlAttribute k = xmlDoc.CreateAttribute("key");
                        k.Value = keyword.Value;
                        valueNode.Attributes.Append(k);
                        if (keywordConfig.EditWords.Contains(keyword.Key))
                        {
                            XmlAttribute e = xmlDoc.CreateAttribute("IsEditable");
                            e.Value = "true";
                            valueNode.Attributes.Append(e);
                        }
                        key.AppendChild(valueNode);
                    }
                }
                root.AppendChild(SubKeyword);
            }

            // Same rule for ProfessionKeywordTable: no entries, no ProfessionKeyword element.
            if (RevitModel.Current().ProfessionKeywordTable.Count > 0)
            {
                XmlNode ProfessionKeyword = xmlDoc.CreateElement("ProfessionKeyword");
                foreach (ProfessionKeywordConfig keywordConfig in RevitModel.Current().ProfessionKeywordTable)
                {
                    XmlNode key = xmlDoc.CreateElement("Profession");
                    XmlAttribute v = xmlDoc.CreateAttribute("value");
                    v.Value = keywordConfig.Profession;
                    key.Attributes.Append(v);
                    ProfessionKeyword.AppendChild(key);
                    foreach (string keyword in keywordConfig.Keywords)
                    {
                        // Profession children are written as TypeNode; ReadKeywords accepts any
                        // child element name here and reads only the value attribute.
                        XmlNode valueNode = xmlDoc.CreateElement("TypeNode");
                        XmlAttribute v2 = xmlDoc.CreateAttribute("value");
                        v2.Value = keyword;
                        valueNode.Attributes.Append(v2);
                        key.AppendChild(valueNode);
                    }
                }
                root.AppendChild(ProfessionKeyword);
            }
            xmlDoc.AppendChild(root);
            xmlDoc.Save(path);
            return true;
        }
    }
}
