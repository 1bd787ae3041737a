// Stand-in for Revit's UI API (the host program, not available here): the add-in interfaces, the
// application and document as the UI sees them, ribbon, dockable panes, external events and task
// dialogs. Holds only called members. The ribbon and panes keep their state; TaskDialog shows a
// Windows Forms message box.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Keeps one UiState per Application in a weak table, so every UIControlledApplication and
    /// UIApplication built on the same Application shares its ribbon tabs, registered panes,
    /// ViewActivated handlers and active document. Handlers added at startup therefore run later,
    /// when OpenAndActivateDocument swaps the active document.
    /// </summary>
    public enum Result { Failed = -1, Succeeded = 0 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>A request to run a handler in API context: Revit runs it once idle; here Raise runs
    /// it at once with the running application.</summary>
    public class ExternalEvent
    {
        readonly IExternalEventHandler handler;
        readonly Application application;

        ExternalEvent(IExternalEventHandler handler, Application application) { this.handler = handler; this.application = application; }

        public static ExternalEvent Create(IExternalEventHandler handler) { return new ExternalEvent(handler, Application.Running); }

        public void Raise() { handler.Execute(new UIApplication(application)); }
    }

    public class DockablePaneProviderData
    {
        /// <summary>The pane's content; in Revit a WPF FrameworkElement, kept untyped so no UI toolkit loads here.</summary>
        public object FrameworkElement { get; set; }
    }

    /// <summary>What the UI of one running host holds: ribbon tabs, panes, the active document.</summary>
    internal class UiState
    {
        static readonly ConditionalWeakTable<Application, UiState> states = new ConditionalWeakTable<Application, UiState>();
        internal static UiState Of(Application app) { return states.GetValue(app, a => new UiState()); }

        internal readonly Dictionary<string, List<RibbonPanel>> Tabs = new Dictionary<string, List<RibbonPanel>>();
        internal readonly Dictionary<Guid, DockablePane> Panes = new Dictionary<Guid, DockablePane>();
        internal EventHandler<ViewActivatedEventArgs> ViewActivated;
        internal UIDocument Active;
    }

    public class UIControlledApplication
    {
        readonly UiState ui;

        /// <summary>Stand-in entry point: the host hands this to IExternalApplication.OnStartup.</summary>
        public UIControlledApplication(Application application)
        {
            ui = UiState.Of(application);
            ControlledApplication = new ControlledApplication(application);
        }

        public ControlledApplication ControlledApplication { get; private set; }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated { add { ui.ViewActivated += value; } remove { ui.ViewActivated -= value; } }

        public void CreateRibbonTab(string tabName)
        {
            if (ui.Tabs.ContainsKey(tabName)) throw new ArgumentException("A tab named \"" + tabName + "\" already exists.");
            ui.Tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            List<RibbonPanel> panels;
            if (!ui.Tabs.TryGetValue(tabName, out panels)) throw new ArgumentException("There is no tab named \"" + tabName + "\".");
            if (panels.Any(p => p.Name == panelName)) throw new ArgumentException("A panel named \"" + panelName + "\" already exists.");
            RibbonPanel panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            List<RibbonPanel> panels;
            if (!ui.Tabs.TryGetValue(tabName, out panels)) throw new ArgumentException("There is no tab named \"" + tabName + "\".");
            return new List<RibbonPanel>(panels);
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (ui.Panes.ContainsKey(id.Guid)) throw new InvalidOperationException("The dockable pane id is already registered.");
            // The content the provider puts into this data object is dropped, so no pane content
            // exists here; Revit shows that FrameworkElement inside the pane.
            provider.SetupDockablePane(new DockablePaneProviderData());
            ui.Panes[id.Guid] = new DockablePane();
        }

        public DockablePane GetDockablePane(DockablePaneId id) { return Pane(ui, id); }

        internal static DockablePane Pane(UiState ui, DockablePaneId id)
        {
            DockablePane pane;
            if (!ui.Panes.TryGetValue(id.Guid, out pane)) throw new ArgumentException("No dockable pane is registered with this id.");
            return pane;
        }
    }

    public class UIApplication
    {
        readonly UiState ui;
        public UIApplication(Application application) { Application = application; ui = UiState.Of(application); }

        public Application Application { get; private set; }
        public UIDocument ActiveUIDocument { get { return ui.Active != null && ui.Active.Document.IsValidObject ? ui.Active : null; } }

        public DockablePane GetDockablePane(DockablePaneId id) { return UIControlledApplication.Pane(ui, id); }

        /// <summary>Opens the model file (DocumentOpened) and makes its view the active one (ViewActivated).</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            View previous = ActiveUIDocument == null ? null : ActiveUIDocument.Document.ActiveView;
            Document doc = Application.OpenDocumentFile(fileName);
            ui.Active = new UIDocument(doc);
            ui.ViewActivated?.Invoke(this, new ViewActivatedEventArgs(doc, previous, doc.ActiveView));
            return ui.Active;
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; private set; }
    }

    public class ExternalCommandData
    {
        /// <summary>Stand-in entry point: the host hands this to IExternalCommand.Execute.</summary>
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; private set; }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; private set; }
    }

    public class DockablePane
    {
        bool shown;
        public void Show() { shown = true; }
        public void Hide() { shown = false; }
        public bool IsShown() { return shown; }
    }

    // ---- ribbon ----------------------------------------------------------------------------------
    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; private set; }
        public string Text { get; set; }
        internal abstract RibbonItem Create();
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName; ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        internal override RibbonItem Create() { return new PushButton(Name, Text, AssemblyName, ClassName); }
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; private set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (items.Any(i => i.Name == itemData.Name)) throw new ArgumentException("An item named \"" + itemData.Name + "\" already exists in the panel.");
            RibbonItem item = itemData.Create();
            items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() { return new List<RibbonItem>(items); }
    }

    public abstract class RibbonItem
    {
        protected RibbonItem(string name, string text) { Name = name; ItemText = text; Enabled = true; Visible = true; }
        public string Name { get; private set; }
        public string ItemText { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
    }

    public class PushButton : RibbonItem
    {
        /// <summary>The icon (an image object of the UI toolkit); kept untyped so no UI toolkit loads here.</summary>
        public object LargeImage { get; set; }
        internal PushButton(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName; ClassName = className;
        }
        public string AssemblyName { get; private set; }
        public string ClassName { get; private set; }
    }

    // ---- task dialog -----------------------------------------------------------------------------
    [Flags]
    public enum TaskDialogCommonButtons { Ok = 1, Cancel = 8 }

    public enum TaskDialogResult { Ok = 1, Cancel = 2 }

    public static class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction) { return Show(title, mainInstruction, TaskDialogCommonButtons.Ok); }

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
        {
            System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show(mainInstruction, title,
                (buttons & TaskDialogCommonButtons.Cancel) != 0 ? System.Windows.Forms.MessageBoxButtons.OKCancel : System.Windows.Forms.MessageBoxButtons.OK);
            // The message box answers carry the same numbers as the task dialog's (OK 1, Cancel 2).
            return (TaskDialogResult)(int)r;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document, View previous, View current)
        {
            Document = document; PreviousActiveView = previous; CurrentActiveView = current;
        }
        public Document Document { get; private set; }
        public View PreviousActiveView { get; private set; }
        public View CurrentActiveView { get; private set; }
    }
}
