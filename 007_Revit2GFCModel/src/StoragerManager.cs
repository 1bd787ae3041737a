/*
 * Each Set method turns one table of every RevitData in RevitModel.Current() into an XML string
 * and Write stores it in one string field of an extensible-storage entity on the document's
 * project information. Each Get method passes the field from Read to a parser that rebuilds the
 * tables keyed by UniqueID. Read and Write both get the schema from GetSchema, which creates it on
 * first use. A table is written in full each time, so the RevitDataCollection must hold every
 * document's data before a Set call, or the missing documents' tables are lost.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Revit2GFCModel.Floor;

namespace Revit2GFCModel
{
    /// <summary>
    /// Keeps the add-in's tables in the host document's own stored data (an entity on its project
    /// information, one string field per item), so they are saved with the model and come back
    /// when it is opened again. Per-document tables are keyed by RevitData.UniqueID (-1 host,
    /// else the link instance id); getters return null (or the default) when nothing is stored.
    /// </summary>
    public class StoragerManager
    {
        /// <summary>
        /// Schema.Lookup finds the schema by this id, so it must not change or data stored earlier
        /// cannot be read back.
        /// </summary>
        static readonly Guid SchemaId = new Guid("6f1c0d2e-5b7a-4c39-9e61-2a4d8b3f7c10");
        /// <summary>
        /// GetSchema builds the schema from this list, so every field name passed to Read or Write
        /// must be in it; a schema already created under the id keeps the fields it was built with.
        /// </summary>
        static readonly string[] Fields = { "GLDTypeTable", "SymbolVisibleTable", "FloorVisibleTable", "FloorBelongData", "ElementTransData", "ProjectSetInfo", "WallFaceSetVal", "FloorFaceSetVal", "IsFirstOpen", "IsDocumentChanged" };
        readonly Document document;

        private StoragerManager(Document doc)
        {
            document = doc;
        }

        /// <summary>Always the host document: the links' tables live in the host's storage too.</summary>
        public static StoragerManager GetInstance(Document doc)
        {
            // A new instance per call holds no cached state; pass the host document, since all
            // tables are written there.
            return new StoragerManager(doc);
        }

        public IDictionary<int, Dictionary<FamilyTag, string>> GetGLDTypeTable()
        {
            return ReadTables(Read("GLDTypeTable"), ReadTag, e => (string)e.Attribute("v"), FamilyTagComparer.Comparer);
        }

        public void SetGLDTypeTable()
        {
            // SetAttributeValue with a null value removes the attribute, so a null GLD type reads
            // back as null, while "" (a cleared type) is kept as an empty attribute and reads back
            // as "".
            Write("GLDTypeTable", WriteTables(d => d.GLDTypeTable, WriteTag, (e, v) => e.SetAttributeValue("v", v)));
        }

        public void SetSymbolVisibleTable()
        {
            Write("SymbolVisibleTable", WriteTables(d => d.VData.SymbolVisibleTable, WriteTag, (e, v) => e.SetAttributeValue("v", v)));
        }

        public void SetFloorVisibleTable()
        {
            // The key is stored as id and name, the two members GFloor.Equals compares.
            Write("FloorVisibleTable", WriteTables(d => d.VData.FloorVisibleTable, (e, f) => { e.SetAttributeValue("i", f.Id); e.SetAttributeValue("n", f.Name); }, (e, v) => e.SetAttributeValue("v", v)));
        }

        public void SetFloorBelongData()
        {
            Write("FloorBelongData", WriteTables(d => d.FloorBelongTable, (e, k) => e.SetAttributeValue("k", k), (e, v) => e.SetAttributeValue("v", v)));
        }

        public void SetElementTransData()
        {
            Write("ElementTransData", WriteTables(d => d.ElementTransData, WriteTag, (e, v) =>
            {
                e.SetAttributeValue("gc", v.GldCategory);
                e.SetAttributeValue("gt", v.GldType);
                e.SetAttributeValue("om", v.OriginalMaterial);
            }));
        }

        /// <summary>Writes RevitModel's ProjectInfoSettingTable.</summary>
        public void SetProjectSetInfo()
        {
            // Null values become "", since an XAttribute cannot hold null; a stored null therefore
            // reads back as "".
            Write("ProjectSetInfo", new XElement("T", RevitModel.Current().ProjectInfoSettingTable.Select(kv => new XElement("E", new XAttribute("k", kv.Key), new XAttribute("v", kv.Value ?? "")))).ToString());
        }

        /// <summary>Writes RevitModel's WallRefValue and GroundRefValue.</summary>
        public void SetFaceSetVals()
        {
            // Invariant culture keeps the decimal point fixed, so ReadDouble parses "100.5" the
            // same on any locale.
            Write("WallFaceSetVal", RevitModel.Current().WallRefValue.ToString(CultureInfo.InvariantCulture));
            Write("FloorFaceSetVal", RevitModel.Current().GroundRefValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", the strings the getters compare with
        /// bool.TrueString and bool.FalseString.
        /// </summary>
        public void SetIsFirstOpen(bool value) { Write("IsFirstOpen", value.ToString()); }
        public void SetIsDocumentChanged(bool value) { Write("IsDocumentChanged", value.ToString()); }

        public IDictionary<int, Dictionary<FamilyTag, int>> GetSymbolVisibleTable()
        {
            // The explicit int conversion throws when an E element has no "v" attribute.
            return ReadTables(Read("SymbolVisibleTable"), ReadTag, e => (int)e.Attribute("v"), FamilyTagComparer.Comparer);
        }

        public IDictionary<int, Dictionary<GFloor, int>> GetFloorVisibleTable()
        {
            // No comparer is needed because GFloor overrides Equals and GetHashCode.
            return ReadTables(Read("FloorVisibleTable"), e => new GFloor { Id = (int)e.Attribute("i"), Name = (string)e.Attribute("n") }, e => (int)e.Attribute("v"), null);
        }

        public IDictionary<int, Dictionary<int, int>> GetFloorBelongData()
        {
            return ReadTables(Read("FloorBelongData"), e => (int)e.Attribute("k"), e => (int)e.Attribute("v"), null);
        }

        public IDictionary<int, Dictionary<FamilyTag, ElementTransInfo>> GetElementTransData()
        {
            return ReadTables(Read("ElementTransData"), ReadTag, e => new ElementTransInfo { GldCategory = (string)e.Attribute("gc"), GldType = (string)e.Attribute("gt"), OriginalMaterial = (string)e.Attribute("om") }, FamilyTagComparer.Comparer);
        }

        /// <summary>Project settings, keys "ProjectName", "LinkIds" and "Floors".</summary>
        public IDictionary<string, string> GetProjectSetInfo()
        {
            string xml = Read("ProjectSetInfo");
            if (string.IsNullOrEmpty(xml))
                return null;
            // ToDictionary throws on a repeated or missing "k"; the keys come from a dictionary
            // when written, so they are unique.
            return XElement.Parse(xml).Elements().ToDictionary(e => (string)e.Attribute("k"), e => (string)e.Attribute("v"));
        }

        /// <summary>
        /// Both return 0, not RevitModel's default of 100, when nothing is stored, so callers must
        /// treat 0 as "unset".
        /// </summary>
        public double GetWallFaceSetVal() { return ReadDouble("WallFaceSetVal"); }
        public double GetFloorFaceSetVal() { return ReadDouble("FloorFaceSetVal"); }

        /// <summary>True until the add-in has stored that the document was set up.</summary>
        public bool GetIsFirstOpen() { return Read("IsFirstOpen") != bool.FalseString; }
        /// <summary>
        /// Only the stored string "True" gives true; no entity or a never-written field gives
        /// false.
        /// </summary>
        public bool GetIsDocumentChanged() { return Read("IsDocumentChanged") == bool.TrueString; }

        double ReadDouble(string field)
        {
            double value;
            // A missing or unparsable value gives 0.
            return double.TryParse(Read(field), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        static FamilyTag ReadTag(XElement e)
        {
            return new FamilyTag((string)e.Attribute("n"), (int)e.Attribute("i"), (string)e.Attribute("c"));
        }

        static void WriteTag(XElement e, FamilyTag tag)
        {
            e.SetAttributeValue("n", tag.Name);
            e.SetAttributeValue("i", tag.ID);
            e.SetAttributeValue("c", tag.GldCategory);
        }

        /// <summary>Format: &lt;T&gt;&lt;D id="UniqueID"&gt;&lt;E key… value…/&gt;…&lt;/D&gt;…&lt;/T&gt;.</summary>
        static IDictionary<int, Dictionary<K, V>> ReadTables<K, V>(string xml, Func<XElement, K> key, Func<XElement, V> value, IEqualityComparer<K> comparer)
        {
            // Null or "" means the field was never written, and the getter returns null.
            if (string.IsNullOrEmpty(xml))
                return null;
            Dictionary<int, Dictionary<K, V>> tables = new Dictionary<int, Dictionary<K, V>>();
            foreach (XElement d in XElement.Parse(xml).Elements("D"))
            {
                // FamilyTag keys need FamilyTagComparer so tags rebuilt from XML match those built
                // from the model.
                Dictionary<K, V> table = comparer == null ? new Dictionary<K, V>() : new Dictionary<K, V>(comparer);
                // A key repeated within one D keeps its last value.
                foreach (XElement e in d.Elements("E"))
                    table[key(e)] = value(e);
                // A repeated document id keeps the last D's table.
                tables[(int)d.Attribute("id")] = table;
            }
            return tables;
        }

        static string WriteTables<K, V>(Func<RevitData, IDictionary<K, V>> table, Action<XElement, K> key, Action<XElement, V> value)
        {
            XElement root = new XElement("T");
            // Each document gets a D even when its table is empty, so reading gives it an empty
            // dictionary rather than no entry.
            foreach (RevitData data in RevitModel.Current().RevitDataCollection)
            {
                XElement d = new XElement("D", new XAttribute("id", data.UniqueID));
                foreach (KeyValuePair<K, V> item in table(data))
                {
                    XElement e = new XElement("E");
                    key(e, item.Key);
                    value(e, item.Value);
                    d.Add(e);
                }
                root.Add(d);
            }
            return root.ToString();
        }

        Schema GetSchema()
        {
            Schema schema = Schema.Lookup(SchemaId);
            if (schema != null)
                return schema;
            // Finish registers the schema, so later Lookup calls in the session find it.
            SchemaBuilder builder = new SchemaBuilder(SchemaId);
            builder.SetSchemaName("Revit2GFCData");
            foreach (string field in Fields)
                builder.AddSimpleField(field, typeof(string));
            return builder.Finish();
        }

        string Read(string field)
        {
            // GetEntity returns an invalid entity when none is stored; that is reported as null.
            Entity entity = document.ProjectInformation.GetEntity(GetSchema());
            if (entity == null || !entity.IsValid())
                return null;
            return entity.Get<string>(field);
        }

        /// <summary>
        /// Opens and commits its own transaction unless one is already open (e.g. while saving).
        /// </summary>
        void Write(string field, string value)
        {
            Schema schema = GetSchema();
            Entity entity = document.ProjectInformation.GetEntity(schema);
            // The stored entity is updated when present, so the other fields keep their values.
            if (entity == null || !entity.IsValid())
                entity = new Entity(schema);
            entity.Set<string>(field, value);
            Transaction transaction = null;
            // IsModifiable is true while a transaction is already open; starting a second one
            // there would fail.
            if (!document.IsModifiable)
            {
                transaction = new Transaction(document, "Revit2GFC");
                transaction.Start();
            }
            // SetEntity replaces the whole entity, which is why the existing entity is fetched and
            // changed above instead of a new one being built.
            document.ProjectInformation.SetEntity(entity);
            if (transaction != null)
                transaction.Commit();
        }
    }
}
