/*
 * Drives the two export commands through Execute on copies of the sample model. The Ui helpers
 * register answers for the command's dialogs before each call, since the dialogs open during it.
 * Run checks the success result, the finished message and that closing the export report disposes
 * its window, then returns the written file's lines, which are compared with the example block in
 * the README. The other tests make the write fail by saving under /proc, and check that no handler
 * is left on the host's FailuresProcessing field, which is read by reflection.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Revit2GFCControls;
using Revit2GFCModel;
using Xunit;

namespace Revit2GFC.Tests
{
    /// <summary>
    /// The start's commands that run to the end here, through Execute with the host's command data on
    /// the sample model, their dialogs answered as a user would.
    /// </summary>
    [Collection("RevitModel")]
    public class CommandTests
    {
        public CommandTests()
        {
            AddIn.Load();
        }

        /// <summary>Runs the command with the sample open and active; the setup unticks F3, the file is
        /// saved under a new name and the finished message is confirmed. Returns the written records.</summary>
        static string[] Run(IExternalCommand command, System.Type setup)
        {
            string path = Sample.Copy(), gfc2 = Path.ChangeExtension(path, ".gfc2");
            UIApplication uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            uiApp.OpenAndActivateDocument(path);
            // Cleared so the command skips the changed-model path; the last test sets the flag to
            // true to take that path, where a Yes/No message comes first.
            RevitModel.Current().DocumentChanged = false;
            // The answers are registered before Execute is called, because the setup form, the
            // save dialog and the message box all open inside that call.
            Ui.Answer(f => f.GetType() == setup, f =>
            {
                Ui.Row(Ui.Find<DataGridView>(f, "floorGrid"), "Name", "F3").Cells["Selected"].Value = false;
                Ui.Press(f, "okButton");
            });
            Ui.AnswerSave(gfc2);
            // finished is called only after Execute returns, and gives the text that the message
            // box showed.
            System.Func<string> finished = Ui.AnswerMessage("OK");
            string message = "";
            Assert.Equal(Result.Succeeded, command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));
            Assert.Contains("Export Succeeded", finished());
            // Single requires exactly one open window with this title, and CloseReport must
            // dispose it: a form left in OpenForms would keep the host's wait loop running after
            // the command.
            Form report = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f.Text == "导出报告");
            ExportReportUtil.CloseReport();
            Assert.True(report.IsDisposed);
            return File.ReadAllLines(gfc2);
        }

        /// <summary>The README's example records.</summary>
        static void AssertReadmeExample(string[] records)
        {
            string readme = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Sample.PluginRoot), "README.md"));
            // The example runs from the line starting with GFC2, a tab and 1, up to the closing
            // code fence. Its seven non-ELEMENT lines (header, project, storeys) must match the
            // file's in order, while every example ELEMENT line need only appear somewhere among
            // the file's records.
            string[] example = readme.Substring(readme.IndexOf("GFC2\t1")).Split('\n').TakeWhile(l => !l.StartsWith("```")).ToArray();
            Assert.Equal(7, example.Count(l => !l.StartsWith("ELEMENT")));
            Assert.Equal(example.Where(l => !l.StartsWith("ELEMENT")), records.Where(l => !l.StartsWith("ELEMENT")));
            Assert.Subset(records.ToHashSet(), example.Where(l => l.StartsWith("ELEMENT")).ToHashSet());
        }

        [Fact]
        public void ExportCommandRunsTheWizardAndWritesTheFile()
        {
            AssertReadmeExample(Run(new Revit2GFCUI.ExportCommand(), typeof(Revit2GFCControls.NavigationPage.WizardFrom_TMEC)));
        }

        [Fact]
        public void ProjectSetCommandRunsTheLegacySetupAndWritesTheFile()
        {
            AssertReadmeExample(Run(new Revit2GFCUI.ProjectSetCommand(), typeof(ExportFrm)));
        }

        /// <summary>The handlers on the host's failure processing; null once no command holds one.</summary>
        static System.Delegate FailureHandlers(UIApplication uiApp)
        {
            // Reads the private FailuresProcessing field of the host Application; null means every
            // handler the command added was removed again, even on the failed path.
            return (System.Delegate)typeof(Autodesk.Revit.ApplicationServices.Application)
                .GetField("FailuresProcessing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(uiApp.Application);
        }

        [Theory]
        [InlineData(typeof(Revit2GFCUI.ExportCommand), typeof(Revit2GFCControls.NavigationPage.WizardFrom_TMEC))]
        [InlineData(typeof(Revit2GFCUI.ProjectSetCommand), typeof(ExportFrm))]
        public void AnExportThatCannotWriteTheFileIsShownAsFailed(System.Type command, System.Type setup)
        {
            UIApplication uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            uiApp.OpenAndActivateDocument(Sample.Copy());
            RevitModel.Current().DocumentChanged = false;
            // The setup is accepted with its default choices.
            Ui.Answer(f => f.GetType() == setup, f => Ui.Press(f, "okButton"));
            // No file can be created under /proc, so the export's write fails, and the command
            // must return Failed and show the failure message.
            Ui.AnswerSave("/proc/Sample.gfc2");
            System.Func<string> shown = Ui.AnswerMessage("OK");
            string message = "";
            Assert.Equal(Result.Failed, ((IExternalCommand)System.Activator.CreateInstance(command)).Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));
            Assert.StartsWith("导出失败!", shown());
            Assert.Null(FailureHandlers(uiApp));
        }

        [Theory]
        [InlineData("Yes")]
        [InlineData("No")]
        public void ProjectSetCommandOnAChangedModelLeavesNoFailureHandler(string answer)
        {
            UIApplication uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            uiApp.OpenAndActivateDocument(Sample.Copy());
            RevitModel.Current().DocumentChanged = true;
            Ui.AnswerMessage(answer);
            // Yes opens the wizard, which is cancelled here; No opens nothing. Both paths must
            // still return Succeeded and leave no failure handler behind.
            if (answer == "Yes")
                Ui.Answer<Revit2GFCControls.NavigationPage.WizardFrom>(f => Ui.Press(f, "cancelButton"));
            string message = "";
            Assert.Equal(Result.Succeeded, new Revit2GFCUI.ProjectSetCommand().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));
            Assert.Null(FailureHandlers(uiApp));
        }
    }
}
