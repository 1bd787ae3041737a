// Stand-in for Revit's API (the host program, not available here): the application that opens model
// files and raises the document events, the event arguments, and the command attributes. Holds
// only called members.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

[assembly: InternalsVisibleTo("RevitAPIUI")]

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        internal readonly List<Document> OpenDocuments = new List<Document>();

        /// <summary>Stand-in entry point: the running host.</summary>
        public Application() { Running = this; }

        /// <summary>The host started last: the one whose API context external events run in.</summary>
        internal static Application Running { get; private set; }

        /// <summary>
        /// This stub always returns "2019", whereas Revit reports the version of the product
        /// actually running.
        /// </summary>
        public string VersionNumber { get { return "2019"; } }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        public Document OpenDocumentFile(string modelPathName)
        {
            string path = Path.GetFullPath(modelPathName);
            Document doc = OpenDocuments.FirstOrDefault(d => string.Equals(d.PathName, path, StringComparison.OrdinalIgnoreCase));
            if (doc != null) return doc;
            doc = ModelFile.Load(this, path, false);
            OpenDocuments.Add(doc);
            Raise(new DocumentOpenedEventArgs(doc));
            return doc;
        }

        internal void Closed(Document doc)
        {
            if (!OpenDocuments.Remove(doc)) return;
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs());
        }

        internal void Raise(DocumentOpenedEventArgs e) { DocumentOpened?.Invoke(this, e); }
        internal void Raise(DocumentSavingEventArgs e) { DocumentSaving?.Invoke(this, e); }
        internal void Raise(DocumentChangedEventArgs e) { DocumentChanged?.Invoke(this, e); }
        internal void Raise(FailuresProcessingEventArgs e) { FailuresProcessing?.Invoke(this, e); }
    }

    /// <summary>The application as an add-in sees it at startup; its events are the application's.</summary>
    public class ControlledApplication
    {
        readonly Application app;
        internal ControlledApplication(Application app) { this.app = app; }

        public string VersionNumber { get { return app.VersionNumber; } }
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add { app.DocumentOpened += value; } remove { app.DocumentOpened -= value; } }
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed { add { app.DocumentClosed += value; } remove { app.DocumentClosed -= value; } }
        public event EventHandler<DocumentSavingEventArgs> DocumentSaving { add { app.DocumentSaving += value; } remove { app.DocumentSaving -= value; } }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add { app.DocumentChanged += value; } remove { app.DocumentChanged -= value; } }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; private set; }
    }

    public class DocumentClosedEventArgs : EventArgs { }

    public class DocumentSavingEventArgs : EventArgs
    {
        internal DocumentSavingEventArgs(Document document) { Document = document; }
        public Document Document { get; private set; }
    }

    public class DocumentChangedEventArgs : EventArgs
    {
        readonly Document document;
        readonly ICollection<ElementId> added, modified, deleted;

        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            this.document = document; this.added = added; this.modified = modified; this.deleted = deleted;
        }

        public Document GetDocument() { return document; }
        public ICollection<ElementId> GetAddedElementIds(ElementFilter filter) { return Pass(added, filter); }
        public ICollection<ElementId> GetModifiedElementIds(ElementFilter filter) { return Pass(modified, filter); }
        public ICollection<ElementId> GetDeletedElementIds() { return new List<ElementId>(deleted); }

        ICollection<ElementId> Pass(ICollection<ElementId> ids, ElementFilter filter)
        {
            return ids.Where(id => { Element e = document.GetElement(id); return e != null && filter.Passes(e); }).ToList();
        }
    }

    public class FailuresProcessingEventArgs : EventArgs
    {
        readonly FailuresAccessor accessor;
        internal FailuresProcessingEventArgs(FailuresAccessor accessor) { this.accessor = accessor; }
        public FailuresAccessor GetFailuresAccessor() { return accessor; }
        /// <summary>With no failures ever posted here, every result lets the transaction go on.</summary>
        public void SetProcessingResult(FailureProcessingResult result) { }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1 }
    public enum RegenerationOption { Manual = 1 }
    public enum JournalingMode { UsingCommandData = 0, NoCommandData = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped in this stub. Revit's TransactionAttribute keeps it as its Mode
        /// property, and Revit reads it to decide how the command may use transactions.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { }
    }
}
