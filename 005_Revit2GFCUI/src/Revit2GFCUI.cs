/*
 * Revit add-in entry point plus the ribbon commands for exporting the open model to a .gfc2 file,
 * model checking, element visibility, login and help. OnStartup loads a version-specific bridge
 * DLL, reads ProductConfig.xml, registers two dockable panes and the export button, and hands the
 * login ribbons and event subscription to LoginUtil and ApplicationEventResponse. The export
 * commands follow one sequence: switch off the shared event responder, attach a failure handler,
 * run a wizard, ask for a save path, export inside a transaction group that is rolled back, and
 * report the elapsed time. Several commands derive the plugin root from the assembly location and
 * pass it to Global.Current().Init.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Application = Autodesk.Revit.ApplicationServices.Application;
using System.Runtime;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using Revit2GFCCore;
using System.Windows;
using System.Linq;
using Revit2GFCLogin;
using Revit2GFCModel;
using Revit2GFCModel.MCRModel;
using Revit2GFCControls.ModelCheckReport.Views;
using Revit2GFCControls.ModelCheckReport.Utility;
using Revit2GFCControls.Public;
using Revit2GFCControls;
using Revit2GFCControls.Res;
using Revit2GFCControls.ElementVisibility;

namespace Revit2GFCUI
{
    public class Revit2GFCUI : IExternalApplication
    {
        /// <summary>
        /// Set once in OnStartup; the commands pass this static to LoginUtil, so they rely on
        /// startup having completed.
        /// </summary>
        public static UIControlledApplication uiApp { get; set; }

        /// <summary>
        /// Fixed id shared by OnStartup, which registers the visibility pane under it, and
        /// ElementVisibilityCommand, which looks the pane up by it; both must use this same field.
        /// </summary>
        public static DockablePaneId VISIBILITYPANEID = new DockablePaneId(new Guid("3922A59B-DB60-4B75-86E1-D2D82DD9AD66"));

        public Autodesk.Revit.UI.Result OnStartup(Autodesk.Revit.UI.UIControlledApplication application)
        {
            uiApp = application;
            // InitEnvironment either returns true or throws, so the Failed branch is never taken
            // and an unsupported Revit version surfaces as an exception from startup.
            if (!InitEnvironment(application)) return Result.Failed;
            string path = Assembly.GetExecutingAssembly().Location;
            DirectoryInfo directory = new DirectoryInfo(path);
            string pluginRootPath = directory.Parent.Parent.FullName;

            XmlDocument xmlDoc = new XmlDocument();
            string prodConfigXmlPath = pluginRootPath + "\\ProductConfig.xml";
            // Load throws if ProductConfig.xml is absent from the plugin root; no catch surrounds
            // it, so startup stops with that exception.
            xmlDoc.Load(prodConfigXmlPath);

            // Runs before the pane registration below, which reads
            // RevitModel.Current().ProductName to choose the model-check pane id.
            ConfigUtil.ReadProductType(xmlDoc);

            {
                DockablePaneId id = Globals.GetCurrentPaneId(RevitModel.Current().ProductName);
                try
                {
                    // Revit accepts dockable pane registration only during startup, so both panes
                    // are registered here even though other commands open them later. Each
                    // registration has its own catch, so a failure in one neither skips the other
                    // nor aborts startup.
                    ModelCheckReportView modelCheckReportView = new ModelCheckReportView();
                    application.RegisterDockablePane(id, "模型检查报告", modelCheckReportView);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    // ElementVisibilityCommand later calls LoadData on
                    // ElementVisibilityPage.Current() and shows this pane through
                    // VISIBILITYPANEID.
                    application.RegisterDockablePane(VISIBILITYPANEID, "构件显隐", ElementVisibilityPage.Current());
                }
                catch (Exception ex)
                {
                }
            }

            try
            {
                // CreateRibbonTab throws when a tab with this name already exists; the catch lets
                // the panel below be added to that existing tab.
                application.CreateRibbonTab("Cubicost BIM QTO");
            }
            catch (Exception)
            {
            }

            string myImagePath = directory.Parent.Parent.FullName + "\\Image\\";
            RibbonPanel bimManage = application.CreateRibbonPanel("Cubicost BIM QTO", "BIM Manage");

            {
                string exportAllIamge = myImagePath + "导出全部图元32.png";
                // Revit binds the button to its command through the assembly file path and the
                // class's full name, so typeof keeps the binding correct if ExportCommand is
                // renamed.
                PushButtonData btnData = new PushButtonData("Export GFC", "Export GFC", path, typeof(ExportCommand).FullName);
                PushButton exportBtn = bimManage.AddItem(btnData) as PushButton;

                // The icon is set only when the PNG exists, so a missing image leaves the button
                // without an icon instead of failing startup.
                if (System.IO.File.Exists(exportAllIamge)) exportBtn.LargeImage = GetBitmapImage(exportAllIamge);

                var eb = new ControlData { Item = exportBtn };
                // Keeps a ControlData wrapper of the export button in MenuData.ExportBtn.
                MenuData.ExportBtn = eb;
            }

            // Passes the product name and this assembly's path to LoginUtil.UpdateXmlElement;
            // OnShutdown later writes empty values through the same method.
            LoginUtil.UpdateXmlElement(RevitModel.Current().ProductName, path);
            LoginUtil.HelpRibbon(uiApp, path, "帮助GQI");
            LoginUtil.MergeRibbon(uiApp);

            // The export commands set this shared responder's Enable to false while they run and
            // back to true on each exit path.
            ApplicationEventResponse.GetInstance().Subscribe(uiApp);
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public Autodesk.Revit.UI.Result OnShutdown(Autodesk.Revit.UI.UIControlledApplication application)
        {
            // Five keys are blanked on every shutdown, whatever the login state was.
            LoginUtil.UpdateXmlElement("AutoLogin", "");
            LoginUtil.UpdateXmlElement("GMP", "");
            LoginUtil.UpdateXmlElement("GQI", "");
            LoginUtil.UpdateXmlElement("GGJ", "");
            LoginUtil.UpdateXmlElement("GCL", "");

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public BitmapImage GetBitmapImage(string imageName) //获得对应的图像
        {
            // The Uri constructor throws on a relative string, so callers pass a full path built
            // from the plugin root.
            return new BitmapImage(new Uri(imageName));
        }

        /// <summary>
        /// Loads the API bridge DLL from a subfolder named after the running Revit version, e.g.
        /// "...\\2019\\BraneDor.GQI.dll". Any load failure becomes an unsupported-version
        /// exception, which aborts startup.
        /// </summary>
        protected bool InitEnvironment(Autodesk.Revit.UI.UIControlledApplication application)
        {
            string asmPath = Assembly.GetExecutingAssembly().Location;

            string sRevitVersion = application.ControlledApplication.VersionNumber;

            string sWeakRefDll = asmPath;
            // nPos is the index of the last backslash. For C:\P\bin\a.dll nPos is 8, and Remove(9)
            // keeps C:\P\bin\, to which the version folder and DLL name are appended.
            int nPos = asmPath.LastIndexOf('\\');

            sWeakRefDll = asmPath.Remove(nPos + 1) + sRevitVersion + "\\BraneDor.GQI.dll";

            string sADWindowsDll = asmPath.Remove(nPos + 1) + sRevitVersion + "\\acdbmgd.dll";

            try
            {
                FileInfo fileInfo = new FileInfo(sWeakRefDll);
                // A missing bridge DLL is skipped without error; only an exception from LoadFrom
                // reaches the catch.
                if (fileInfo.Exists)
                    Assembly.LoadFrom(sWeakRefDll);

                // CompareTo returning 0 means exact string equality, so the second DLL is loaded
                // only when the version number is exactly 2017 or 2018.
                if (sRevitVersion.CompareTo("2018") == 0
                    || sRevitVersion.CompareTo("2017") == 0)
                {
                    FileInfo adWindowsInfo = new FileInfo(sADWindowsDll);
                    if (adWindowsInfo.Exists)
                        Assembly.LoadFrom(sADWindowsDll);
                }
            }
            catch
            {
                throw new Exception("未支持当前Revit版本。");
            }

            return true;
        }
    }

    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command, which is why the
    /// code opens its own TransactionGroup.
    /// </summary>
    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class ProjectSetCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string messages, Autodesk.Revit.DB.ElementSet elements)
        {
            // The shared event responder stays off for the whole command and is set back to true
            // on each exit path below.
            ApplicationEventResponse.GetInstance().Enable = false;
            try
            {
                // Registered before any transaction so that warnings are dropped and errors
                // resolved automatically. Every return path removes the handler again.
                commandData.Application.Application.FailuresProcessing += new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(Application_FailuresProcessing);
                Document document = commandData.Application.ActiveUIDocument.Document;  // 当前的revit 文件
                string pluginPath = Assembly.GetExecutingAssembly().Location;
                ProjectInfo projectInfo = document.ProjectInformation;
                // Falls back to the document title when the document has no ProjectInformation
                // element.
                if (projectInfo == null)
                {
                    Global.Current().ProjectName = document.Title;
                }
                else
                    Global.Current().ProjectName = projectInfo.Name;

                DirectoryInfo directory = new DirectoryInfo(pluginPath);
                // When the model has changed, Yes reruns the wizard and No does nothing; both
                // branches return without exporting, so the export below runs only when
                // DocumentChanged is false.
                if (RevitModel.Current().DocumentChanged) // 是否更改模型
                {
                    string messageEx;
                    string messageTitle;
                    messageEx = "工程文件已更改，继续导出会导致修改的构件丢失。选择【是】返回到工程设置界面，选择【否】将停止导出";
                    messageTitle = "提示";
                    if (System.Windows.Forms.MessageBox.Show(messageEx, messageTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        Global.Current().Init(directory.Parent.Parent.FullName);
                        RevitController.Start(commandData.Application.ActiveUIDocument.Document, true);
                        Revit2GFCControls.NavigationPage.WizardFrom wif = new Revit2GFCControls.NavigationPage.WizardFrom();
                        wif.ShowDialog();
                        wif.Dispose();
                        commandData.Application.Application.FailuresProcessing -= new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(Application_FailuresProcessing);
                        ApplicationEventResponse.GetInstance().Enable = true;
                        return Result.Succeeded;
                    }
                    else
                    {
                        commandData.Application.Application.FailuresProcessing -= new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(Application_FailuresProcessing);
                        ApplicationEventResponse.GetInstance().Enable = true;
                        return Result.Succeeded;
                    }
                }

                Global.Current().Init(directory.Parent.Parent.FullName);
                RevitController.Start(commandData.Application.ActiveUIDocument.Document, true);

                // Closes any open export report before a new export; a report opens again only if
                // the user picks OK in the success dialog.
                ExportReportUtil.CloseReport();

                // _exportAll is private and only ever initialized to true, so this form always
                // receives true.
                ExportFrm form = new ExportFrm(_exportAll);

                form.ShowDialog();

                // Only an OK from ExportFrm leads to the save dialog; any other result skips
                // straight to disposing the form.
                if (form.DialogResult == DialogResult.OK)
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // The default file name is the document name followed by .rvt(GTJ).gfc2, so a
                    // document named Tower suggests Tower.rvt(GTJ).gfc2.
                    saveFileDialog.FileName = RevitController.GetDocName(document)+".rvt(GTJ).gfc2"  ;
                    saveFileDialog.Filter = "gfc2 files(*.gfc2)|*.gfc2|All files(*.*)|*.*";
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        if (saveFileDialog.FileName.Length == 0)
                        {
                            System.Windows.Forms.MessageBox.Show("指定的文件名中存在特殊字符，请重新输入！");
                        }

                        string exportPath = saveFileDialog.FileName;
                        DateTime begin = System.DateTime.Now;
                        // The export runs inside a transaction group that is never committed: the
                        // finally block rolls it back, so any model changes made during export are
                        // discarded.
                        using (TransactionGroup asBuildTransGroup = new TransactionGroup(document))
                        {
                            try
                            {
                                asBuildTransGroup.Start();

                                string projectName = RevitModel.Current().ProductName;
                                RevitExport.GQI.GfcExporter exporter = new RevitExport.GQI.GfcExporter();
                                exporter.Export(exportPath, false);
                            }
                            catch (Exception e)
                            {
                                // On failure the group is rolled back before the error dialog. The
                                // rethrown exception reaches the outer catch, which detaches the
                                // failure handler, re-enables events and returns Failed; the
                                // finally block then finds the group no longer started.
                                if (asBuildTransGroup.GetStatus() == TransactionStatus.Started)
                                {
                                    asBuildTransGroup.RollBack();
                                }
                                TaskDialog.Show("错误", "导出失败!" + e.Message);
                                throw;
                            }
                            finally
                            {
                                if (asBuildTransGroup.GetStatus() == TransactionStatus.Started)
                                {
                                    asBuildTransGroup.RollBack();
                                }
                            }
                        }
                        // TimeSpan.ToString gives hh:mm:ss followed by any fraction, for example
                        // 00:00:00.4500000 for 0.45 s. The first eight characters keep hh:mm:ss,
                        // and a sub-second reading of 00:00:00 is reported as 00:00:01.
                        string useTime = (System.DateTime.Now - begin).ToString().Substring(0, 8);
                        if (useTime.CompareTo("00:00:00") == 0)
                        {
                            useTime = "00:00:01";
                        }

                        // The duration is stored on ExportReportUtil before ShowReport can be
                        // called.
                        ExportReportUtil.m_UseTime = useTime;
                        string messageEx;
                        messageEx = "\n                           Export Succeeded\n                           " + useTime;
                        // OK opens the export report; Cancel only closes the dialog.
                        TaskDialogResult result = TaskDialog.Show("Prompt", messageEx, TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel);
                        if (result == TaskDialogResult.Ok)
                        {
                            ExportReportUtil.ShowReport(0, false);
                        }
                    }
                }
                form.Dispose();

                commandData.Application.Application.FailuresProcessing -= new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(Application_FailuresProcessing);
                ApplicationEventResponse.GetInstance().Enable = true;
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception)
            {
                commandData.Application.Application.FailuresProcessing -= new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(Application_FailuresProcessing);
                ApplicationEventResponse.GetInstance().Enable = true;
                return Autodesk.Revit.UI.Result.Failed;
            }
        }

        /// <summary>
        /// Returns Continue when there are no failure messages. Otherwise each warning message
        /// triggers DeleteAllWarnings, which clears every warning at once, and each error is passed
        /// to ResolveFailure; the result is ProceedWithCommit, so the transaction commits instead
        /// of asking the user.
        /// </summary>
        public void Application_FailuresProcessing(object sender, Autodesk.Revit.DB.Events.FailuresProcessingEventArgs e)
        {
            FailuresAccessor fa = e.GetFailuresAccessor();
            IList<FailureMessageAccessor> failures = fa.GetFailureMessages();
            if (failures.Count < 1)
            {
                e.SetProcessingResult(FailureProcessingResult.Continue);
                return;
            }
            foreach (FailureMessageAccessor fma in failures)
            {
                switch (fma.GetSeverity())
                {
                    case FailureSeverity.Warning:
                        fa.DeleteAllWarnings();
                        break;
                    case FailureSeverity.Error:
                        fa.ResolveFailure(fma);
                        break;
                }
            }
            e.SetProcessingResult(FailureProcessingResult.ProceedWithCommit);
        }

        private bool _exportAll = true;
    }

    /// <summary>
    /// Runs the wizard in its own transaction group, which is committed so the wizard's model edits
    /// persist, and then exports inside a second group that is rolled back.
    /// </summary>
    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class ExportCommand : IExternalCommand
    {
        /// <summary>
        /// ExportVisibleCommand sets this to false before calling Execute.
        /// </summary>
        public bool ExportAll
        {
            get { return _exportAll; }
            set { _exportAll = value; }
        }

        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string messages, Autodesk.Revit.DB.ElementSet elements)
        {
            // The report is closed here and again after the wizard, before the save dialog.
            ExportReportUtil.CloseReport();
            // Attached before the wizard's transaction group, so failures raised by the wizard's
            // transactions go through the same handler as the export's.
            commandData.Application.Application.FailuresProcessing += new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(Application_FailuresProcessing);
            Document document = commandData.Application.ActiveUIDocument.Document;  // 当前的revit 文件
            string pluginPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            ProjectInfo projectInfo = document.ProjectInformation;
            if (projectInfo == null)
            {
                Global.Current().ProjectName = document.Title;
            }
            else
                Global.Current().ProjectName = projectInfo.Name;
            DirectoryInfo directory = new DirectoryInfo(pluginPath);

            // Starts as OK and is overwritten by the wizard's DialogResult, or by Cancel on an
            // exception, so only a wizard that closed with OK leads to the save dialog.
            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.OK ;
            using (TransactionGroup revitTransGroup = new TransactionGroup(document))
            {
                revitTransGroup.SetName("TMEC ProjectSet");
                try
                {
                    revitTransGroup.Start();
                    Global.Current().Init(directory.Parent.Parent.FullName);
                    RevitController.Start(commandData.Application.ActiveUIDocument.Document, true);
                    Revit2GFCControls.NavigationPage.WizardFrom_TMEC wf = new Revit2GFCControls.NavigationPage.WizardFrom_TMEC();
                    wf.ShowDialog();
                    result = wf.DialogResult;
                    // The wizard is told whether it closed with OK before it is disposed.
                    wf.setExportInfo(result == System.Windows.Forms.DialogResult.OK);
                    wf.Dispose();
                }
                catch (Exception e)
                {
                    // On an exception the group is rolled back here; the finally block checks
                    // Started so a rolled-back group is never committed.
                    if (revitTransGroup.GetStatus() == TransactionStatus.Started)
                    {
                        revitTransGroup.RollBack();
                    }
                    TaskDialog.Show("错误", "导出失败!" + e.Message);
                    result = System.Windows.Forms.DialogResult.Cancel;
                }
                finally
                {
                    if (revitTransGroup.GetStatus() == TransactionStatus.Started)
                    {
                        // On the normal path the group is committed, so edits made through the
                        // wizard remain in the document.
                        revitTransGroup.Commit();
                    }
                }
            }
            try
            {
                // The event responder is switched off only for the save-and-export phase; the
                // wizard above runs with whatever Enable value it had.
                ApplicationEventResponse.GetInstance().Enable = false;
                ExportReportUtil.CloseReport();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // The default name is the document name plus .gfc2, so a document named Tower
                    // suggests Tower.gfc2.
                    saveFileDialog.FileName = RevitController.GetDocName(document) + ".gfc2";
                    saveFileDialog.Filter = "gfc2 files(*.gfc2)|*.gfc2|All files(*.*)|*.*";
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        if (saveFileDialog.FileName.Length == 0)
                        {
                            System.Windows.Forms.MessageBox.Show("There are special characters in the specified file name, please retype it!");
                        }

                        string exportPath = saveFileDialog.FileName;
                        DateTime begin = System.DateTime.Now;
                        // As in ProjectSetCommand, this group is rolled back on every path, so the
                        // export itself leaves the document unchanged.
                        using (TransactionGroup asBuildTransGroup = new TransactionGroup(document))
                        {
                            try
                            {
                                asBuildTransGroup.Start();

                                string projectName = RevitModel.Current().ProductName;
                                RevitExport.GQI.GfcExporter exporter = new RevitExport.GQI.GfcExporter();
                                exporter.Export(exportPath, false);
                            }
                            catch (Exception e)
                            {
                                if (asBuildTransGroup.GetStatus() == TransactionStatus.Started)
                                {
                                    asBuildTransGroup.RollBack();
                                }
                                TaskDialog.Show("错误", "导出失败!" + e.Message);
                                // The rethrow reaches the outer catch, which detaches the handler,
                                // re-enables events and returns Failed.
                                throw;
                            }
                            finally
                            {
                                if (asBuildTransGroup.GetStatus() == TransactionStatus.Started)
                                {
                                    asBuildTransGroup.RollBack();
                                }
                            }
                        }
                        // The elapsed time is trimmed to hh:mm:ss, and a zero reading is reported
                        // as 00:00:01, by the same rule as in ProjectSetCommand.
                        string useTime = (System.DateTime.Now - begin).ToString().Substring(0, 8);
                        if (useTime.CompareTo("00:00:00") == 0)
                        {
                            useTime = "00:00:01";
                        }

                        ExportReportUtil.m_UseTime = useTime;
                        string messageEx;
                        messageEx = "\n                    Export Succeeded\n                           " + useTime;
                        TaskDialogResult resultEx = TaskDialog.Show("Prompt", messageEx, TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel);
                        if (resultEx == TaskDialogResult.Ok)
                        {
                            ExportReportUtil.ShowReport(0, false);
                        }
                    }
                }

                commandData.Application.Application.FailuresProcessing -= new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(Application_FailuresProcessing);
                ApplicationEventResponse.GetInstance().Enable = true;
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception)
            {
                commandData.Application.Application.FailuresProcessing -= new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(Application_FailuresProcessing);
                ApplicationEventResponse.GetInstance().Enable = true;
                return Autodesk.Revit.UI.Result.Failed;
            }
        }

        /// <summary>
        /// Same policy as ProjectSetCommand's handler: Continue when there are no messages;
        /// otherwise warnings are deleted, errors resolved, and the result is ProceedWithCommit.
        /// </summary>
        public void Application_FailuresProcessing(object sender, Autodesk.Revit.DB.Events.FailuresProcessingEventArgs e)
        {
            FailuresAccessor fa = e.GetFailuresAccessor();
            IList<FailureMessageAccessor> failures = fa.GetFailureMessages();
            if (failures.Count < 1)
            {
                e.SetProcessingResult(FailureProcessingResult.Continue);
                return;
            }
            foreach (FailureMessageAccessor fma in failures)
            {
                switch (fma.GetSeverity())
                {
                    case FailureSeverity.Warning:
                        fa.DeleteAllWarnings();
                        break;
                    case FailureSeverity.Error:
                        fa.ResolveFailure(fma);
                        break;
                }
            }
            e.SetProcessingResult(FailureProcessingResult.ProceedWithCommit);
        }

        private bool _exportAll = true;
    }

    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class ExportVisibleCommand : IExternalCommand
    {
        /// <summary>
        /// Without a login the command returns Succeeded and does nothing else. Otherwise it runs a
        /// new ExportCommand with ExportAll set to false and returns Succeeded whatever that
        /// Execute returned.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string messages, Autodesk.Revit.DB.ElementSet elements)
        {
            if (!LoginUtil.IsLoginForCommand(Revit2GFCUI.uiApp))
            {
                return Result.Succeeded;
            }
            ExportCommand exportCommand = new ExportCommand();
            exportCommand.ExportAll = false;
            exportCommand.Execute(commandData, ref messages, elements);

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class ModelCheckCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            if (!LoginUtil.IsLoginForCommand(Revit2GFCUI.uiApp))
            {
                return Result.Succeeded;
            }
            try
            {
                string path = Assembly.GetExecutingAssembly().Location;
                DirectoryInfo directory = new DirectoryInfo(path);
                var rootPath = directory.Parent.Parent.FullName;


                Global.Current().Init(directory.Parent.Parent.FullName);

                // Init and CommandInit receive the same plugin root; CommandInit also receives the
                // active document before the model check runs.
                Revit2GFCControlsAPI.CommandInit(directory.Parent.Parent.FullName, commandData.Application.ActiveUIDocument.Document);

                if (RevitModel.Current().ChangeProduct)
                {
                    // Uses the same product-name lookup that OnStartup used to register the
                    // model-check pane.
                    DockablePaneId id = Globals.GetCurrentPaneId(RevitModel.Current().ProductName);
                    DockablePane paneshow = commandData.Application.GetDockablePane(id);
                    if (paneshow != null)
                    {
                        paneshow.Hide();
                    }
                }
                var uiApplication = commandData.Application;
                Revit2GFCControlsAPI.ModelCheckCommand(commandData.Application);
            }
            catch (Exception excep)
            {
                // Any exception in this block, including one from the model check itself, is shown
                // in this dialog and returns Failed.
                TaskDialog.Show("错误", "获取可停靠对话框失败!" + excep.Message);
                return Autodesk.Revit.UI.Result.Failed;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class ElementVisibilityCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string messages, Autodesk.Revit.DB.ElementSet elements)
        {
            if (!LoginUtil.IsLoginForCommand(Revit2GFCUI.uiApp))
            {
                return Result.Succeeded;
            }
            string path = Assembly.GetExecutingAssembly().Location;
            DirectoryInfo directory = new DirectoryInfo(path);
            var rootPath = directory.Parent.Parent.FullName;

            Global.Current().Init(directory.Parent.Parent.FullName);

            // Data is loaded before Show; if GetDockablePane returns null, the pane is not shown
            // and the command still returns Succeeded.
            ElementVisibilityPage.Current().LoadData();

            DockablePane pane = commandData.Application.GetDockablePane(Revit2GFCUI.VISIBILITYPANEID);
            if (pane != null)
            {
                pane.Show();
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class LoginCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                // When ShowLoginForm returns true, a tracking event is sent and RibbonChange(true)
                // is called; when it returns false, the ribbon is left as it was.
                if (LoginUtil.ShowLoginForm())
                {
                    UserTrackingAction.GetInstance().SendTrackingInfo(null, "10101", "", "");
                    LoginUtil.RibbonChange(true, Revit2GFCUI.uiApp);
                }
            }
            catch (Exception)
            {
                return Result.Failed;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class ChangeCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                // Unlike LoginCommand, RibbonChange(false) runs before the login form, and
                // RibbonChange(true) runs only if the new login succeeds; a cancelled change
                // therefore leaves the ribbon in its false state.
                LoginUtil.RibbonChange(false, Revit2GFCUI.uiApp);
                if (LoginUtil.ShowLoginForm())
                {
                    UserTrackingAction.GetInstance().SendTrackingInfo(null, "10101", "", "");
                    LoginUtil.RibbonChange(true, Revit2GFCUI.uiApp);
                }
            }
            catch (Exception)
            {
                return Result.Failed;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class UserCenterCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string messages, Autodesk.Revit.DB.ElementSet elements)
        {
            // Without a login the command returns Succeeded without opening the user center.
            if (!LoginUtil.IsLoginForCommand(Revit2GFCUI.uiApp))
            {
                return Result.Succeeded;
            }
            try
            {
                LoginUtil.LoginUserCenter();
            }
            catch (Exception)
            {
                return Result.Failed;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class LogOffCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string messages, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                // Log-off only calls RibbonChange(false); the stored entries that OnShutdown
                // blanks are not touched here.
                LoginUtil.RibbonChange(false, Revit2GFCUI.uiApp);
            }
            catch (Exception)
            {
                return Result.Failed;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual),
    Journaling(JournalingMode.UsingCommandData)]
    public class SpecificationCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string messages, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                string path = Assembly.GetExecutingAssembly().Location;
                DirectoryInfo directory = new DirectoryInfo(path);
                var rootPath = directory.Parent.Parent.FullName;
                Global.Current().Init(directory.Parent.Parent.FullName);
                Document document = commandData.Application.ActiveUIDocument.Document;
                ProjectInfo projectInfo = document.ProjectInformation;
                if (projectInfo == null)
                {
                    Global.Current().ProjectName = document.Title;
                }
                else
                    Global.Current().ProjectName = projectInfo.Name;

                // Init and ReadConfig run before WorkPath and ChangeProduct are read below.
                ConfigUtil.ReadConfig("");
                if (RevitModel.Current().ChangeProduct)
                {
                    DockablePaneId id = Globals.GetCurrentPaneId(RevitModel.Current().ProductName);
                    DockablePane paneshow = commandData.Application.GetDockablePane(id);
                    if (paneshow != null)
                    {
                        paneshow.Hide();
                    }
                }

                string pdfPath = Global.Current().WorkPath + "\\" + global::Revit2GFCUI.Properties.Resources.RS_StandardPDFFileName;
                Process proc = new Process();
                proc.StartInfo.FileName = pdfPath;
                // With a .NET Framework Process, the file is opened through the shell, so the
                // system's associated PDF viewer handles it; a missing file makes Start throw.
                proc.Start();
                // Dispose releases only the Process object; the viewer it opened keeps running.
                proc.Dispose();
            }
            catch (Exception ex)
            {
                // The error is shown to the user and then rethrown to Revit instead of being
                // turned into a Failed result.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                throw;
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
