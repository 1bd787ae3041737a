using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Revit2GFCCore;
using Revit2GFCModel;
using Revit2GFCModel.MCRModel;
using Xunit;

namespace Revit2GFC.Tests
{
    /// <summary>
    /// The GQI exporter on the sample model, after RevitController.Start and the choices the setup
    /// wizard makes (storeys and elements to export).
    /// </summary>
    [Collection("RevitModel")]
    public class ExportTests
    {
        static readonly string PluginRoot = Sample.PluginRoot;
        static readonly string SamplePath = Path.Combine(Path.GetDirectoryName(PluginRoot), "Sample.model.xml");

        /// <summary>
        /// Starts on the sample as 005's export command does, selects every storey but the named
        /// one and every classified element, lets <paramref name="setup"/> change the tables, and
        /// exports; returns the file's records split into fields.
        /// </summary>
        static List<string[]> Export(string unselectedStorey, System.Action<RevitData> setup = null)
        {
            Global.Current().Init(PluginRoot);
            Document doc = new Application().OpenDocumentFile(SamplePath);
            Global.Current().ProjectName = doc.ProjectInformation.Name;
            RevitController.Start(doc);
            foreach (RevitData data in RevitModel.Current().RevitDataCollection)
            {
                foreach (RFloor floor in data.Levels)
                    floor.Selected = floor.Name != unselectedStorey;
                data.SelectElement.AddRange(data.SymbolTable.Values.SelectMany(elements => elements));
                setup?.Invoke(data);
            }
            string path = Path.Combine(Path.GetTempPath(), "ExportTests-" + System.Guid.NewGuid().ToString("N") + ".gfc2");
            try
            {
                new RevitExport.GQI.GfcExporter().Export(path, false);
                return File.ReadAllLines(path).Select(line => line.Split('\t')).ToList();
            }
            finally
            {
                File.Delete(path);
            }
        }

        static Dictionary<int, string[]> Elements(List<string[]> records)
        {
            return records.Where(r => r[0] == "ELEMENT").ToDictionary(r => int.Parse(r[2]), r => r.Skip(3).ToArray());
        }

        [Fact]
        public void ExportWritesProjectSelectedStoreysAndEachElementWithTypeStoreyAndGeometry()
        {
            // F3 is not selected; the slab under F2 is taken as a product that collects floors would
            List<string[]> records = Export("F3", data =>
            {
                if (data.UniqueID != -1) return;
                Element slab = data.Document.GetElement(new ElementId(1101));
                FamilyTag tag = new FamilyTag("混凝土楼板-150mm", 110, "");
                data.SymbolTable[tag] = new HashSet<Element>(new[] { slab }, ElementComparer.Comparer);
                data.GLDTypeTable[tag] = "现浇板";
                data.SelectElement.Add(slab);
            });

            Assert.Equal(new[] { "GFC2", "1" }, records[0]);
            Assert.Equal(new[] { "PROJECT", "示例办公楼" }, records[1]);
            Assert.Equal(new[] { "F1|0", "F1-SampleLink|0", "F2|3600", "F2-SampleLink|3600", "屋顶|10800" },
                records.Where(r => r[0] == "STOREY").Select(r => r[1] + "|" + r[2]));

            Dictionary<int, string[]> elements = Elements(records);
            Assert.Equal(new[] { 1101, 1200, 2000, 2001, 2002, 2010, 2011, 2012, 2100, 2101, 2110, 2200, 2201, 3000, 3001, 3002, 3100, 3101, 3102 },
                elements.Keys.OrderBy(id => id));
            // GLD type, type name, storey (that of the box centre: the vertical pipe's is on F2, the
            // slab's below F2), (material), geometry; a fitting regrouped under its pipe's category
            // keeps its GLD type
            Assert.Equal(new[] { "管件", "排水三通", "F1" }, elements[2110].Take(3));
            // a linked element sits on its own document's storey, in host coordinates
            Assert.Equal(new[] { "9000", "管道(给排水)", "给水管", "F1-SampleLink", "PPR", "LINE", "500,13000,2800", "5500,13000,2800" },
                records.Single(r => r[0] == "ELEMENT" && r[2] == "1200").Where((f, i) => i == 1 || i >= 3).Take(8));
            Assert.Equal(new[] { "管道(给排水)", "排水管", "F2" }, elements[2011].Take(3));
            Assert.Equal(new[] { "通风管道", "送风管", "F2", "LINE", "6000,4315,6400", "6000,7000,6400", "CstRect", "630", "400" },
                elements[3002].Take(3).Concat(elements[3002].Skip(4)));
            Assert.Equal(new[] { "卫生器具", "坐便器-标准", "F2", "SOLID", "0.21", "8800,7150,3600", "9200,7850,4350" },
                elements[2201].Take(3).Concat(elements[2201].Skip(4)));
            Assert.Equal(new[] { "现浇板", "混凝土楼板-150mm", "F1", "混凝土", "SLAB", "150", "-100,-100,3450;-100,8100,3450;12100,8100,3450;12100,-100,3450" },
                elements[1101]);

            // the equipment and duct on F3 are left out, and the report has them
            ExportResult result = ExportResult.Last;
            Assert.Equal(5, result.Counts["管道(给排水)"]["F1"]);
            Assert.Equal(1, result.Counts["管道(给排水)"]["F2"]);
            Assert.False(result.Counts.ContainsKey("通风设备"));
            Assert.Contains(result.LeftOut, e => e.Id.IntegerValue == 4000);
            Assert.Contains(result.LeftOut, e => e.Id.IntegerValue == 3010);
            Assert.DoesNotContain(result.LeftOut, e => e.Id.IntegerValue == 2011);
        }

        [Fact]
        public void AnElementWhoseTypeHasNoGldTypeIsLeftOut()
        {
            List<string[]> records = Export(null, data =>
            {
                foreach (FamilyTag tag in data.GLDTypeTable.Keys.Where(t => t.Name == "台式洗脸盆").ToList())
                    data.GLDTypeTable[tag] = "";
            });

            Assert.False(Elements(records).ContainsKey(2200));
            Assert.Contains(ExportResult.Last.LeftOut, e => e.Id.IntegerValue == 2200);
            Assert.Equal(1, ExportResult.Last.Counts["卫生器具"]["F2"]);
        }

        [Fact]
        public void RoundPipesAxisAndSectionComeOutAsTheModelGivesThem()
        {
            Dictionary<int, string[]> elements = Elements(Export(null));

            List<XElement> pipes = XDocument.Load(SamplePath).Root.Elements("Element").Where(e => (string)e.Attribute("class") == "Pipe").ToList();
            Assert.Equal(6, pipes.Count);
            foreach (XElement pipe in pipes)
            {
                XElement line = pipe.Element("Line");
                string radius = ((int)pipe.Element("Sweep").Attribute("d") / 2).ToString();
                Assert.Equal(new[] { "LINE", (string)line.Attribute("from"), (string)line.Attribute("to"), "CstCircle", radius, radius },
                    elements[(int)pipe.Attribute("id")].Skip(4));
            }
        }
    }
}
