/*
 * Exercises the Controls part on copies of the sample model: the model check and its dockable
 * pane, edits fed through the document-change responses into the loaded RevitData tables, and the
 * visibility tree that hides the elements of unticked storeys and types in the active view. Each
 * test opens its own copy. Several tests check that state stored in the document, such as the
 * changed flag and the visibility choices, comes back after save and reopen through Sample.Start.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Revit2GFCControls;
using Revit2GFCControls.DocumentChanged;
using Revit2GFCControls.ElementVisibility;
using Revit2GFCControls.ModelCheckReport.Utility;
using Revit2GFCCore;
using Revit2GFCModel;
using Revit2GFCModel.MCRModel;
using Revit2GFCUI;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Revit2GFC.Tests
{
    /// <summary>
    /// The Controls part's API, model check, element visibility and document-change responses on
    /// the sample model, as the start's commands and event handlers join them.
    /// </summary>
    [Collection("RevitModel")]
    public class DocumentTests
    {
        public DocumentTests()
        {
            AddIn.Load();
        }

        /// <summary>A pane as the start registers it; its WPF view cannot load here.</summary>
        class Pane : IDockablePaneProvider
        {
            /// <summary>
            /// Sets up nothing; the check needs only the registration under the GQI pane id, so
            /// that the pane can be found and shown.
            /// </summary>
            public void SetupDockablePane(DockablePaneProviderData data) { }
        }

        /// <summary>The model check after the setup, as a user runs them; null: no setup.</summary>
        static string[] ModelCheck(string path, Action<Form> setup)
        {
            Application app = new Application();
            UIApplication uiApp = new UIApplication(app);
            Document doc = uiApp.OpenAndActivateDocument(path).Document;
            // Registered before the check runs, as the start would do, since the assertion that
            // follows looks the pane up by this id.
            new UIControlledApplication(app).RegisterDockablePane(Globals.GetCurrentPaneId("GQI"), "模型检查报告", new Pane());
            Revit2GFCControlsAPI.CommandInit(Sample.PluginRoot, doc);
            if (setup != null)
            {
                Sample.RunWizard(doc, setup);
                // the check's command loads the data again, with the setup's choices stored in the document
                Revit2GFCControlsAPI.CommandInit(Sample.PluginRoot, doc);
            }
            Revit2GFCControlsAPI.ModelCheckCommand(uiApp);
            Assert.True(uiApp.GetDockablePane(Globals.GetCurrentPaneId("GQI")).IsShown());
            // Each item becomes CheckName|Document|ElementId|Type|Storey; an element on no storey
            // gives an empty last field.
            return ModelCheckResult.Last.Items.Select(i => string.Join("|", i.CheckName, i.Document, i.ElementId, i.Type, i.Storey)).ToArray();
        }

        [Fact]
        public void TheModelCheckListsTheElementsOfATypeSetToNoGldTypeAndShowsItsPane()
        {
            Assert.Equal(new[] { "构件类型未设置导出类型|Sample|2201|坐便器-标准|F2" }, ModelCheck(Sample.Copy(), f =>
            {
                // An empty GLDType on this type's row is what the check reports as a type set to
                // no export type; the expected list holds element 2201 alone.
                Ui.Row(Ui.Find<DataGridView>(f, "typeGrid"), "Type", "坐便器-标准").Cells["GLDType"].Value = "";
                Ui.Press(f, "okButton");
            }));
        }

        [Fact]
        public void AnElementOnNoStoreyIsListedToo()
        {
            string path = Path.Combine(Path.GetDirectoryName(Sample.Copy()), "NoStorey.model.xml");
            // A model with one type and one element and no levels at all, so the element's box
            // lies on no storey.
            File.WriteAllText(path, "<Model><Type id='1' class='FamilySymbol' category='OST_MechanicalEquipment' family='风机' name='FP'/>"
                + "<Element id='2' type='1' at='0,0,0'><Box min='0,0,0' max='100,100,100'/></Element></Model>");
            Assert.Equal(new[] { "构件不在任何楼层|NoStorey|2|FP|" }, ModelCheck(path, null));
        }

        [Fact]
        public void EditsInTransactionsUpdateTheDataAndTheChangedFlagSurvivesSaveAndReopen()
        {
            string path = Sample.Copy();
            Document doc = Sample.Start(path);
            UIControlledApplication ui = new UIControlledApplication(doc.Application);
            // Subscribed only around the transaction, so the change handler updates the tables on
            // Commit; finally unsubscribes it even if the edit throws.
            ApplicationEventResponse.GetInstance().Subscribe(ui);
            Pipe pipe;
            try
            {
                Transaction transaction = new Transaction(doc, "edit");
                transaction.Start();
                // Creates a pipe from (1,20,9) to (10,20,9) with pipe type 120 on level 20, then
                // deletes wall 1000 and valve 2101 in the same transaction.
                pipe = Pipe.Create(doc, ElementId.InvalidElementId, new ElementId(120), new ElementId(20), new XYZ(1, 20, 9), new XYZ(10, 20, 9));
                doc.Delete(new ElementId(1000));
                doc.Delete(new ElementId(2101));
                transaction.Commit();
            }
            finally
            {
                // the saving, opening and view handlers show the WPF pane, which cannot load here
                ApplicationEventResponse.GetInstance().UnSubscribe(ui);
            }

            RevitData host = RevitModel.Current().RevitDataCollection[0];
            FamilyTag supply = host.SymbolTable.Keys.Single(t => t.Name == "给水管");
            Assert.Contains(pipe, host.SymbolTable[supply]);
            Assert.Equal("管道(给排水)", host.GLDTypeTable[supply]);
            // The new pipe's storey entry is the id of the level it was created on, 20.
            Assert.Equal(20, host.FloorBelongTable[pipe.Id.IntegerValue]);
            Assert.DoesNotContain(host.SymbolTable.Values.SelectMany(e => e), e => e.Id.IntegerValue == 2101);
            Assert.True(RevitModel.Current().DocumentChanged);

            // Called before Save, so the changed flag is stored in the document and
            // StoragerManager reads it back after the reopen.
            Revit2GFCControlsAPI.DocumnetSave(doc);
            doc.Save();
            doc.Close(false);
            Document reopened = Sample.Start(path);
            Assert.True(StoragerManager.GetInstance(reopened).GetIsDocumentChanged());
            // Counted from the data that Sample.Start builds afresh from the reopened file.
            Assert.Equal(4, RevitModel.Current().RevitDataCollection[0].SymbolTable.Single(s => s.Key.Name == "给水管").Value.Count);
        }

        [Fact]
        public void ARegroupedFittingKeepsItsGroupWhenModifiedAndOnlyDataChangesMarkTheModel()
        {
            Sample.Start(Sample.Copy());
            RevitModel.Current().DocumentChanged = false;
            RevitData host = RevitModel.Current().RevitDataCollection[0];

            ChangedResponseFactory factory = new ChangedResponseFactory();
            // A modification of fitting 2100 must keep the category group it was regrouped under
            // and its GLD type, and must leave the changed flag false.
            factory.CreateResponse(DocumentChangedType._Modified_, new[] { new ElementId(2100) });
            factory.Run();
            Assert.Equal("给排水", host.SymbolTable.Single(s => s.Value.Any(e => e.Id.IntegerValue == 2100)).Key.GldCategory);
            Assert.Equal("管件", RevitController.GetGLDType(host.Document.GetElement(new ElementId(2100)), host));
            Assert.False(RevitModel.Current().DocumentChanged);

            // a deleted wall was never exported; a deleted valve leaves the data
            factory = new ChangedResponseFactory();
            factory.CreateResponse(DocumentChangedType._Del_, new[] { new ElementId(1000) });
            factory.Run();
            Assert.False(RevitModel.Current().DocumentChanged);
            factory.CreateResponse(DocumentChangedType._Del_, new[] { new ElementId(2101) });
            factory.Run();
            Assert.True(RevitModel.Current().DocumentChanged);
            Assert.DoesNotContain(host.SymbolTable.Keys, t => t.Name == "DN100");
        }

        [Fact]
        public void UntickedStoreysAndTypesHideTheirElementsInTheActiveViewAndComeBackAfterReopen()
        {
            string path = Sample.Copy();
            Document doc = Sample.Start(path);
            // The wizard is accepted with its defaults, which set the storeys and types that the
            // visibility tree starts from.
            Sample.RunWizard(doc, f => Ui.Press(f, "okButton"));
            RevitData host = RevitModel.Current().RevitDataCollection[0];
            Element[] elements = host.SymbolTable.Values.SelectMany(e => e).ToArray();

            VisibilityTree tree = VisibilityTree.Load();
            VisibilityItem f2 = tree.Storeys.Single(s => s.Name == "F2");
            // Setting Visible hides elements at once: each element whose storey is 21 (F2) must be
            // hidden and every other one shown.
            f2.Visible = false;
            Assert.Contains(elements, e => host.FloorBelongTable[e.Id.IntegerValue] == 21);
            Assert.All(elements, e => Assert.Equal(host.FloorBelongTable[e.Id.IntegerValue] == 21, e.IsHidden(doc.ActiveView)));

            tree.Types.Single(g => g.Key == "通风管道").Value.Single(t => t.Name == "送风管").Visible = false;
            f2.Visible = true;
            // With F2 shown again and the supply-duct type unticked, only ducts 3000, 3001 and
            // 3002 stay hidden.
            Assert.Equal(new[] { 3000, 3001, 3002 }, elements.Where(e => e.IsHidden(doc.ActiveView)).Select(e => e.Id.IntegerValue).OrderBy(i => i));

            // UpLoad stores the tree in the document so that Save keeps it. After the reopen, F2
            // is visible, the duct type is still unticked, and duct 3000 is hidden again.
            VisibilityTree.UpLoad();
            doc.Save();
            doc.Close(false);
            Document reopened = Sample.Start(path);
            tree = VisibilityTree.Load();
            Assert.True(tree.Storeys.Single(s => s.Name == "F2").Visible);
            Assert.False(tree.Types.SelectMany(g => g.Value).Single(t => t.Name == "送风管").Visible);
            Assert.True(reopened.GetElement(new ElementId(3000)).IsHidden(reopened.ActiveView));
        }
    }
}
