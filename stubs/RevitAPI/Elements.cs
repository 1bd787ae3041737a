// Stand-in for Revit's API (the host program, not available here): elements, ids, categories and
// parameters as a model file describes them (see ModelFile.cs). Holds only called members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; private set; }
        public static ElementId InvalidElementId { get { return new ElementId(-1); } }
        public override bool Equals(object obj) { ElementId o = obj as ElementId; return o != null && o.IntegerValue == IntegerValue; }
        public override int GetHashCode() { return IntegerValue; }
    }

    public class ElementSet { }

    public class Element
    {
        internal Element() { }
        internal ElementId TypeIdValue = ElementId.InvalidElementId;
        internal readonly List<Parameter> Parameters = new List<Parameter>();
        internal readonly List<ElementId> MaterialIds = new List<ElementId>();
        internal readonly Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();
        /// <summary>Solids in world coordinates (FamilyInstance: LocalSolids moved by its transform).</summary>
        internal List<Solid> Solids = new List<Solid>();
        internal BoundingBoxXYZ Box;
        internal System.Xml.XmlElement Node;
        internal string NameValue;      // set as read from the file, without the checks of Name's setter
        internal bool Removed;          // deleted from its document (or its creation rolled back)

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; }
        public Category Category { get; internal set; }
        public Location Location { get; internal set; }
        public bool IsValidObject { get { return Document != null && Document.IsValidObject && !Removed; } }

        /// <summary>A type's name must be non-blank and not used by another type of its family (and category).</summary>
        public string Name
        {
            get { return NameValue; }
            set
            {
                Document.Modifiable();
                ElementType t = this as ElementType;
                if (t != null && string.IsNullOrWhiteSpace(value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The name of a type cannot be empty.");
                if (t != null && Document.Elements.OfType<ElementType>().Any(o => o != t && o.NameValue == value && o.FamilyName == t.FamilyName && o.Category == t.Category))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + value + "\" is already in use by another type of the family.");
                Document.Touch(this);
                NameValue = value;
            }
        }

        public ElementId GetTypeId() { return TypeIdValue; }

        public bool IsHidden(View view) { return view.Hidden.Contains(Id); }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return Parameters.FirstOrDefault(p => p.BuiltIn == parameterId && parameterId != BuiltInParameter.INVALID);
        }

        public Parameter LookupParameter(string name) { return Parameters.FirstOrDefault(p => p.Name == name); }

        /// <summary>
        /// Apart from the null check, this stub ignores the options, so detail level and reference
        /// computation change nothing. In Revit, the returned geometry depends on these options.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
        {
            if (options == null) throw new ArgumentNullException("options");
            return Solids.Count == 0 ? null : new GeometryElement(Solids.Cast<GeometryObject>());
        }

        /// <summary>
        /// The view argument is ignored, and the model box is always copied. Revit can return a box
        /// specific to the given view, or the model box when the view is null.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (Box == null) return null;
            return new BoundingBoxXYZ { Min = Box.Min, Max = Box.Max };
        }

        public GeometryObject GetGeometryObjectFromReference(Reference reference) { return reference.GeometryObject; }

        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials)
        {
            // In this stub, asking for paint materials always gives an empty list. Revit returns
            // the ids of materials painted onto the element's faces.
            if (returnPaintMaterials) return new List<ElementId>();
            // An element without materials of its own shows its type's, as its geometry carries them.
            Element type = MaterialIds.Count == 0 && Document != null ? Document.GetElement(GetTypeId()) : null;
            return new List<ElementId>(type != null ? type.MaterialIds : MaterialIds);
        }

        public void SetEntity(Entity entity)
        {
            Document.Modifiable();
            Document.Touch(this);
            Entities[entity.Schema.GUID] = entity.Copy();
        }

        public Entity GetEntity(Schema schema)
        {
            Entity e;
            return Entities.TryGetValue(schema.GUID, out e) ? e.Copy() : new Entity();
        }
    }

    public class Category
    {
        internal Category(int id, string name, CategoryType type) { Id = new ElementId(id); Name = name; CategoryType = type; }
        public ElementId Id { get; private set; }
        public string Name { get; private set; }
        public CategoryType CategoryType { get; private set; }
        /// <summary>
        /// This stub always returns null. Revit returns the parent category for a subcategory, and
        /// null only for a top-level category.
        /// </summary>
        public Category Parent { get { return null; } }
    }

    public class Categories : IEnumerable
    {
        internal readonly Dictionary<int, Category> Items = new Dictionary<int, Category>();
        public IEnumerator GetEnumerator() { return Items.Values.GetEnumerator(); }
    }

    public class Settings
    {
        internal Settings(Categories categories) { Categories = categories; }
        public Categories Categories { get; private set; }
    }

    public class Parameter
    {
        internal BuiltInParameter BuiltIn = BuiltInParameter.INVALID;
        internal string Name;
        internal object Value;
        internal string Text;
        internal StorageType StorageType;
        internal Document Document;

        public bool HasValue { get { return Value != null; } }
        public double AsDouble() { return Value is double ? (double)Value : Value is int ? (int)Value : 0.0; }
        public ElementId AsElementId() { return Value as ElementId ?? ElementId.InvalidElementId; }
        public string AsValueString()
        {
            if (StorageType != StorageType.ElementId) return StorageType == StorageType.String ? null : Text;
            Element e = Document.GetElement(AsElementId());
            return e == null ? null : e.Name;
        }
    }

    public class CompoundStructureLayer
    {
        internal ElementId MaterialId;
        public double Width { get; internal set; }
    }

    public class CompoundStructure
    {
        internal readonly List<CompoundStructureLayer> Layers = new List<CompoundStructureLayer>();
        internal int FirstCore = -1, LastCore = -1;
        public IList<CompoundStructureLayer> GetLayers() { return new List<CompoundStructureLayer>(Layers); }
        public int GetFirstCoreLayerIndex() { return FirstCore; }
        public int GetLastCoreLayerIndex() { return LastCore; }
        public ElementId GetMaterialId(int layerIdx) { return Layers[layerIdx].MaterialId; }
    }

    public class Location { }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; private set; }
    }

    public class Reference
    {
        internal Reference(GeometryObject geometry) { GeometryObject = geometry; }
        internal readonly GeometryObject GeometryObject;
    }

    public class CurtainGridSet { }

    // ---- types -----------------------------------------------------------------------------
    public class ElementType : Element
    {
        public string FamilyName { get; internal set; }
    }

    public class FamilySymbol : ElementType
    {
        public Family Family { get; internal set; }
    }

    public class HostObjAttributes : ElementType
    {
        internal CompoundStructure Structure;
        public CompoundStructure GetCompoundStructure() { return Structure; }
    }

    public class WallType : HostObjAttributes
    {
        public WallKind Kind { get; internal set; }
    }

    public class FloorType : HostObjAttributes { }
    public class CeilingType : HostObjAttributes { }
    public class RoofType : HostObjAttributes { }

    public class Family : Element
    {
        internal System.Xml.XmlElement Definition;
    }

    // ---- instances ---------------------------------------------------------------------------
    public class HostObject : Element { }

    public class Wall : HostObject
    {
        public WallType WallType { get { return Document.GetElement(GetTypeId()) as WallType; } }
    }

    public class Floor : HostObject { }
    public class Ceiling : HostObject { }
    public class FaceWall : HostObject { }
    public class CurtainSystem : HostObject { }
    public class ContFooting : HostObject { }
    public class SlabEdge : HostObject { }

    public class RoofBase : HostObject
    {
        internal CurtainGridSet Grids;
        public CurtainGridSet CurtainGrids { get { return Grids; } }
        public RoofType RoofType { get { return Document.GetElement(GetTypeId()) as RoofType; } }
    }

    public class FootPrintRoof : RoofBase { }
    public class ExtrusionRoof : RoofBase { }

    public class MEPCurve : HostObject
    {
        internal ConnectorManager Manager;
        public ConnectorManager ConnectorManager { get { return Manager; } }
    }

    public class Instance : Element
    {
        internal Transform Placement = Transform.Identity;
        public Transform GetTransform() { return Placement; }
    }

    public class FamilyInstance : Instance
    {
        internal List<Solid> LocalSolids = new List<Solid>();
        internal MEPModel Mep;
        internal ElementId HostId = ElementId.InvalidElementId;

        public FamilySymbol Symbol { get { return Document.GetElement(GetTypeId()) as FamilySymbol; } }
        public Element Host { get { return Document.GetElement(HostId); } }
        public MEPModel MEPModel { get { return Mep; } }

        public ElementId StructuralMaterialId
        {
            get
            {
                Parameter p = get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
                return p == null ? ElementId.InvalidElementId : p.AsElementId();
            }
        }

        public GeometryElement GetOriginalGeometry(Options options)
        {
            return LocalSolids.Count == 0 ? null : new GeometryElement(LocalSolids.Cast<GeometryObject>());
        }

        public Transform GetTotalTransform() { return Placement; }
    }

    public class ImportInstance : Instance { }

    public class RevitLinkInstance : Instance
    {
        internal string LinkPath;
        public Document GetLinkDocument() { return Document.OpenLink(LinkPath); }
    }

    public class Level : Element
    {
        public double Elevation { get; internal set; }
    }

    public class Material : Element { }
    public class Opening : Element { }
    public class ProjectInfo : Element { }
    public class View : Element
    {
        internal HashSet<ElementId> Hidden = new HashSet<ElementId>();

        public void HideElements(ICollection<ElementId> elementIds) { Hide(elementIds, true); }
        public void UnhideElements(ICollection<ElementId> elementIds) { Hide(elementIds, false); }

        void Hide(ICollection<ElementId> ids, bool hide)
        {
            Document.Modifiable();
            if (ids.Any(id => Document.GetElement(id) == null))
                throw new Autodesk.Revit.Exceptions.ArgumentException("One or more elements in elementIds do not exist in the document.");
            if (hide && ids.Any(id => Document.GetElement(id) is ElementType || id.Equals(Id)))
                throw new Autodesk.Revit.Exceptions.ArgumentException("One or more elements in elementIds cannot be hidden in the view.");
            Document.Touch(this);
            foreach (ElementId id in ids) if (hide) Hidden.Add(id); else Hidden.Remove(id);
        }
    }
    public class WallSweep : Element { }
    public class GeomCombination : Element { }

    public class GenericForm : Element { }

    public class Extrusion : GenericForm
    {
        public Sketch Sketch { get; internal set; }
    }

    public class Sweep : GenericForm
    {
        public Sketch PathSketch { get; internal set; }
        public Sketch ProfileSketch { get; internal set; }
    }

    public class Blend : GenericForm { }
    public class SweptBlend : GenericForm { }
    public class Revolution : GenericForm { }

    public class Sketch : Element
    {
        public CurveArrArray Profile { get; internal set; }
        public SketchPlane SketchPlane { get; internal set; }
    }

    public class SketchPlane : Element
    {
        internal Plane PlaneValue;
        public Plane GetPlane() { return PlaneValue; }
    }

    // ---- MEP connectors ----------------------------------------------------------------------
    public class MEPModel
    {
        internal MEPModel(ConnectorManager manager) { ConnectorManager = manager; }
        public ConnectorManager ConnectorManager { get; private set; }
    }

    public class ConnectorManager
    {
        internal ConnectorManager(Element owner) { Owner = owner; }
        public Element Owner { get; private set; }
        public ConnectorSet Connectors { get; } = new ConnectorSet();
    }

    public class ConnectorSet : IEnumerable
    {
        internal readonly List<Connector> Items = new List<Connector>();
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Connector
    {
        internal string Target;   // "elementId:connectorId" from the model file, resolved on demand
        public ConnectorManager ConnectorManager { get; internal set; }
        public Element Owner { get { return ConnectorManager.Owner; } }
        public int Id { get; internal set; }
        public ConnectorProfileType Shape { get; internal set; }

        /// <summary>The connectors this one is joined to (both directions of a join are found).</summary>
        public ConnectorSet AllRefs
        {
            get
            {
                ConnectorSet set = new ConnectorSet();
                foreach (Connector c in Owner.Document.AllConnectors())
                    if (c != this && (Points(this, c) || Points(c, this))) set.Items.Add(c);
                return set;
            }
        }

        static bool Points(Connector from, Connector to)
        {
            return from.Target == to.Owner.Id.IntegerValue + ":" + to.Id;
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Fascia : HostObject { }
    public class Gutter : HostObject { }
    public class Railing : Element { }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve { }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : MEPCurve
    {
        /// <summary>A pipe from start to end on the level, of the size Revit takes from the type's routing
        /// preferences: here the type's RBS_PIPE_DIAMETER_PARAM. systemTypeId is not checked, as the
        /// stand-in has no piping system types. Built from a model-file node, as one read from the file.</summary>
        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            document.Modifiable();
            ElementType type = document.GetElement(pipeTypeId) as ElementType;
            if (type == null || type.Category == null || type.Category.Id.IntegerValue != (int)BuiltInCategory.OST_PipeCurves)
                throw new Autodesk.Revit.Exceptions.ArgumentException("pipeTypeId is not a pipe type.");
            Parameter d = type.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
            if (d == null || !(d.AsDouble() > 0))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The pipe type has no size to take.");
            if (!(document.GetElement(levelId) is Level)) throw new Autodesk.Revit.Exceptions.ArgumentException("levelId is not a level.");
            Line.CreateBound(startPoint, endPoint);   // throws for coincident points before anything is added
            return (Pipe)ModelFile.CreateCurve(document, "Pipe", pipeTypeId, levelId, startPoint, endPoint, d.AsDouble());
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTray : MEPCurve { }
    public class Conduit : MEPCurve { }
}

// Imported by the add-in but no type of them is used; a namespace only exists in an assembly
// through a type, so each holds an internal marker.
namespace Autodesk.Revit.DB.Structure { internal static class NamespaceMarker { } }
namespace Autodesk.Revit.DB.Analysis { internal static class NamespaceMarker { } }
