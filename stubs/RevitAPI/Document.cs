// Stand-in for Revit's API (the host program, not available here): a document opened from a plain
// model file (ModelFile.cs), its transactions, failures and host-face queries. Holds only called
// members.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        internal readonly List<Element> Elements = new List<Element>();
        internal readonly Dictionary<int, Element> ById = new Dictionary<int, Element>();
        internal readonly Dictionary<string, Document> Links = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);
        internal XmlDocument Xml;
        internal Guid VersionGuid;
        internal int Saves;
        internal string FamilyTitle;
        internal bool Modified;
        internal HashSet<ElementId> Changed;            // ids touched in the open transaction
        List<KeyValuePair<Element, Kept>> txSnapshot, groupSnapshot;

        internal Document(Application application) { Application = application; IsValidObject = true; }

        public Application Application { get; private set; }
        public string PathName { get; internal set; }
        public bool IsFamilyDocument { get; internal set; }
        public bool IsLinked { get; internal set; }
        public bool IsValidObject { get; internal set; }
        public bool IsModifiable { get { return txSnapshot != null; } }
        public ProjectInfo ProjectInformation { get { return Elements.OfType<ProjectInfo>().FirstOrDefault(); } }
        public Settings Settings { get; internal set; }
        /// <summary>The document's first view (also the one UIApplication activates).</summary>
        public View ActiveView { get { return Elements.OfType<View>().FirstOrDefault(); } }

        public string Title
        {
            get
            {
                if (FamilyTitle != null) return FamilyTitle;
                string name = Path.GetFileName(PathName ?? "");
                return name.EndsWith(ModelFile.Extension, StringComparison.OrdinalIgnoreCase)
                    ? name.Substring(0, name.Length - ModelFile.Extension.Length) : Path.GetFileNameWithoutExtension(name);
            }
        }

        public static DocumentVersion GetDocumentVersion(Document doc) { return new DocumentVersion(doc.VersionGuid, doc.Saves); }

        public Element GetElement(ElementId id)
        {
            Element e;
            return id != null && ById.TryGetValue(id.IntegerValue, out e) ? e : null;
        }

        public Element GetElement(string uniqueId) { return Elements.FirstOrDefault(e => e.UniqueId == uniqueId); }

        public Document EditFamily(Family loadedFamily)
        {
            // Unlike Revit, this stub does not check whether a transaction is open here; Revit
            // refuses EditFamily while the document is modifiable.
            if (IsFamilyDocument || loadedFamily.Definition == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The family is not editable.");
            return ModelFile.LoadFamily(this, loadedFamily);
        }

        public void Save()
        {
            if (IsFamilyDocument || IsLinked || PathName == null) throw new InvalidOperationException("This document cannot be saved.");
            if (IsModifiable) throw new InvalidOperationException("A transaction is still open.");
            // Only DocumentSaving is raised by this stub's Save. Revit also raises DocumentSaved
            // once the file has been written.
            Application.Raise(new DocumentSavingEventArgs(this));
            VersionGuid = Guid.NewGuid();
            Saves++;
            ModelFile.Write(this);
            Modified = false;
        }

        public bool Close(bool saveModified)
        {
            // This stub lets any document be closed, including the one UIApplication activates.
            // Revit's Close refuses the active document.
            if (IsModifiable) throw new InvalidOperationException("A transaction is still open.");
            if (saveModified && Modified) Save();
            foreach (Document link in Links.Values) link.IsValidObject = false;
            IsValidObject = false;
            Application.Closed(this);
            return true;
        }

        internal Document OpenLink(string path)
        {
            Document link;
            if (!Links.TryGetValue(path, out link) || !link.IsValidObject)
            {
                if (!File.Exists(path)) return null;
                Links[path] = link = ModelFile.Load(Application, path, true);
            }
            return link;
        }

        internal IEnumerable<Connector> AllConnectors()
        {
            foreach (Element e in Elements)
            {
                ConnectorManager m = e is MEPCurve ? ((MEPCurve)e).Manager : e is FamilyInstance && ((FamilyInstance)e).Mep != null ? ((FamilyInstance)e).Mep.ConnectorManager : null;
                if (m != null) foreach (Connector c in m.Connectors) yield return c;
            }
        }

        internal void Add(Element e)
        {
            e.Document = this;
            Elements.Add(e);
            ById[e.Id.IntegerValue] = e;
        }

        internal void Touch(Element e) { Changed.Add(e.Id); }

        /// <summary>Edits need an open transaction.</summary>
        internal void Modifiable()
        {
            if (!IsModifiable) throw new InvalidOperationException("Attempt to modify the model outside of transaction.");
        }

        /// <summary>Deletes the element and the family instances it hosts (theirs too), as Revit deletes dependents.</summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            Modifiable();
            Element e = GetElement(elementId);
            if (e == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
            List<Element> gone = new List<Element> { e };
            for (int i = 0; i < gone.Count; i++)
                gone.AddRange(Elements.OfType<FamilyInstance>().Where(f => f.HostId.Equals(gone[i].Id) && !gone.Contains(f)));
            foreach (Element x in gone) { Elements.Remove(x); ById.Remove(x.Id.IntegerValue); x.Removed = true; }
            return gone.Select(x => x.Id).ToList();
        }

        // ---- transactions: which elements there are, their names, views' hidden ids and element
        // data (entities) are what a transaction can change here -------------------------------
        sealed class Kept
        {
            readonly string name; readonly Dictionary<Guid, Entity> entities; readonly HashSet<ElementId> hidden;
            internal Kept(Element e) { name = e.NameValue; entities = new Dictionary<Guid, Entity>(e.Entities); hidden = e is View ? new HashSet<ElementId>(((View)e).Hidden) : null; }

            internal bool Same(Element e)
            {
                Entity x;
                return e.NameValue == name && (hidden == null || hidden.SetEquals(((View)e).Hidden))
                    && e.Entities.Count == entities.Count && entities.All(p => e.Entities.TryGetValue(p.Key, out x) && x == p.Value);
            }

            internal void Put(Element e)
            {
                e.NameValue = name;
                e.Entities.Clear();
                foreach (var p in entities) e.Entities[p.Key] = p.Value;
                if (hidden != null) ((View)e).Hidden = new HashSet<ElementId>(hidden);
            }
        }

        List<KeyValuePair<Element, Kept>> Snapshot() { return Elements.Select(e => new KeyValuePair<Element, Kept>(e, new Kept(e))).ToList(); }

        /// <summary>The elements there are now but not in the snapshot, and those in it but gone now.</summary>
        void Compare(List<KeyValuePair<Element, Kept>> snapshot, out List<ElementId> newer, out List<ElementId> gone)
        {
            HashSet<Element> before = new HashSet<Element>(snapshot.Select(p => p.Key));
            newer = Elements.Where(e => !before.Contains(e)).Select(e => e.Id).ToList();
            gone = snapshot.Where(p => p.Key.Removed).Select(p => p.Key.Id).ToList();
        }

        /// <summary>Puts the snapshot back; returns that as a change (elements back: added, gone: deleted,
        /// changed: modified), or null when nothing changed.</summary>
        DocumentChangedEventArgs Restore(List<KeyValuePair<Element, Kept>> snapshot)
        {
            List<ElementId> newer, gone;
            Compare(snapshot, out newer, out gone);
            List<ElementId> changed = snapshot.Where(p => !p.Key.Removed && !p.Value.Same(p.Key)).Select(p => p.Key.Id).ToList();
            foreach (Element e in Elements) e.Removed = true;
            Elements.Clear();
            ById.Clear();
            foreach (var p in snapshot) { p.Value.Put(p.Key); p.Key.Removed = false; Add(p.Key); }
            return gone.Count + changed.Count + newer.Count == 0 ? null : new DocumentChangedEventArgs(this, gone, changed, newer);
        }

        internal void BeginTransaction()
        {
            if (IsModifiable) throw new InvalidOperationException("A transaction is already open in this document.");
            if (!IsValidObject || IsLinked) throw new InvalidOperationException("This document cannot be modified.");
            txSnapshot = Snapshot();
            Changed = new HashSet<ElementId>();
        }

        /// <summary>Ends the open transaction; a commit goes through failure processing first.</summary>
        internal bool EndTransaction(bool commit)
        {
            if (commit)
                Application.Raise(new FailuresProcessingEventArgs(new FailuresAccessor()));
            List<ElementId> added, deleted;
            Compare(txSnapshot, out added, out deleted);
            List<ElementId> modified = Changed.Where(id => !added.Contains(id) && !deleted.Contains(id) && ById.ContainsKey(id.IntegerValue)).ToList();
            if (!commit) Restore(txSnapshot);
            txSnapshot = null;
            Changed = null;
            if (commit && added.Count + modified.Count + deleted.Count > 0)
            {
                Modified = true;
                Application.Raise(new DocumentChangedEventArgs(this, added, modified, deleted));
            }
            return commit;
        }

        internal void BeginGroup() { groupSnapshot = Snapshot(); }

        internal void EndGroup(bool commit)
        {
            if (IsModifiable) throw new InvalidOperationException("A transaction is still open inside the group.");
            if (!commit)
            {
                DocumentChangedEventArgs restored = Restore(groupSnapshot);
                if (restored != null) Application.Raise(restored);
            }
            groupSnapshot = null;
        }
    }

    public class DocumentVersion
    {
        readonly Guid guid; readonly int saves;
        internal DocumentVersion(Guid guid, int saves) { this.guid = guid; this.saves = saves; }
        public bool IsEqual(DocumentVersion other) { return other != null && other.guid == guid && other.saves == saves; }
    }

    public class Transaction
    {
        readonly Document document;
        TransactionStatus status = TransactionStatus.Uninitialized;
        /// <summary>
        /// The name is ignored in this stub. Revit keeps it as the transaction's name, which is
        /// what appears in its undo list.
        /// </summary>
        public Transaction(Document document, string name) { this.document = document; }

        public TransactionStatus Start() { document.BeginTransaction(); return status = TransactionStatus.Started; }

        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            // In this stub, EndTransaction(true) always returns true and no failure is ever
            // posted, so Commit always ends Committed. In Revit, failure processing can roll the
            // commit back, and Commit then returns RolledBack.
            return status = document.EndTransaction(true) ? TransactionStatus.Committed : TransactionStatus.RolledBack;
        }
    }

    public class TransactionGroup : IDisposable
    {
        readonly Document document;
        TransactionStatus status = TransactionStatus.Uninitialized;
        public TransactionGroup(Document document) { this.document = document; }

        /// <summary>
        /// This stub has an empty body, so the name is discarded. Revit stores it as the group's
        /// name.
        /// </summary>
        public void SetName(string name) { }
        public TransactionStatus GetStatus() { return status; }

        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started) throw new InvalidOperationException("The group has already been started.");
            document.BeginGroup();
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() { return End(true); }
        public TransactionStatus RollBack() { return End(false); }

        TransactionStatus End(bool commit)
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The group has not been started.");
            document.EndGroup(commit);
            return status = commit ? TransactionStatus.Committed : TransactionStatus.RolledBack;
        }

        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public class FailureMessageAccessor
    {
        readonly FailureSeverity severity;
        internal FailureMessageAccessor(FailureSeverity severity) { this.severity = severity; }
        public FailureSeverity GetSeverity() { return severity; }
    }

    /// <summary>Nothing in the stand-in posts a failure, so there is never one to read or resolve.</summary>
    public class FailuresAccessor
    {
        internal FailuresAccessor() { }
        public IList<FailureMessageAccessor> GetFailureMessages() { return new List<FailureMessageAccessor>(); }
        public void DeleteAllWarnings() { }
        public void ResolveFailure(FailureMessageAccessor failure) { }
    }

    public static class HostObjectUtils
    {
        public static IList<Reference> GetTopFaces(HostObject hostObject) { return Faces(hostObject, 1); }
        public static IList<Reference> GetBottomFaces(HostObject hostObject) { return Faces(hostObject, -1); }

        static IList<Reference> Faces(HostObject host, int side)
        {
            List<Reference> refs = new List<Reference>();
            foreach (Solid solid in host.Solids)
                foreach (Face f in solid.Faces)
                {
                    PlanarFace pf = f as PlanarFace;
                    if (pf != null && pf.FaceNormal.Z * side > 1e-6) refs.Add(new Reference(pf));
                }
            return refs;
        }
    }
}
