/*
 * Keeps the add-in's shared model, panes and export button in step with Revit by handling five
 * application events on one lazily created instance. Subscribe stores the UIControlledApplication
 * and attaches the handlers, and UnSubscribe detaches the same five. Opening a document or
 * switching the active view reloads the global base directory, configuration and RevitModel for
 * that document. Saving pushes plug-in data, and closing shuts the export report. Each edit is
 * sorted into added, deleted and modified ids that either go to a ChangedResponseFactory or set
 * RevitModel.Current().DocumentChanged. Every handler returns at once while Enable is false, four
 * of them do nothing for family documents, and their main work sits in a try whose catch discards
 * any exception.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Revit2GFCControls;
using Revit2GFCControls.DocumentChanged;
using Revit2GFCModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Revit2GFCUI
{
    /// <summary>
    /// The constructor is private and GetInstance hands out one shared object, so the handlers that
    /// Subscribe adds and UnSubscribe removes are bound to the same target.
    /// </summary>
    public class ApplicationEventResponse
    {
        /// <summary>
        /// Created on the first GetInstance call and reused by every later call.
        /// </summary>
        private static ApplicationEventResponse g_EventResponse = null;
        private bool _enable = true;
        /// <summary>
        /// When false, each handler returns at its first line and the model is left untouched; the
        /// event subscriptions stay attached either way.
        /// </summary>
        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;
            }
        }

        /// <summary>
        /// Stored by Subscribe and UnSubscribe; the handlers skip their UI work while it is null
        /// and use it to look up dockable panes.
        /// </summary>
        Autodesk.Revit.UI.UIControlledApplication uiApp = null as Autodesk.Revit.UI.UIControlledApplication;

        private ApplicationEventResponse()
        {
        }

        public static ApplicationEventResponse GetInstance()
        {
            if (g_EventResponse == null)
                g_EventResponse = new ApplicationEventResponse();
            return g_EventResponse;
        }

        /// <summary>
        /// The handlers are not attached until this runs, and it must receive the application whose
        /// panes the handlers later look up.
        /// </summary>
        public void Subscribe(UIControlledApplication application)
        {
            uiApp = application;
            uiApp.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(ControlledApplication_DocumentOpened);
            uiApp.ViewActivated += new EventHandler<ViewActivatedEventArgs>(UIControlledApplication_ViewActivated);
            uiApp.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(ControlledApplication_DocumentClosed);
            uiApp.ControlledApplication.DocumentSaving += new EventHandler<DocumentSavingEventArgs>(ControlledApplication_DocumentSaving);
            uiApp.ControlledApplication.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(ControlledApplication_DocumentChanged);
        }

        /// <summary>
        /// Builds fresh delegates for the same methods on this instance; C# delegate removal
        /// matches on target and method, so these detach the ones Subscribe added.
        /// </summary>
        public void UnSubscribe(UIControlledApplication application)
        {
            uiApp = application;
            uiApp.ControlledApplication.DocumentOpened -= new EventHandler<DocumentOpenedEventArgs>(ControlledApplication_DocumentOpened);
            uiApp.ViewActivated -= new EventHandler<ViewActivatedEventArgs>(UIControlledApplication_ViewActivated);
            uiApp.ControlledApplication.DocumentClosed -= new EventHandler<DocumentClosedEventArgs>(ControlledApplication_DocumentClosed);
            uiApp.ControlledApplication.DocumentSaving -= new EventHandler<DocumentSavingEventArgs>(ControlledApplication_DocumentSaving);
            uiApp.ControlledApplication.DocumentChanged -= new EventHandler<DocumentChangedEventArgs>(ControlledApplication_DocumentChanged);
        }

        /// <summary>
        /// Written by the change, save, open and view-activated handlers from the document each one
        /// sees, and only read by the close handler, which takes the last stored value.
        /// </summary>
        public bool IsFamilyDocument { get; set; }

        /// <summary>
        /// Classifies one transaction's changes into up to three ChangedResponseFactory requests
        /// plus several checks that set DocumentChanged; values set before an exception stay set,
        /// because the single catch only stops the exception.
        /// </summary>
        void ControlledApplication_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (!_enable)
                return;
            IsFamilyDocument = e.GetDocument().IsFamilyDocument;
            if (IsFamilyDocument)
            {
            }          
            else
            {
                try
                {
                    //获取这个模型Model的Element
                    List<ElementFilter> lists = new List<ElementFilter>();
                    // lists holds one category filter per category the model tracks; it is used
                    // for additions together with the non-model set, and alone for modifications.
                    foreach (Autodesk.Revit.DB.BuiltInCategory cur in Revit2GFCModel.RevitModel.Current().Categories)
                    {
                        lists.Add(new ElementCategoryFilter(cur));
                    }
                    LogicalOrFilter filter = new LogicalOrFilter(lists);

                    //非模型元素Element
                    List<ElementFilter> spaceFilter = new List<ElementFilter>();
                    foreach (var iter in e.GetDocument().Settings.Categories)
                    {
                        Category category;
                        category = iter as Category;
                        // Skips every category whose type is neither Internal nor Annotation, so
                        // spaceFilter ends up with only those two kinds plus the two class filters
                        // added after the loop.
                        if (category.CategoryType != CategoryType.Internal && category.CategoryType != CategoryType.Annotation)
                            continue;

                        // The category with id -2000301 is left out of spaceFilter even though it
                        // passes the type test.
                        if (category.Id.IntegerValue == -2000301)
                            continue;

                        // Climbs to the top parent so a subcategory contributes its root's
                        // built-in category; several subcategories can add the same root filter,
                        // which does not change the result of a logical-or filter.
                        while (category.Parent != null)
                            category = category.Parent;

                        spaceFilter.Add(new ElementCategoryFilter((Autodesk.Revit.DB.BuiltInCategory)category.Id.IntegerValue));
                    }
                    spaceFilter.Add(new ElementClassFilter(typeof(ImportInstance)));
                    spaceFilter.Add(new ElementClassFilter(typeof(RevitLinkInstance)));

                    List<ElementFilter> allFilter = new List<ElementFilter>();
                    allFilter.AddRange(lists);
                    allFilter.AddRange(spaceFilter);
                    FilteredElementCollector objelementCollector = null;
                    ChangedResponseFactory changedFactory = new ChangedResponseFactory();

                    //添加元素
                    filter = new LogicalOrFilter(allFilter);
                    ICollection<ElementId> modifiedIds = e.GetAddedElementIds(filter);
                    if (modifiedIds.Count > 0)
                    {
                        objelementCollector = new FilteredElementCollector(e.GetDocument(), modifiedIds);
                        modifiedIds = objelementCollector.WhereElementIsNotElementType().ToElementIds();
                        if (modifiedIds.Count > 0)
                        {
                            changedFactory.CreateResponse(DocumentChangedType._Add_, modifiedIds);
                        }
                    }
                    //删除元素
                    modifiedIds = e.GetDeletedElementIds();
                    if (modifiedIds.Count > 0)
                    {
                        changedFactory.CreateResponse(DocumentChangedType._Del_, modifiedIds);
                        // Unless the model is already marked changed, it looks for a deleted level
                        // or data entry. Each level of the first RevitData is checked, then each
                        // later RevitData by its UniqueID. The first one that no longer resolves
                        // or is no longer valid sets DocumentChanged and ends the search.
                        if (!RevitModel.Current().DocumentChanged)
                        {
                            foreach (RFloor currentFloor in Revit2GFCModel.RevitModel.Current().RevitDataCollection[0].Levels)
                            {
                                Element i = e.GetDocument().GetElement(new ElementId(currentFloor.Id));
                                if (i == null || i.IsValidObject == false)
                                {
                                    RevitModel.Current().DocumentChanged = true;
                                    break;
                                }
                            }
                            if (!RevitModel.Current().DocumentChanged)
                            {
                                int n = 0;
                                foreach (RevitData v in Revit2GFCModel.RevitModel.Current().RevitDataCollection)
                                {
                                    // The counter only skips the first collection entry, whose
                                    // levels were checked above; every later entry is looked up
                                    // with its UniqueID used as an element id.
                                    if (n == 0)
                                    {
                                        ++n;
                                        continue;
                                    }
                                    Element i = e.GetDocument().GetElement(new ElementId(v.UniqueID));
                                    if (i == null || i.IsValidObject == false)
                                    {
                                        RevitModel.Current().DocumentChanged = true;
                                        break;
                                    }
                                    ++n;
                                }
                            }
                        }
                    }

                    // Modifications are filtered by the tracked model categories only, not by the
                    // non-model set.
                    filter = new LogicalOrFilter(lists);
                    //修改元素
                    modifiedIds = e.GetModifiedElementIds(filter);
                    if (modifiedIds.Count > 0)
                    {
                        HashSet<Element> changedElements = new HashSet<Element>(ElementComparer.Comparer);
                        foreach (ElementId id in modifiedIds)
                        {
                            Element element = e.GetDocument().GetElement(id);
                            // A changed type counts as a change to every instance using it. All
                            // non-type elements in the document are scanned, and those whose type
                            // id matches are merged in; ElementComparer decides which entries the
                            // set treats as duplicates.
                            if (element is ElementType)
                            {
                                objelementCollector = new FilteredElementCollector(e.GetDocument()).WhereElementIsNotElementType();
                                IEnumerable<Element> instances = objelementCollector.Where(cur => cur.GetTypeId().IntegerValue == id.IntegerValue);
                                changedElements.UnionWith(instances);
                            }
                            else
                            {
                                changedElements.Add(element);
                            }
                        }

                        // Any tracked modification marks the document changed, whether or not it
                        // is sent on as _Modified_ below.
                        if (changedElements.Count > 0)
                            RevitModel.Current().DocumentChanged = true;

                        // Only elements whose FamilyTag is missing from the first RevitData's
                        // SymbolTable are reported as _Modified_; elements with a known tag only
                        // set the flag above.
                        RevitData currentData = Revit2GFCModel.RevitModel.Current().RevitDataCollection[0];
                        List<ElementId> changedIds = new List<ElementId>();
                        foreach (Element element in changedElements)
                        {
                            FamilyTag tag = Revit2GFCModel.RevitModel.ElementType(element);
                            if (!currentData.SymbolTable.ContainsKey(tag))
                            {
                                changedIds.Add(element.Id);
                            }
                        }
                        if (changedIds.Count > 0)
                            changedFactory.CreateResponse(DocumentChangedType._Modified_, changedIds);
                    }
                    // Run follows every CreateResponse call of this event, so it comes after the
                    // add, delete and modify requests are all made.
                    changedFactory.Run();

                    //监听GLDType
                    var elements = Revit2GFCModel.RevitModel.Current().RevitDataCollection[0].FilterElementByGLDType_All(new string[] { string.Empty });
                    if (elements.Count > 0)
                        RevitModel.Current().DocumentChanged = true;

                    // Levels and link instances get their own check. An added or modified one that
                    // is not a type sets DocumentChanged. Failing that, any GLDTypeTable entry
                    // with a null or empty value sets it.
                    List<ElementFilter> lists2 = new List<ElementFilter>();
                    lists2.Add(new ElementClassFilter(typeof(Level)));
                    lists2.Add(new ElementClassFilter(typeof(RevitLinkInstance)));
                    filter = new LogicalOrFilter(lists2);

                    //修改元素
                    if (e.GetModifiedElementIds(filter).Count > 0)
                    {
                        objelementCollector = new FilteredElementCollector(e.GetDocument(), e.GetModifiedElementIds(filter));
                        if (objelementCollector.WhereElementIsNotElementType().ToElementIds().Count > 0)
                        {
                            Revit2GFCModel.RevitModel.Current().DocumentChanged = true;
                        }

                        if (!Revit2GFCModel.RevitModel.Current().DocumentChanged)
                        {
                            foreach (var iter in Revit2GFCModel.RevitModel.Current().RevitDataCollection[0].GLDTypeTable)
                            {
                                if (string.IsNullOrEmpty(iter.Value))
                                {
                                    Revit2GFCModel.RevitModel.Current().DocumentChanged = true;
                                }
                            }
                        }
                    }

                    //添加元素
                    if (e.GetAddedElementIds(filter).Count > 0)
                    {
                        objelementCollector = new FilteredElementCollector(e.GetDocument(), e.GetAddedElementIds(filter));
                        if (objelementCollector.WhereElementIsNotElementType().ToElementIds().Count > 0)
                        {
                            Revit2GFCModel.RevitModel.Current().DocumentChanged = true;
                        }

                        if (!Revit2GFCModel.RevitModel.Current().DocumentChanged)
                        {
                            foreach (var iter in Revit2GFCModel.RevitModel.Current().RevitDataCollection[0].GLDTypeTable)
                            {
                                if (string.IsNullOrEmpty(iter.Value))
                                {
                                    Revit2GFCModel.RevitModel.Current().DocumentChanged = true;
                                }
                            }
                        }
                    }

                    // Link instances added or modified in this transaction are appended to
                    // RevitLinks; the set removes repeats within this one event.
                    HashSet<ElementId> hash = new HashSet<ElementId>();
                    hash.UnionWith(e.GetModifiedElementIds(new ElementClassFilter(typeof(RevitLinkInstance))));
                    hash.UnionWith(e.GetAddedElementIds(new ElementClassFilter(typeof(RevitLinkInstance))));
                    RevitModel.Current().RevitLinks.AddRange(hash);

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Closes the export report when a project document closes; IsFamilyDocument here is
        /// whatever the last handler stored, so the report is also closed once the model's own
        /// document is no longer open.
        /// </summary>
        void ControlledApplication_DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            if (!_enable)
                return;
            if (IsFamilyDocument && Revit2GFCModel.RevitModel.Current().CurDocument != null && Revit2GFCModel.RevitModel.Current().CurDocument.IsValidObject)
            {
            }           
            else
            {
                try
                {
                    // uiApp stays null until Subscribe runs, and until then no report is closed.
                    if (uiApp != null)
                    {
                        Revit2GFCControls.ExportReportUtil.CloseReport();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Before a project document is saved, it passes the document to DocumnetSave and then
        /// calls UpLoad(true) on the visibility page; family documents are passed over.
        /// </summary>
        void ControlledApplication_DocumentSaving(object sender, DocumentSavingEventArgs e)
        {
            if (!_enable)
                return;

            IsFamilyDocument = e.Document.IsFamilyDocument;
            if (IsFamilyDocument)
            {
            }
            else
            {
                try
                {
                    if (uiApp != null)
                    {
                        Revit2GFCControlsAPI.DocumnetSave(e.Document);
                        Revit2GFCControls.ElementVisibility.ElementVisibilityPage.Current().UpLoad(true);
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Rebuilds the add-in state for a newly opened project document. The visibility page is
        /// uploaded first, while the previous model document is still valid. The global base
        /// directory and config are then reloaded before DocumnetInit. DocumentChanged is read from
        /// storage only after that, for RevitModel's CurDocument.
        /// </summary>
        private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            if (!_enable)
                return;
            IsFamilyDocument = e.Document.IsFamilyDocument;
            if (IsFamilyDocument)
            {
            }        
            else
            {
                try
                {
                    if (uiApp != null)
                    {
                        if (Revit2GFCModel.RevitModel.Current().RevitDataCollection.Count > 0)
                        {
                            if (Revit2GFCModel.RevitModel.Current().CurDocument != null && Revit2GFCModel.RevitModel.Current().CurDocument.IsValidObject)
                                Revit2GFCControls.ElementVisibility.ElementVisibilityPage.Current().UpLoad(true);
                        }

                        // The model-check pane for the current product is hidden on every project
                        // open.
                        DockablePaneId paneId = Revit2GFCControls.ModelCheckReport.Utility.Globals.GetCurrentPaneId(Revit2GFCModel.RevitModel.Current().ProductName);
                        DockablePane m_dockableForm = uiApp.GetDockablePane(paneId);
                        if (m_dockableForm != null)
                        {
                            m_dockableForm.Hide();
                        }

                        // Global init Base Directory
                        string directedAssemblyDLL = System.Reflection.Assembly.GetExecutingAssembly().Location;
                        DirectoryInfo targetDirectory = new DirectoryInfo(directedAssemblyDLL);
                        Revit2GFCCore.Global.Current().Init((targetDirectory.Parent.Parent.FullName));
                        Revit2GFCCore.ConfigUtil.ReadConfig("");
                        //load logic data
                        Revit2GFCControlsAPI.DocumnetInit(e.Document,true);

                        bool isFirstOpen = true;
                        // Read from the opened document's storage; it later decides whether the
                        // visibility pane starts hidden.
                        isFirstOpen = StoragerManager.GetInstance(e.Document).GetIsFirstOpen();

                        // The export button is enabled once a project document has gone through
                        // initialization.
                        MenuData.ExportBtn.Item.Enabled = true;
                        MenuData.ExportBtn.IsSetted = true;

                        // Replaces the in-memory flag with the value StoragerManager returns for
                        // CurDocument, so whatever the previous document had set is discarded.
                        Revit2GFCModel.RevitModel.Current().DocumentChanged = StoragerManager.GetInstance(Revit2GFCModel.RevitModel.Current().CurDocument).GetIsDocumentChanged(); 
                        Revit2GFCControls.ElementVisibility.ElementVisibilityPage.Current().LoadData();
                        DockablePane element_pane = uiApp.GetDockablePane(Revit2GFCUI.VISIBILITYPANEID);
                        if (element_pane != null)
                        {
                            // The visibility pane is hidden on first open, when no RevitData
                            // exists, or when the first entry's FloorBelongTable is empty. The
                            // short-circuit keeps index 0 from being read on an empty collection.
                            if (isFirstOpen || Revit2GFCModel.RevitModel.Current().RevitDataCollection.Count == 0 || Revit2GFCModel.RevitModel.Current().RevitDataCollection[0].FloorBelongTable.Count == 0)
                                element_pane.Hide();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Activating a view of a project document re-initializes the model only when the active
        /// view really switches; the visibility page is reloaded either way.
        /// </summary>
        private void UIControlledApplication_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (!_enable)
                return;
            IsFamilyDocument = e.CurrentActiveView.Document.IsFamilyDocument;
            if (IsFamilyDocument)
            {
            }
            else
            {
                try
                {
                    if (uiApp != null)
                    {
                        View cur = e.CurrentActiveView;
                        View pre = e.PreviousActiveView;

                        // Example: switching between two views of the same document changes
                        // UniqueId and triggers the rebuild, while re-activating the same view
                        // skips it and only reaches LoadData below.
                        if (pre == null || cur.Document != pre.Document || cur.UniqueId != pre.UniqueId)
                        {
                            if (Revit2GFCModel.RevitModel.Current().RevitDataCollection.Count > 0)
                            {
                                if (Revit2GFCModel.RevitModel.Current().CurDocument != null && Revit2GFCModel.RevitModel.Current().CurDocument.IsValidObject)
                                    Revit2GFCControls.ElementVisibility.ElementVisibilityPage.Current().UpLoad(true);
                            }

                            //更换模型的时候，如果插件窗口是可见的，如果版本不行同，关闭插件窗口
                            DockablePaneId paneId = Revit2GFCControls.ModelCheckReport.Utility.Globals.GetCurrentPaneId(Revit2GFCModel.RevitModel.Current().ProductName);
                            DockablePane m_dockableForm = uiApp.GetDockablePane(paneId);
                            if (m_dockableForm != null)
                            {
                                if (pre != null && cur != null)
                                {
                                    // The check pane is hidden only when both views exist and
                                    // their documents report different versions; an activation
                                    // with no previous view leaves it as it is.
                                    if (!Autodesk.Revit.DB.Document.GetDocumentVersion(cur.Document).IsEqual(Autodesk.Revit.DB.Document.GetDocumentVersion(pre.Document)))
                                    {
                                        m_dockableForm.Hide();
                                    }
                                }
                            }

                            // The shared model is cleared before DocumnetInit, which is passed
                            // false here, unlike the true passed when a document opens.
                            Revit2GFCModel.RevitModel.Current().Clear();

                            // Global init Base Directory
                            string directedAssemblyDLL = System.Reflection.Assembly.GetExecutingAssembly().Location;
                            DirectoryInfo targetDirectory = new DirectoryInfo(directedAssemblyDLL);
                            Revit2GFCCore.Global.Current().Init((targetDirectory.Parent.Parent.FullName));
                            Revit2GFCCore.ConfigUtil.ReadConfig("");                            
                            bool isFirstOpen = true;
                            Revit2GFCControlsAPI.DocumnetInit(e.Document,false);

                            isFirstOpen = StoragerManager.GetInstance(e.Document).GetIsFirstOpen();

                            MenuData.ExportBtn.Item.Enabled = true;
                            MenuData.ExportBtn.IsSetted = true;

                            DockablePane element_pane = uiApp.GetDockablePane(Revit2GFCUI.VISIBILITYPANEID);
                            if (element_pane != null)
                            {
                                // A first-open document starts with the visibility pane hidden.
                                if (isFirstOpen)
                                    element_pane.Hide();
                                else
                                {
                                    if (element_pane.IsShown())
                                        element_pane.Show();
                                }
                            }
                        }

                        // LoadData runs on every project-view activation, including a repeat
                        // activation of the same view.
                        Revit2GFCControls.ElementVisibility.ElementVisibilityPage.Current().LoadData();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
