/*
 * Defines four Revit external commands: opening the help PDF, renaming families, running the model
 * check and exporting a GFC file. Each first sets the shared Global base directory to the parent
 * of this assembly's folder. Every command except help also starts the model, through
 * RevitController.Start or CommandInit. After that, if RevitModel reports ChangeProduct, the
 * model-check pane for the current product is hidden. All four run with manual transactions and
 * manual regeneration.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Revit2GFCControls;
using Revit2GFCCore;
using Revit2GFCControls.NavigationPage;
using Revit2GFCModel;
using System;
using System.IO;
using System.Windows.Forms;
using Revit2GFCControls.ModelCheckReport.Utility;

namespace Revit2GFCUI
{
    // Open the help document
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    public class openHelp : IExternalCommand
    {
        // execute methods
        public Result Execute(ExternalCommandData commandData, ref string messages, ElementSet elements)
        {
            Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument.Document;
            Autodesk.Revit.DB.ProjectInfo info = doc.ProjectInformation;
            // The project name is ProjectInformation.Name, or the document title when project
            // information is null; three of the four commands repeat this step.
            if (info == null)
            {
                Revit2GFCCore.Global.Current().ProjectName = doc.Title;
            }
            else
            {
                Revit2GFCCore.Global.Current().ProjectName = info.Name;
            }

            // Global init Base Directory
            string directedAssemblyDLL = System.Reflection.Assembly.GetExecutingAssembly().Location;
            DirectoryInfo targetDirectory = new DirectoryInfo(directedAssemblyDLL);
            Revit2GFCCore.Global.Current().Init((targetDirectory.Parent.Parent.FullName));
            Revit2GFCCore.ConfigUtil.ReadConfig("");

          // ChangeProduct is read from the model as it stands, because this command does not start
          // RevitController or CommandInit.
          if (RevitModel.Current().ChangeProduct)
          {
              DockablePaneId paneId = Globals.GetCurrentPaneId(RevitModel.Current().ProductName);
              DockablePane m_dockableForm = commandData.Application.GetDockablePane(paneId);
              if (m_dockableForm != null)
              {
                  m_dockableForm.Hide();
              }
          }

            // The help path joins WorkPath and the PDF name from the resources with a backslash.
            // The Process object is disposed right after Start, which releases its handle without
            // closing the program that opened the file.
            string helpFile = Revit2GFCCore.Global.Current().WorkPath + "\\" + global::Revit2GFCUI.Properties.Resources.RS_StandardPDFFileName;

            System.Diagnostics.Process ps = new System.Diagnostics.Process();
            ps.StartInfo.FileName = helpFile;
            ps.Start();
            ps.Dispose();
            return Result.Succeeded;
        }
    }

    // modify family name
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    public class changeFamilyName : IExternalCommand
	{
		// Execute methods
		public Result Execute(ExternalCommandData commandData, ref string messages, ElementSet elements)
		{
            Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument.Document;

            // Init
            string directedAssemblyDLL = System.Reflection.Assembly.GetExecutingAssembly().Location;
            DirectoryInfo targetDirectory = new DirectoryInfo(directedAssemblyDLL);
            Revit2GFCCore.Global.Current().Init((targetDirectory.Parent.Parent.FullName));
            // RevitController.Start runs before ChangeProduct and RevitDataCollection are read.
            // The form below takes the first RevitData, so the collection must hold at least one
            // entry by then.
            RevitController.Start(commandData.Application.ActiveUIDocument.Document, true);
          if (Revit2GFCModel.RevitModel.Current().ChangeProduct)
          {
              DockablePaneId paneId = Globals.GetCurrentPaneId(Revit2GFCModel.RevitModel.Current().ProductName);
              DockablePane m_dockableForm = commandData.Application.GetDockablePane(paneId);
              if (m_dockableForm != null)
              {
                  m_dockableForm.Hide();
              }
          }
            Autodesk.Revit.DB.ProjectInfo info = doc.ProjectInformation;
            if (info == null)
            {
                Revit2GFCCore.Global.Current().ProjectName = doc.Title;
            }
            else
            {
                Revit2GFCCore.Global.Current().ProjectName = info.Name;
            }

            ModifyFamilyNameForm form = new ModifyFamilyNameForm(Revit2GFCModel.RevitModel.Current().RevitDataCollection[0]);
			form.ShowDialog();
			form.Dispose();
			return Result.Succeeded;
		}
	}

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    public class MCDockablePane : IExternalCommand
    {
      // Execute methods
      public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
      {
          try
          {
              // Init
              string directedAssemblyDLL = System.Reflection.Assembly.GetExecutingAssembly().Location;
              DirectoryInfo targetDirectory = new DirectoryInfo(directedAssemblyDLL);
              // CommandInit receives the base directory and the active document in one call, and
              // it must run before ChangeProduct is read.
              Revit2GFCControlsAPI.CommandInit(targetDirectory.Parent.Parent.FullName, commandData.Application.ActiveUIDocument.Document);
            
              if (Revit2GFCModel.RevitModel.Current().ChangeProduct)
              {
                  DockablePaneId paneId = Globals.GetCurrentPaneId(Revit2GFCModel.RevitModel.Current().ProductName);
                  DockablePane m_dockableForm = commandData.Application.GetDockablePane(paneId);
                  if (m_dockableForm != null)
                  {
                      m_dockableForm.Hide();
                  }
              }
              UIApplication uiApp = commandData.Application;
              Revit2GFCControlsAPI.ModelCheckCommand(commandData.Application);
          }
          catch (Exception ex)
          {
              // Any exception from setup or the model check is shown in a Revit task dialog with
              // its message, and the command returns Failed.
              Autodesk.Revit.UI.TaskDialog.Show("错误", "获取可停靠对话框失败!"+ex.Message);
              return Result.Failed;
          }
          return Result.Succeeded;
      }

    }
    // Export the project
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	[Journaling(JournalingMode.NoCommandData)]
	public class GFCExporter : IExternalCommand
	{
		// Execute methods
		public Result Execute(ExternalCommandData commandData, ref string messages, ElementSet elements)
		{
            Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument.Document;
          
			// Init
			string directedAssemblyDLL = System.Reflection.Assembly.GetExecutingAssembly().Location;
			DirectoryInfo targetDirectory = new DirectoryInfo(directedAssemblyDLL);
			Revit2GFCCore.Global.Current().Init((targetDirectory.Parent.Parent.FullName));
            RevitController.Start(commandData.Application.ActiveUIDocument.Document,true);

          if (Revit2GFCModel.RevitModel.Current().ChangeProduct)
          {
              DockablePaneId paneId = Globals.GetCurrentPaneId(Revit2GFCModel.RevitModel.Current().ProductName);
              DockablePane m_dockableForm = commandData.Application.GetDockablePane(paneId);
              if (m_dockableForm != null)
              {
                  m_dockableForm.Hide();
              }
          }
            Autodesk.Revit.DB.ProjectInfo info = doc.ProjectInformation;
            if (info == null)
            {
                Revit2GFCCore.Global.Current().ProjectName = doc.Title;
            }
            else
            {
                Revit2GFCCore.Global.Current().ProjectName = info.Name;
            }
            
            // Any open export report is closed and reset before the wizard opens; the save steps
            // below run only if the wizard ends with OK.
            ExportReportUtil.CloseReport();
            ExportReportUtil.Resert();
			WizardFrom form = new WizardFrom();
			form.ShowDialog();
			if (form.DialogResult == System.Windows.Forms.DialogResult.OK)
			{  
				string m_filename = doc.Title;
                // The save dialog suggests the document title without its last extension, so
                // "Tower.rvt" becomes "Tower"; a title with no dot is used unchanged.
                int cur_pos = m_filename.LastIndexOf(".");
                SaveFileDialog f = new SaveFileDialog();
                if (cur_pos != -1)
                    f.FileName = m_filename.Substring(0,cur_pos);
                else
                    f.FileName = m_filename;
                f.Filter = "gfc2 files(*.gfc2)|*.gfc2|All files(*.*)|*.*";
				if(f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					if (f.FileName.Length == 0)
					{
                        System.Windows.Forms.MessageBox.Show("指定的文件名中存在特殊字符，请下次注意！");
					}
					//Create a new instance of the gfc exporter... use the exporter from the RevitExport sub-project
					string pathname = f.FileName;
                    DateTime dt1 = DateTime.Now;
					RevitExport.GALMEDEX.GfcExporter gfc = new RevitExport.GALMEDEX.GfcExporter();
					gfc.Export(pathname, false);
                    DateTime dt2 = DateTime.Now;
                    // Elapsed time is cut to the first eight characters of the TimeSpan text,
                    // hh:mm:ss. For 2.5 seconds, "00:00:02.5000000" becomes "00:00:02", and a run
                    // under one second gives "00:00:00", which is shown as "00:00:01".
                    string dt2_dt1 = (dt2 - dt1).ToString().Substring(0,8);
                    if (string.Compare(dt2_dt1, "00:00:00") == 0)
                    {
                        dt2_dt1 = "00:00:01";
                    }
                    // The export report opens only if the user answers OK in the timing message.
                    DialogResult result = MessagePop.Show(dt2_dt1, true);
                    if (result == DialogResult.OK)
                    {
                        ExportReportUtil.ShowReport(0,false);
                    }
				}
			}
			form.Dispose();
			return Result.Succeeded;
		}
	}
}
