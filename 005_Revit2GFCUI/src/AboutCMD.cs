/*
 * Revit command that initializes shared plugin state from the install root, hides the current
 * product's dockable pane when the product has changed, and then shows the About window.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Revit2GFCCore;
using Revit2GFCControls;
using Revit2GFCControls.ModelCheckReport.Utility;
using Revit2GFCModel;

namespace Revit2GFCUI
{
    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    internal class AboutCMD : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            string path = Assembly.GetExecutingAssembly().Location;
            DirectoryInfo directory = new DirectoryInfo(path);
            // The assembly sits two folders below the plugin root: for
            // C:\Plugin\bin\Revit2GFCUI.dll, Parent is C:\Plugin\bin and Parent.Parent is
            // C:\Plugin.
            Global.Current().Init(directory.Parent.Parent.FullName);
            ConfigUtil.ReadConfig("");
            // ReadConfig runs before ChangeProduct and ProductName are read, and a null pane
            // lookup skips the Hide call.
            if (RevitModel.Current().ChangeProduct)
            {
                DockablePaneId id = Globals.GetCurrentPaneId(RevitModel.Current().ProductName);
                DockablePane paneshow = commandData.Application.GetDockablePane(id);
                if (paneshow != null)
                {
                    paneshow.Hide();
                }
            }
            var about = AboutRevit2GFC.GetInstance();
            about.Show();
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
