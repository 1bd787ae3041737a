using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Revit2GFCControls.NavigationPage;
using Revit2GFCCore;

namespace Revit2GFC.Tests
{
    /// <summary>
    /// Answers the windows the add-in opens as a user would: an answer waits until a matching window
    /// is open, then sets its fields and presses its buttons. Answers are given before the code that
    /// opens the window runs; they act inside its modal loop.
    /// </summary>
    static class Ui
    {
        public static void Answer(Func<Form, bool> match, Action<Form> act)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form == null)
                    return;
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        public static void Answer<T>(Action<T> act) where T : Form
        {
            Answer(f => f is T, f => act((T)f));
        }

        /// <summary>Answers the next message box with the button of that text ("OK", "Cancel", …); returns its text.</summary>
        public static Func<string> AnswerMessage(string button)
        {
            string text = null;
            Answer(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                // Mono's message box paints its text itself rather than in a label.
                text = (string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f);
                f.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            });
            return () => text;
        }

        /// <summary>Answers the save dialog with the path in its file-name box and its Save button.</summary>
        public static void AnswerSave(string path)
        {
            Answer(f => f.Text == "Save As", f =>
            {
                Descend(f).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Descend(f).OfType<Button>().Single(b => b.Text == "Save").PerformClick();
            });
        }

        static IEnumerable<Control> Descend(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descend(c)));
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void Press(Control parent, string name)
        {
            Find<Button>(parent, name).PerformClick();
        }

        /// <summary>The grid row whose cell in that column shows the text.</summary>
        public static DataGridViewRow Row(DataGridView grid, string column, string text)
        {
            return grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[column].Value == text);
        }
    }

    /// <summary>
    /// The add-in's start assembly as Revit loads it: from the plugin root's bin folder, whose
    /// parent its commands take as the plugin root.
    /// </summary>
    static class AddIn
    {
        static AddIn()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => new AssemblyName(e.Name).Name == "Revit2GFCUI"
                ? Assembly.LoadFrom(Path.Combine(Sample.PluginRoot, "bin", "Revit2GFCUI.dll")) : null;
        }

        /// <summary>Called before a test that uses the start assembly.</summary>
        public static void Load() { }
    }

    /// <summary>The sample model and the plugin root of the checkout.</summary>
    static class Sample
    {
        public static readonly string PluginRoot = FindPluginRoot();

        static string FindPluginRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(Sample).Assembly.CodeBase).LocalPath));
            while (!File.Exists(Path.Combine(dir.FullName, "plugin", "ProductConfig.xml")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "plugin");
        }

        /// <summary>A copy of the sample and its link in a new folder; returns the sample's path.</summary>
        public static string Copy()
        {
            string dir = Path.Combine(Path.GetTempPath(), "Sample-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(PluginRoot), "*.model.xml"))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return Path.Combine(dir, "Sample.model.xml");
        }

        /// <summary>Opens the model and loads it as the commands do (plugin root, project name, Start).</summary>
        public static Document Start(string path)
        {
            Global.Current().Init(PluginRoot);
            Document doc = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
            Global.Current().ProjectName = doc.ProjectInformation.Name;
            RevitController.Start(doc);
            return doc;
        }

        /// <summary>Runs the TMEC wizard as ExportCommand does: in a committed group, choices stored only on OK.</summary>
        public static DialogResult RunWizard(Document doc, Action<Form> answer)
        {
            Ui.Answer<WizardFrom_TMEC>(answer);
            using (TransactionGroup group = new TransactionGroup(doc))
            {
                group.Start();
                WizardFrom_TMEC wizard = new WizardFrom_TMEC();
                wizard.ShowDialog();
                wizard.setExportInfo(wizard.DialogResult == DialogResult.OK);
                group.Commit();
                return wizard.DialogResult;
            }
        }
    }
}
