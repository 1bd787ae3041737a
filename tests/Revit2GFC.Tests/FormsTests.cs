/*
 * Drives the add-in's Windows Forms on the sample model. Each test starts the sample from a path
 * returned by Sample.Copy and opens a form through Sample.RunWizard or Ui.Answer. Inside the
 * callback it sets cells and boxes found by control name, then presses a button. Afterwards it
 * checks what reached RevitModel, the data stored in the document, the export records or the
 * report form. Membership of the RevitModel collection keeps xUnit from running these tests in
 * parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Revit2GFCControls;
using Revit2GFCControls.NavigationPage;
using Revit2GFCCore;
using Revit2GFCModel;
using Revit2GFCModel.MCRModel;
using Revit2GFCUI;
using Xunit;

namespace Revit2GFC.Tests
{
    /// <summary>
    /// The Windows Forms of the Controls part on the sample model, answered through their controls.
    /// </summary>
    [Collection("RevitModel")]
    public class FormsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so AddIn.Load runs before each one.
        /// </summary>
        public FormsTests()
        {
            AddIn.Load();
        }

        /// <summary>
        /// Runs the GQI exporter into a temp file and returns every line split on tabs. Callers
        /// pick rows by the first field, such as ELEMENT, and read the element id from the third
        /// field.
        /// </summary>
        static List<string[]> Export()
        {
            string path = Path.GetTempFileName();
            new RevitExport.GQI.GfcExporter().Export(path, false);
            List<string[]> records = File.ReadAllLines(path).Select(l => l.Split('\t')).ToList();
            // ToList has already read every line into memory, so the file can be removed before
            // returning.
            File.Delete(path);
            return records;
        }

        [Fact]
        public void TheWizardsChoicesReachTheExportAndComeBackWhenTheModelIsOpenedAgain()
        {
            string path = Sample.Copy();
            Document doc = Sample.Start(path);
            // The callback runs while the wizard is open. RunWizard hands back the dialog result,
            // which is OK here because the callback ends by pressing okButton.
            Assert.Equal(DialogResult.OK, Sample.RunWizard(doc, f =>
            {
                DataGridView floors = Ui.Find<DataGridView>(f, "floorGrid"), types = Ui.Find<DataGridView>(f, "typeGrid");
                // Six storeys are expected: the host's four first, then the two from the linked
                // model, all ticked at the start.
                Assert.Equal(new[] { "F1", "F2", "F3", "屋顶", "F1-SampleLink", "F2-SampleLink" }, floors.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Name"].Value));
                Assert.Equal("3.6", Ui.Row(floors, "Name", "F2").Cells["Elevation"].Value);
                Assert.All(floors.Rows.Cast<DataGridViewRow>(), r => Assert.Equal(true, r.Cells["Selected"].Value));
                // Unticking F3 must change the export, which is then expected to leave out element
                // 4000.
                Ui.Row(floors, "Name", "F3").Cells["Selected"].Value = false;
                // The GLD type combo for 排水管 offers an empty entry and two pipe types. Picking
                // 管道(消防) is expected to reach element 2010, while element 2000 keeps 管道(给排水).
                DataGridViewComboBoxCell pipeType = (DataGridViewComboBoxCell)Ui.Row(types, "Type", "排水管").Cells["GLDType"];
                Assert.Equal(new[] { "", "管道(给排水)", "管道(消防)" }, pipeType.Items.Cast<string>());
                pipeType.Value = "管道(消防)";
                // The wall reference set here has to survive the save and reopen below.
                Ui.Find<NumericUpDown>(f, "wallRefBox").Value = 120;
                Ui.Press(f, "okButton");
            }));

            // Maps each exported element id to the fields after it, so index 0 is the GLD type
            // written for that element.
            Dictionary<int, string[]> elements = Export().Where(r => r[0] == "ELEMENT").ToDictionary(r => int.Parse(r[2]), r => r.Skip(3).ToArray());
            Assert.DoesNotContain(4000, elements.Keys);
            Assert.Equal("管道(消防)", elements[2010][0]);
            Assert.Equal("管道(给排水)", elements[2000][0]);
            // Exactly one count key of this export contains 消防, and it must be the type chosen in
            // the wizard.
            Assert.Equal(new[] { "管道(消防)" }, ExportResult.Last.Counts.Keys.Where(k => k.Contains("消防")));
            // The document is saved and then closed without saving again, so the reopened document
            // reads the wizard's choices from the file at path.
            doc.Save();
            doc.Close(false);

            Document reopened = Sample.Start(path);
            // Once the wizard's OK has stored data, the reopened document no longer counts as a
            // first open, and its wall reference comes back as 120.
            Assert.False(StoragerManager.GetInstance(reopened).GetIsFirstOpen());
            Assert.Equal(120, RevitModel.Current().WallRefValue);
            // The second wizard must show the earlier choices: only F3 unticked, the fire pipe
            // type kept, and 120 in the wall box. Cancel closes it without changes.
            Assert.Equal(DialogResult.Cancel, Sample.RunWizard(reopened, f =>
            {
                DataGridView floors = Ui.Find<DataGridView>(f, "floorGrid");
                Assert.Equal(new[] { "F3" }, floors.Rows.Cast<DataGridViewRow>().Where(r => !(bool)r.Cells["Selected"].Value).Select(r => r.Cells["Name"].Value));
                Assert.Equal("管道(消防)", Ui.Row(Ui.Find<DataGridView>(f, "typeGrid"), "Type", "排水管").Cells["GLDType"].Value);
                Assert.Equal(120, Ui.Find<NumericUpDown>(f, "wallRefBox").Value);
                Ui.Press(f, "cancelButton");
            }));
        }

        [Fact]
        public void CancelLeavesTheModelAndTheDocumentAsTheyWere()
        {
            string path = Sample.Copy();
            Document doc = Sample.Start(path);
            // Every storey is unticked and a pipe type is cleared, but cancelling must discard
            // both changes.
            Assert.Equal(DialogResult.Cancel, Sample.RunWizard(doc, f =>
            {
                foreach (DataGridViewRow row in Ui.Find<DataGridView>(f, "floorGrid").Rows)
                    row.Cells["Selected"].Value = false;
                Ui.Row(Ui.Find<DataGridView>(f, "typeGrid"), "Type", "给水管").Cells["GLDType"].Value = "";
                Ui.Press(f, "cancelButton");
            }));

            // Entry 0 of RevitDataCollection is taken as the host model's data.
            RevitData host = RevitModel.Current().RevitDataCollection[0];
            Assert.Equal("管道(给排水)", host.GLDTypeTable.Single(t => t.Key.Name == "给水管").Value);
            Assert.Empty(host.SelectElement);
            // nothing was stored in the document
            Assert.True(StoragerManager.GetInstance(doc).GetIsFirstOpen());
            // Cancel stores nothing, so there is still no GLD type table in the document.
            Assert.Null(StoragerManager.GetInstance(doc).GetGLDTypeTable());
        }

        [Fact]
        public void TheFinishedMessageOpensTheReportOfTheLastExport()
        {
            Sample.Start(Sample.Copy());
            RevitData host = RevitModel.Current().RevitDataCollection[0];
            // The selection is filled directly rather than through the wizard: every level is
            // ticked and every element of every symbol is added. The export then gives
            // ExportResult.Last and the report something to show.
            host.Levels.ForEach(f => f.Selected = true);
            host.SelectElement.AddRange(host.SymbolTable.Values.SelectMany(e => e));
            Export();
            // m_UseTime is a static field that both the message and the report read. A fixed value
            // lets both texts be matched.
            ExportReportUtil.m_UseTime = "00:00:05";

            // The returned function is read after the message box has been answered with OK, and
            // yields the text that box showed.
            Func<string> message = Ui.AnswerMessage("OK");
            Assert.Equal(DialogResult.OK, MessagePop.Show(ExportReportUtil.m_UseTime, true));
            Assert.Contains("00:00:05", message());
            ExportReportUtil.ShowReport(0, false);
            // ShowReport has to leave a form titled 导出报告 among Application.OpenForms.
            Form report = Application.OpenForms.Cast<Form>().Single(f => f.Text == "导出报告");
            DataGridView counts = Ui.Find<DataGridView>(report, "countGrid");
            // The F1 row must read 管道(给排水), F1 and 5. Below that, countGrid must have one row per
            // element counted in the last export, and leftOutGrid must list element 4100.
            Assert.Equal(new object[] { "管道(给排水)", "F1", 5 }, Ui.Row(counts, "楼层", "F1").Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            Assert.Equal(ExportResult.Last.Counts.Sum(t => t.Value.Count), counts.Rows.Count);
            Assert.Contains(Ui.Find<DataGridView>(report, "leftOutGrid").Rows.Cast<DataGridViewRow>(), r => (int)r.Cells["ID"].Value == 4100);
            Assert.EndsWith("00:00:05", Ui.Find<Label>(report, "useTimeLabel").Text);

            // CloseReport must dispose the form, and Resert must clear ExportResult.Last, so later
            // code starts with no report.
            ExportReportUtil.CloseReport();
            Assert.True(report.IsDisposed);
            ExportReportUtil.Resert();
            Assert.Null(ExportResult.Last);
        }

        [Fact]
        public void RenamedFamilyTypesReachTheDataAndTheSavedFileAndRefusedNamesAreReported()
        {
            string path = Sample.Copy();
            Document doc = Sample.Start(path);
            Sample.RunWizard(doc, f =>
            {
                Ui.Row(Ui.Find<DataGridView>(f, "typeGrid"), "Type", "给水管").Cells["GLDType"].Value = "管道(消防)";
                Ui.Press(f, "okButton");
            });
            RevitData host = RevitModel.Current().RevitDataCollection[0];
            Func<string> message = Ui.AnswerMessage("OK");
            // The callback is set up for the next ModifyFamilyNameForm, which is the one shown
            // with ShowDialog below.
            Ui.Answer<ModifyFamilyNameForm>(f =>
            {
                DataGridView types = Ui.Find<DataGridView>(f, "typeGrid");
                Ui.Row(types, "Type", "给水管").Cells["Type"].Value = "给水管-PPR";
                Ui.Row(types, "Type", "回风管").Cells["Type"].Value = "送风管";
                Ui.Row(types, "Type", "排水管").Cells["Type"].Value = " ";
                Ui.Press(f, "okButton");
            });
            // the start's change responses run inside the rename's commit
            UIControlledApplication ui = new UIControlledApplication(doc.Application);
            // Unsubscribing in finally keeps the handlers from staying attached to the application
            // if the form throws.
            ApplicationEventResponse.GetInstance().Subscribe(ui);
            try
            {
                new ModifyFamilyNameForm(host).ShowDialog();
            }
            finally
            {
                ApplicationEventResponse.GetInstance().UnSubscribe(ui);
            }

            Assert.Contains("回风管 → 送风管", message());
            // The blank name shows as the space after the arrow, giving two spaces in a row.
            Assert.Contains("排水管 →  ", message());
            // Type 120 is found by id because its name has changed. Its elements 2000 to 2002, its
            // GLD type and its place in FamilyTable must all follow the new key.
            FamilyTag renamed = host.SymbolTable.Keys.Single(t => t.ID == 120);
            Assert.Equal("给水管-PPR", renamed.Name);
            Assert.Equal(new[] { 2000, 2001, 2002 }, host.SymbolTable[renamed].Select(e => e.Id.IntegerValue).OrderBy(i => i));
            Assert.Equal("管道(消防)", host.GLDTypeTable[renamed]);
            Assert.Contains(host.FamilyTable.Values, symbols => symbols.Contains(renamed));
            // OrderBy on n == "排水管" sorts false before true, so 回风管 comes first whatever order the
            // keys are in.
            Assert.Equal(new[] { "回风管", "排水管" }, host.SymbolTable.Keys.Where(t => t.ID == 121 || t.ID == 131).Select(t => t.Name).OrderBy(n => n == "排水管"));
            doc.Save();
            // Only the accepted rename is expected in the saved model text, as a name attribute.
            Assert.Contains("name=\"给水管-PPR\"", File.ReadAllText(path));
        }

        [Fact]
        public void AboutShowsTheConfiguredTextsAndOpensAnewOnceClosed()
        {
            // The config is read relative to the plugin root before the form is built, so its
            // labels carry the configured texts.
            Global.Current().Init(Sample.PluginRoot);
            ConfigUtil.ReadConfig("");
            AboutRevit2GFC about = AboutRevit2GFC.GetInstance();
            about.Show();
            // While the form is open, GetInstance must hand back the same form. After Close it
            // must build a new one.
            Assert.Same(about, AboutRevit2GFC.GetInstance());
            // The texts of the first container's child controls are joined with | in control
            // order, so the expected string also fixes that order.
            string texts = string.Join("|", about.Controls[0].Controls.Cast<Control>().Select(c => c.Text));
            Assert.Equal("Revit2GFC For GQI|版本 1.0.0|Copyright (C) 2026|Revit2GFC|把Revit模型中的安装构件导出为GFC文件，供安装算量使用。|确定", texts);
            about.Close();
            Assert.NotSame(about, AboutRevit2GFC.GetInstance());
        }
    }
}
