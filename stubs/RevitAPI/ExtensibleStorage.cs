// Stand-in for Revit's API (the host program, not available here): the part of extensible storage
// that keeps an add-in's data on an element and in the saved model file. Holds only called members.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class SchemaBuilder
    {
        readonly Schema schema;
        public SchemaBuilder(Guid guid) { schema = new Schema(guid); }
        public void SetSchemaName(string name) { schema.SchemaName = name; }
        /// <summary>
        /// Revit's AddSimpleField returns a FieldBuilder for setting units and documentation; this
        /// stub returns nothing and keeps only the name and type.
        /// </summary>
        public void AddSimpleField(string fieldName, Type fieldType) { schema.Fields[fieldName] = fieldType; }

        public Schema Finish()
        {
            if (Schema.Lookup(schema.GUID) != null) throw new InvalidOperationException("A schema with this GUID already exists.");
            Schema.Registered[schema.GUID] = schema;
            return schema;
        }
    }

    public class Schema
    {
        internal static readonly Dictionary<Guid, Schema> Registered = new Dictionary<Guid, Schema>();
        internal readonly Dictionary<string, Type> Fields = new Dictionary<string, Type>();

        internal Schema(Guid guid) { GUID = guid; }
        public Guid GUID { get; private set; }
        public string SchemaName { get; internal set; }

        public static Schema Lookup(Guid guid)
        {
            Schema s;
            return Registered.TryGetValue(guid, out s) ? s : null;
        }
    }

    public class Entity
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        public Schema Schema { get; private set; }
        public bool IsValid() { return Schema != null; }

        public void Set<T>(string fieldName, T value) { Values[Field(fieldName, typeof(T))] = value; }

        public T Get<T>(string fieldName)
        {
            object v;
            return Values.TryGetValue(Field(fieldName, typeof(T)), out v) ? (T)v : default(T);
        }

        string Field(string fieldName, Type type)
        {
            Type declared;
            if (Schema == null || !Schema.Fields.TryGetValue(fieldName, out declared))
                throw new Autodesk.Revit.Exceptions.ArgumentException("No field \"" + fieldName + "\" in the schema.");
            if (declared != type)
                throw new Autodesk.Revit.Exceptions.ArgumentException("Field \"" + fieldName + "\" holds " + declared.Name + ".");
            return fieldName;
        }

        internal Entity Copy()
        {
            Entity e = new Entity(Schema);
            foreach (var kv in Values) e.Values[kv.Key] = kv.Value;
            return e;
        }

        internal static string ToText(object v) { return Convert.ToString(v, CultureInfo.InvariantCulture); }

        internal static object FromText(string text, Type type)
        {
            if (type == typeof(Guid)) return new Guid(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
