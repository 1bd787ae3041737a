using System.Drawing;
using System.Windows.Forms;
using Revit2GFCModel;
using Revit2GFCControls.Res;

namespace Revit2GFCControls
{
    /// <summary>
    /// The About window: the texts that ConfigUtil.ReadConfig reads from ProductConfig.xml and
    /// version.ini. One window at a time; a new one once the last was closed.
    /// </summary>
    public class AboutRevit2GFC : Form
    {
        static AboutRevit2GFC instance;

        public static AboutRevit2GFC GetInstance()
        {
            // A closed form can be disposed while the static field still holds it, and a disposed
            // form cannot be shown again, so a new one is built in that case.
            if (instance == null || instance.IsDisposed)
                instance = new AboutRevit2GFC();
            return instance;
        }

        private AboutRevit2GFC()
        {
            RevitModel model = RevitModel.Current();
            Text = "关于 " + model.Title;
            Size = new Size(420, 260);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(12) };
            // A zero height in MaximumSize caps only the width, so long texts wrap onto more lines
            // within the 420-pixel window.
            foreach (string line in new[] { model.Title, "版本 " + model.Version, model.CopyRight, model.Company, model.Descript })
                panel.Controls.Add(new Label { Text = line, AutoSize = true, MaximumSize = new Size(380, 0) });
            Button ok = new Button { Text = Captions.OK, DialogResult = DialogResult.OK };
            // DialogResult alone closes the form only when it is shown modally; this handler also
            // closes it when it is shown modelessly.
            ok.Click += (s, e) => Close();
            panel.Controls.Add(ok);
            Controls.Add(panel);
        }
    }
}
