using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Revit2GFCCore;
using Revit2GFCCore.ElementTransformation;
using Revit2GFCModel;
using Revit2GFCModel.MCRModel;
using Revit2GFCControls.ModelCheckReport.Utility;

namespace Revit2GFCControls
{
    /// <summary>
    /// What the start's commands and document events ask of the part: loading and saving a
    /// document's data, and the model check.
    /// </summary>
    public static class Revit2GFCControlsAPI
    {
        /// <summary>The model check's checks, by their number in ProductConfig.xml's CheckContent.</summary>
        static readonly Dictionary<int, string> Checks = new Dictionary<int, string>
        {
            { 1, "构件类型未设置导出类型" },
            { 2, "构件不在任何楼层" },
        };

        /// <summary>
        /// Sets the plugin root and loads the document's data; RevitController.Start reads the
        /// configuration first, so the product and ChangeProduct are current too.
        /// </summary>
        public static void CommandInit(string rootPath, Document doc)
        {
            Global.Current().Init(rootPath);
            RevitController.Start(doc);
        }

        /// <summary>Loads the document's data and the settings stored with it.</summary>
        /// <param name="save">Store the GLD types of the document loaded before first.</param>
        public static void DocumnetInit(Document doc, bool save)
        {
            RevitController.Start(doc, save);
        }

        /// <summary>
        /// Stores the add-in's data of the loaded document in it, in one transaction: the GLD
        /// types, the conversion data, the storey assignments and the changed flag. Another
        /// document is left alone, as the loaded data is not its own.
        /// </summary>
        public static void DocumnetSave(Document doc)
        {
            if (doc != RevitModel.Current().CurDocument)
                return;
            Transaction transaction = new Transaction(doc, "Revit2GFC");
            transaction.Start();
            StoragerManager storager = StoragerManager.GetInstance(doc);
            storager.SetGLDTypeTable();
            storager.SetElementTransData();
            storager.SetFloorBelongData();
            storager.SetIsDocumentChanged(RevitModel.Current().DocumentChanged);
            transaction.Commit();
        }

        /// <summary>
        /// Runs the checks that the configuration lists on the loaded data and shows the report
        /// pane of the product, which shows the new result.
        /// </summary>
        public static void ModelCheckCommand(UIApplication app)
        {
            ModelCheckResult result = new ModelCheckResult();
            foreach (int check in RevitModel.Current().CheckContents.Where(Checks.ContainsKey))
            {
                foreach (RevitData data in RevitModel.Current().RevitDataCollection)
                {
                    FloorManger floorManager = new FloorManger(data.Levels);
                    IEnumerable<Element> elements = check == 1 ? data.FilterElementByGLDType_All(new[] { "" }) : data.SymbolTable.Values.SelectMany(e => e);
                    foreach (Element element in elements)
                    {
                        RFloor floor = floorManager.FindFloor(element);
                        if (check == 2 && floor != null)
                            continue;
                        result.Items.Add(new ModelCheckItem
                        {
                            CheckName = Checks[check],
                            Document = RevitController.GetDocName(data.Document),
                            ElementId = element.Id.IntegerValue,
                            Type = ElementTransUtility.GetFamilyTag(data, element).Name,
                            Storey = floor == null ? "" : floor.Name,
                        });
                    }
                }
            }
            ModelCheckResult.Publish(result);
            app.GetDockablePane(Globals.GetCurrentPaneId(RevitModel.Current().ProductName)).Show();
        }
    }
}
