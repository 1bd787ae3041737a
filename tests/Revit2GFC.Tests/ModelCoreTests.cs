/*
 * Tests the Core and model layers on the sample models stored beside the plugin root and on small
 * models written to temporary files. Each test's constructor initialises the process-wide Global
 * with the plugin root. RevitController.Start then reads a document and its links into the
 * RevitModel and FloorModel singletons, which the tests query through the category, family, symbol
 * and GLD type tables. Tests that read a loaded model call Start on their own document first,
 * because the collection shares one process-wide state. The keyword tests load configuration
 * through ConfigUtil and ask KeywordUtil which GLD type or trade a set of names gives.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Revit2GFCCore;
using Revit2GFCCore.ElementTransformation;
using Revit2GFCModel;
using Revit2GFCModel.Floor;
using Xunit;

namespace Revit2GFC.Tests
{
    /// <summary>
    /// The model, storey and keyword jobs of Core on the sample model with the shipped configuration.
    /// The add-in's state is process-wide, so every test that touches it shares this collection.
    /// </summary>
    [Collection("RevitModel")]
    public class ModelCoreTests
    {
        static readonly string PluginRoot = Sample.PluginRoot;
        /// <summary>
        /// The sample *.model.xml files lie in the plugin root's parent folder.
        /// </summary>
        static string RepoRoot { get { return Path.GetDirectoryName(PluginRoot); } }

        public ModelCoreTests()
        {
            // xUnit constructs the class anew for each test, so Global is initialised before every
            // test.
            Global.Current().Init(PluginRoot);
        }

        static Document Open(string path)
        {
            // Each call opens the file in a new Application, so every returned Document is
            // separate from earlier ones.
            return new Application().OpenDocumentFile(path);
        }

        static Dictionary<string, string> GldTypesByName(RevitData data)
        {
            // Keys are symbol names; ToDictionary throws if two symbols in the data share a name.
            return data.GLDTypeTable.ToDictionary(kv => kv.Key.Name, kv => kv.Value);
        }

        static FamilyTag Symbol(RevitData data, string name)
        {
            // Single throws if no symbol, or more than one, has that name, so a misread table
            // fails at the lookup.
            return data.SymbolTable.Keys.Single(t => t.Name == name);
        }

        [Fact]
        public void StartReadsStoreysTablesAndGldTypesOfHostAndLink()
        {
            RevitController.Start(Open(Path.Combine(RepoRoot, "Sample.model.xml")));
            RevitModel model = RevitModel.Current();
            Assert.Equal("GQI", model.ProductName);
            // Index 0 holds the host document and index 1 its link.
            Assert.Equal(2, model.RevitDataCollection.Count);
            RevitData host = model.RevitDataCollection[0], link = model.RevitDataCollection[1];

            // storeys, lowest first, in feet; link levels carry the link's name and its offset
            Assert.Equal(new[] { "F1", "F2", "F3", "屋顶" }, host.Levels.Select(l => l.Name));
            // Elevations are in feet: the second storey's 3600 mm over 304.8 mm per foot gives
            // about 11.811, compared to six decimals.
            Assert.Equal(3600 / 304.8, host.Levels[1].Elevation, 6);
            Assert.True(host.Levels.All(l => l.IsBuildLevel));
            Assert.Equal(new[] { false, false, false, true }, host.Levels.Select(l => l.IsStructureLevel));
            Assert.Equal(9000, link.UniqueID);
            Assert.Equal(new[] { "F1-SampleLink", "F2-SampleLink" }, link.Levels.Select(l => l.Name));
            Assert.Equal(new Dictionary<string, string> { { "给水管", "管道(给排水)" } }, GldTypesByName(link));
            // Four floors is the host's storey count; the link's two levels do not add to it.
            Assert.Equal(4, FloorModel.Current().GFloors.Count);

            // category → family → symbol → elements; walls and floors are no GQI category
            Assert.DoesNotContain(host.CategoryTable.Keys, c => c.Name == "墙");
            FamilyTag pipes = host.CategoryTable.Keys.Single(c => c.Name == "管道");
            FamilyTag pipeFamily = host.CategoryTable[pipes].Single();
            // OrderBy on a bool puts false first, so the drainage pipe sorts last whatever order
            // the family table uses.
            Assert.Equal(new[] { "给水管", "排水管" }, host.FamilyTable[pipeFamily].Select(s => s.Name).OrderBy(n => n == "排水管"));
            Assert.Equal(new[] { 2000, 2001, 2002 }, host.SymbolTable[Symbol(host, "给水管")].Select(e => e.Id.IntegerValue).OrderBy(i => i));

            Dictionary<string, string> expected = new Dictionary<string, string>
            {
                { "给水管", "管道(给排水)" }, { "排水管", "管道(给排水)" }, { "送风管", "通风管道" }, { "回风管", "通风管道" },
                { "给水弯头", "管件" }, { "排水三通", "管件" }, { "送风弯头", "管件" }, { "DN100", "阀门法兰(给排水)" },
                { "70℃防火阀", "风管部件" }, { "方形散流器 300x300", "风管部件" }, { "FP-68", "通风设备" },
                { "台式洗脸盆", "卫生器具" }, { "坐便器-标准", "卫生器具" },
            };
            // Both sides are sorted by symbol name so the comparison ignores table order; any
            // extra or missing symbol fails it.
            Assert.Equal(expected.OrderBy(kv => kv.Key), GldTypesByName(host).OrderBy(kv => kv.Key));

            // fittings and valves are grouped under the GLD category of the curve they sit on
            Assert.Equal("通风空调", Symbol(host, "送风弯头").GldCategory);
            Assert.Equal("给排水", Symbol(host, "给水弯头").GldCategory);
            // An accessory and a fixture get an empty GLD category while the fittings above get
            // the category of their trade.
            Assert.Equal("", Symbol(host, "70℃防火阀").GldCategory);
            Assert.Equal("", Symbol(host, "台式洗脸盆").GldCategory);
            // The transformation data keyed by the same symbol carries the category as well.
            Assert.Equal("通风空调", host.ElementTransData[Symbol(host, "送风管")].GldCategory);

            // re-reading the keywords classifies the same way
            RevitController.UpdateGLDType();
            Assert.Equal(expected.OrderBy(kv => kv.Key), GldTypesByName(host).OrderBy(kv => kv.Key));
        }

        [Fact]
        public void StoredGldTypesComeBackAfterSaveAndReopen()
        {
            // All model files are copied together so the link stays beside the host and the
            // shipped sample is never saved over.
            string dir = Path.Combine(Path.GetTempPath(), "ModelCoreTests-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(RepoRoot, "*.model.xml"))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            string path = Path.Combine(dir, "Sample.model.xml");
            try
            {
                Document doc = Open(path);
                RevitController.Start(doc);
                RevitData host = RevitModel.Current().RevitDataCollection[0];
                host.GLDTypeTable[Symbol(host, "给水管")] = "管道(消防)";
                // An empty type is stored too and must come back empty, not reclassified by
                // keyword.
                host.GLDTypeTable[Symbol(host, "台式洗脸盆")] = "";
                host.GLDTypeTable[Symbol(host, "送风弯头")] = "风管部件";
                // a restart stores the current types in the document before reloading
                RevitController.Restart();
                // The document is saved after the restart so the types it stored are written to
                // the file; the close then discards nothing.
                doc.Save();
                doc.Close(false);

                RevitController.Start(Open(path));
                host = RevitModel.Current().RevitDataCollection[0];
                Dictionary<string, string> types = GldTypesByName(host);
                Assert.Equal("管道(消防)", types["给水管"]);
                Assert.Equal("", types["台式洗脸盆"]);
                Assert.Equal("风管部件", types["送风弯头"]);
                // A symbol that was not overridden keeps its keyword-derived type after reopening.
                Assert.Equal("管道(给排水)", types["排水管"]);
                // Filtering by an empty type returns only element 2200 after reopening.
                Assert.Equal(new[] { 2200 }, host.FilterElementByGLDType_All(new[] { "" }).Select(e => e.Id.IntegerValue));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FittingsTakeTheTradeOfTheCurveFoundByConnectorElseByBody()
        {
            // valve 3 is joined to pipe 1 by its connector only (it stands apart); valve 4 sits on pipe 2 unjoined
            string path = Path.Combine(Path.GetTempPath(), "Edo-" + System.Guid.NewGuid().ToString("N") + ".model.xml");
            // The model is written with single quotes for readability and Replace turns them into
            // double quotes. Pipe 1 runs x 0 to 2000 mm and valve 3 stands at x 2600, 600 mm past
            // its end, reachable only through the connector. Pipe 2 runs x 0 to 4000 at y 5000 and
            // valve 4's box covers x 1900 to 2100 there, so only the body overlap links them.
            File.WriteAllText(path, @"<Model>
  <Level id='20' name='F1' elevation='0'/>
  <Type id='120' class='ElementType' category='OST_PipeCurves' family='管道类型' name='给水管'/>
  <Type id='142' class='FamilySymbol' category='OST_PipeAccessory' family='阀门-闸阀' name='DN100'/>
  <Element id='1' class='Pipe' type='120' level='20'><Line from='0,0,2800' to='2000,0,2800'/><Sweep d='100'/><Connector id='1' to='3:0'/></Element>
  <Element id='2' class='Pipe' type='120' level='20'><Line from='0,5000,2800' to='4000,5000,2800'/><Sweep d='100'/></Element>
  <Element id='3' type='142' level='20' at='2600,0,2800'><Box min='-80,-100,-80' max='80,100,80'/><Connector id='0' d='100'/></Element>
  <Element id='4' type='142' level='20' at='2000,5000,2800'><Box min='-100,-80,-80' max='100,80,80'/></Element>
</Model>".Replace('\'', '"'));
            try
            {
                RevitController.Start(Open(path));
                RevitData data = RevitModel.Current().RevitDataCollection[0];
                // The symbol owning each valve is found by searching the symbol table for the
                // element id; both must carry the water-supply trade of their pipe.
                foreach (int id in new[] { 3, 4 })
                    Assert.Equal("给排水", data.SymbolTable.Single(kv => kv.Value.Any(e => e.Id.IntegerValue == id)).Key.GldCategory);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AColumnWithoutOtherMaterialsTakesItsStructuralMaterial()
        {
            string path = Path.Combine(Path.GetTempPath(), "Mat-" + System.Guid.NewGuid().ToString("N") + ".model.xml");
            File.WriteAllText(path, @"<Model>
  <Material id='10' name='混凝土'/>
  <Level id='20' name='F1' elevation='0'/>
  <Type id='100' class='FamilySymbol' category='OST_StructuralColumns' family='柱' name='500x500mm'/>
  <Element id='1' type='100' level='20' at='0,0,0'><Box min='-250,-250,0' max='250,250,3600'/><P b='STRUCTURAL_MATERIAL_PARAM' id='10'/></Element>
</Model>".Replace('\'', '"'));
            try
            {
                // The only material on the column is its structural material parameter, and
                // GetMaterial returns that material's name.
                Assert.Equal("混凝土", ElementTransUtility.GetMaterial(Open(path).GetElement(new ElementId(1))));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ParentsAreSoughtInEachDocumentInItsOwnCoordinates()
        {
            RevitController.Start(Open(Path.Combine(RepoRoot, "Sample.model.xml")));
            List<RevitData> datas = RevitModel.Current().RevitDataCollection;
            // the valve joins pipes 2001 and 2002; the link's pipe lies there only in the link's own coordinates
            List<Element> parents = RevitController.GetParentRelation(datas[0].Document.GetElement(new ElementId(2101)), datas, new[] { "管道(给排水)" });
            Assert.Equal(new[] { 2001, 2002 }, parents.Select(e => e.Id.IntegerValue).OrderBy(i => i));

            // a quarter-turned link whose pipe then runs through the valve
            string path = Sample.Copy();
            // The link's placement moves from (0,10000,0) unrotated to (8000,-2000,0) turned 90
            // degrees; if the text were not found the file would be unchanged and the assertion
            // below would fail.
            File.WriteAllText(path, File.ReadAllText(path).Replace("at=\"0,10000,0\" rot=\"0\"", "at=\"8000,-2000,0\" rot=\"90\""));
            RevitController.Start(Open(path));
            datas = RevitModel.Current().RevitDataCollection;
            parents = RevitController.GetParentRelation(datas[0].Document.GetElement(new ElementId(2101)), datas, new[] { "管道(给排水)" });
            // With the link turned, its pipe 1200 now also counts as a parent of the valve.
            Assert.Equal(new[] { 1200, 2001, 2002 }, parents.Select(e => e.Id.IntegerValue).OrderBy(i => i));
        }

        [Fact]
        public void SavedKeywordsComeBackOnReload()
        {
            string dir = Path.Combine(Path.GetTempPath(), "Keywords-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The model is a shared singleton; its product name is kept here and restored in
            // finally so later tests see the original.
            RevitModel model = RevitModel.Current();
            string product = model.ProductName;
            try
            {
                // GMP reads the keywords grouped by Type; the flat, editable and sub keywords too
                model.Clear();
                model.ProductName = "GMP";
                KeywordConfig wall = new KeywordConfig { NORMERIXType = "砌体墙" }, pump = new KeywordConfig { NORMERIXType = "水泵" };
                wall.Keywords.AddRange(new[] { "砖", "砌块" });
                pump.Keywords.Add("泵");
                pump.EditWords.Add("泵");
                model.KeywordTableGTJ.Clear();
                // The set uses KeywordConfigComparer to decide which configs count as the same
                // entry.
                model.KeywordTableGTJ["墙"] = new HashSet<KeywordConfig>(KeywordConfigComparer.Comparer) { wall };
                model.KeywordTable.Clear();
                model.KeywordTable.Add(pump);
                SubKeywordConfig sub = new SubKeywordConfig { NORMERIXType = "管道(给排水)" };
                // A sub keyword maps a keyword to a code, here a water-supply word to "JS".
                sub.Keywords.Add("给水", "JS");
                sub.EditWords.Add("给水");
                model.SubKeywordTable.Add(sub);
                // WriteKeywords takes a file path while ReadKeywords below takes the folder that
                // holds the file.
                ConfigUtil.WriteKeywords(Path.Combine(dir, "Keywords.xml"));

                // Clearing before the read means every assertion sees only what was read back from
                // the file.
                model.Clear();
                Assert.True(ConfigUtil.ReadKeywords(dir));
                Assert.True(File.Exists(Path.Combine(dir, "Keywords.xml")));
                KeywordConfig readWall = model.KeywordTableGTJ["墙"].Single(), readPump = model.KeywordTable.Single();
                Assert.Equal(new[] { "砖", "砌块" }, readWall.Keywords);
                Assert.Equal(new[] { "泵" }, readPump.EditWords);
                SubKeywordConfig readSub = model.SubKeywordTable.Single();
                Assert.Equal("管道(给排水)", readSub.NORMERIXType);
                // The sub keyword's keyword-to-code pairs must round-trip unchanged.
                Assert.Equal(sub.Keywords, readSub.Keywords);
                Assert.Equal(new[] { "给水" }, readSub.EditWords);
            }
            finally
            {
                // The product name is restored before the folder is deleted, so even a failed test
                // leaves it as it found it.
                model.ProductName = product;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FloorMangerTakesTheStoreyAtOrBelowTheElementCentre()
        {
            Document doc = Open(Path.Combine(RepoRoot, "Sample.model.xml"));
            Element pipe = doc.GetElement(new ElementId(2000));   // centre at 2800 mm
            // 2800 mm over 304.8 mm per foot is about 9.186 ft, the pipe's centre height.
            double z = 2800 / 304.8;
            // Builds storeys from parallel arrays of elevations and selection flags and reports
            // whether the pipe falls on a selected storey.
            System.Func<double[], bool[], bool> exports = (elevations, selected) =>
                new FloorManger(elevations.Select((e, i) => new RFloor { Elevation = e, Selected = selected[i] }).ToList()).CanExportByBoundingBox(pipe);

            // on a storey's elevation it belongs to that storey
            Assert.True(exports(new[] { 20, z, 0 }, new[] { false, true, false }));
            // between two storeys it belongs to the lower one
            Assert.True(exports(new[] { 20, 0.0 }, new[] { false, true }));
            Assert.False(exports(new[] { 20, 0.0 }, new[] { true, false }));
            // below every storey it goes to the lowest one
            Assert.True(exports(new[] { 20, 10.0 }, new[] { false, true }));
            // no storeys, or no bounding box: never exported
            Assert.False(exports(new double[0], new bool[0]));
            // Element 20 is a level with no bounding box, so it is refused even though the only
            // storey is selected.
            Assert.False(new FloorManger(new[] { new RFloor { Selected = true } }).CanExportByBoundingBox(doc.GetElement(new ElementId(20))));
        }

        [Fact]
        public void KeywordRulesPickTheGldType()
        {
            // The model is cleared and the shipped configuration and keywords reread, so edits
            // made by earlier tests in the collection cannot change these answers.
            RevitModel.Current().Clear();
            ConfigUtil.ReadConfig("");
            ConfigUtil.ReadKeywords("");

            // one candidate needs no keyword; an unknown category gives none
            Assert.Equal("管件", KeywordUtil.GetGLDType("风管管件", "矩形弯头", "阀"));
            Assert.Equal("", KeywordUtil.GetGLDType("墙", "基本墙", "给水"));
            // the type name is tried before the family name
            Assert.Equal("管道附件", KeywordUtil.GetGLDType("管路附件", "阀门", "Y型过滤器"));
            // equal keyword matches are decided by the trade the names show
            Assert.Equal("阀门法兰(消防)", KeywordUtil.GetGLDType("管路附件", "闸阀", "消防闸阀"));
            // no keyword: the first candidate
            Assert.Equal("阀门法兰(给排水)", KeywordUtil.GetGLDType("管路附件", "X", "Y"));
            // more matching keywords win, then the longer keywords
            HashSet<string> equipment = new HashSet<string> { "水泵", "通风设备" };
            Assert.Equal(new[] { "通风设备" }, KeywordUtil.GetGLDTypesByKeyword(equipment, "风机盘管泵"));
            Assert.Equal(new[] { "通风设备" }, KeywordUtil.GetGLDTypesByKeyword(equipment, "风机泵"));
            // A name showing two trades returns both, water supply first and fire protection
            // second.
            Assert.Equal(new[] { "给排水", "消防" }, KeywordUtil.GetProfessionByKeyword("给水消防"));
            // additional names narrow the candidates; unknown ones leave them
            Assert.Empty(KeywordUtil.GetGLDTypeByCategory("管路附件", "管道"));
            Assert.Equal(2, KeywordUtil.GetGLDTypeByCategory("管道", "管道", "未知").Count);
        }
    }
}
