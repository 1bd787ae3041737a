// Stand-in for Revit's API (the host program, not available here): reads and writes the plain XML
// model file that replaces a project file. Lengths are millimetres in the file and feet inside.
// Format:
//   <Model guid=".." version=".." saves="n">
//     <ProjectInfo id name/>  <Material id name/>  <View id name [hidden="id id .."]/>
//     <Level id name elevation storey="1|0" structural="1|0"/>
//     <Type id class category family name [kind] [materials]> <Layer width material core="1"/>* <P/>* </Type>
//     <Family id name> <Element class="Extrusion|Sweep|..">..</Element>* </Family>   (EditFamily)
//     <Element id class category type level [host] [at="x,y,z" rot="deg"] [materials] [curtainGrids="1"]>
//       <Line from="x,y,z" to="x,y,z"/>                          location curve
//       <Box min max/> | <Prism z h pts="x,y x,y .."/> | <Sweep d | w h [base="1"]/>   geometry
//       <Connector id [d | w h] [to="elementId:connectorId"]/>*        (d: round, w h: rectangular)
//       <Sketch role="profile|path" origin normal> <Loop pts="x,y,z .." [closed="0"]/>* </Sketch>*
//       <P b="BUILTIN" | n="name"  mm= | d= | i= | s= | id= />*
//       <Entity schema="guid" name=".."> <F n="field" t="System.String">value</F>* </Entity>*
//     </Element>
//     <Link id file="other.model.xml" at="x,y,z" rot="deg"/>
//   </Model>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Builds a Document from the XML model file and writes the add-in's changes back into it. Load
    /// reads every node other than Element and Link first, so types, levels and materials exist
    /// when an element takes its category from its type. It then adds a project information and a
    /// view when the file has none, and ties each family symbol to the family of its family name,
    /// adding that family node if it is missing. Each element keeps its XML node, which Write
    /// updates in place and saves. LoadFamily builds a family document from a Family node's
    /// children.
    /// </summary>
    internal static class ModelFile
    {
        internal const string Extension = ".model.xml";
        const double MmPerFoot = 304.8;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static readonly Dictionary<string, Type> Classes = typeof(Element).Assembly.GetTypes()
            .Where(t => typeof(Element).IsAssignableFrom(t)).ToDictionary(t => t.Name);

        /// <summary>Revit's Chinese category names and kinds for the categories the stand-in knows.</summary>
        static readonly Dictionary<BuiltInCategory, string> CategoryNames = new Dictionary<BuiltInCategory, string>
        {
            {BuiltInCategory.OST_Walls,"墙"},{BuiltInCategory.OST_Floors,"楼板"},{BuiltInCategory.OST_Roofs,"屋顶"},{BuiltInCategory.OST_Ceilings,"天花板"},
            {BuiltInCategory.OST_Stairs,"楼梯"},{BuiltInCategory.OST_Ramps,"坡道"},{BuiltInCategory.OST_Levels,"标高"},{BuiltInCategory.OST_Views,"视图"},
            {BuiltInCategory.OST_Materials,"材质"},{BuiltInCategory.OST_PlumbingFixtures,"卫浴装置"},{BuiltInCategory.OST_StructuralFoundation,"结构基础"},
            {BuiltInCategory.OST_StructuralColumns,"结构柱"},{BuiltInCategory.OST_MechanicalEquipment,"机械设备"},{BuiltInCategory.OST_RvtLinks,"RVT 链接"},
            {BuiltInCategory.OST_RoofSoffit,"屋檐底板"},{BuiltInCategory.OST_GenericModel,"常规模型"},{BuiltInCategory.OST_ProjectInformation,"项目信息"},
            {BuiltInCategory.OST_DuctCurves,"风管"},{BuiltInCategory.OST_DuctFitting,"风管管件"},{BuiltInCategory.OST_DuctTerminal,"风道末端"},
            {BuiltInCategory.OST_DuctAccessory,"风管附件"},{BuiltInCategory.OST_PipeCurves,"管道"},{BuiltInCategory.OST_PipeFitting,"管件"},
            {BuiltInCategory.OST_PipeAccessory,"管路附件"},
        };

        static CategoryType KindOf(BuiltInCategory c)
        {
            switch (c)
            {
                case BuiltInCategory.OST_Levels: return CategoryType.Annotation;
                case BuiltInCategory.OST_Views: case BuiltInCategory.OST_Materials: case BuiltInCategory.OST_ProjectInformation: return CategoryType.Internal;
                default: return CategoryType.Model;
            }
        }

        // ---- reading -------------------------------------------------------------------------
        internal static Document Load(Application app, string path, bool linked)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(path);
            Document doc = NewDocument(app, xml);
            doc.PathName = path;
            doc.IsLinked = linked;
            XmlElement root = xml.DocumentElement;
            if (root.GetAttribute("guid") == "") root.SetAttribute("guid", Guid.NewGuid().ToString());
            doc.VersionGuid = root.GetAttribute("version") == "" ? Guid.NewGuid() : new Guid(root.GetAttribute("version"));
            doc.Saves = Int(root, "saves", 0);

            List<XmlElement> nodes = root.ChildNodes.OfType<XmlElement>().ToList();
            foreach (XmlElement n in nodes.Where(n => n.Name != "Element" && n.Name != "Link")) Read(doc, n);
            foreach (XmlElement n in nodes.Where(n => n.Name == "Element" || n.Name == "Link")) Read(doc, n);
            if (doc.ProjectInformation == null) Read(doc, Append(doc, "ProjectInfo", ""));
            if (!doc.Elements.OfType<View>().Any()) Read(doc, Append(doc, "View", "{三维}"));
            foreach (FamilySymbol s in doc.Elements.OfType<FamilySymbol>().ToList())
            {
                Family f = doc.Elements.OfType<Family>().FirstOrDefault(x => x.Name == s.FamilyName)
                    ?? (Family)Read(doc, Append(doc, "Family", s.FamilyName));
                s.Family = f;
            }
            return doc;
        }

        internal static Document LoadFamily(Document project, Family family)
        {
            Document doc = NewDocument(project.Application, null);
            doc.IsFamilyDocument = true;
            doc.FamilyTitle = family.Name;
            foreach (XmlElement n in family.Definition.ChildNodes.OfType<XmlElement>()) Read(doc, n);
            project.Application.OpenDocuments.Add(doc);   // open in the session until closed
            return doc;
        }

        static Document NewDocument(Application app, XmlDocument xml)
        {
            Categories cats = new Categories();
            foreach (var kv in CategoryNames) cats.Items[(int)kv.Key] = new Category((int)kv.Key, kv.Value, KindOf(kv.Key));
            return new Document(app) { Xml = xml, Settings = new Settings(cats) };
        }

        static XmlElement Append(Document doc, string tag, string name)
        {
            XmlElement n = doc.Xml.CreateElement(tag);
            n.SetAttribute("id", (doc.Elements.Count == 0 ? 1 : doc.Elements.Max(e => e.Id.IntegerValue) + 1).ToString(Inv));
            if (name != null) n.SetAttribute("name", name);
            doc.Xml.DocumentElement.AppendChild(n);
            return n;
        }

        static readonly Dictionary<string, string> DefaultClass = new Dictionary<string, string>
        {
            {"ProjectInfo","ProjectInfo"},{"Material","Material"},{"View","View"},{"Level","Level"},{"Type","FamilySymbol"},
            {"Family","Family"},{"Element","FamilyInstance"},{"Link","RevitLinkInstance"},
        };

        static readonly Dictionary<string, BuiltInCategory> DefaultCategory = new Dictionary<string, BuiltInCategory>
        {
            {"ProjectInfo",BuiltInCategory.OST_ProjectInformation},{"Material",BuiltInCategory.OST_Materials},{"View",BuiltInCategory.OST_Views},
            {"Level",BuiltInCategory.OST_Levels},{"Link",BuiltInCategory.OST_RvtLinks},
        };

        static Element Read(Document doc, XmlElement n)
        {
            string cls = n.GetAttribute("class");
            if (cls == "") cls = DefaultClass[n.Name];
            Element e = (Element)Activator.CreateInstance(Classes[cls], true);
            e.Node = n;
            e.Id = new ElementId(Int(n, "id", 0));
            e.NameValue = n.GetAttribute("name");
            // Elements of a family document have no XML, so they get only the eight hex digits of
            // their id, unlike Revit, whose unique ids always start with a GUID.
            e.UniqueId = n.HasAttribute("uid") ? n.GetAttribute("uid")
                : (doc.Xml == null ? "" : doc.Xml.DocumentElement.GetAttribute("guid") + "-") + e.Id.IntegerValue.ToString("x8");
            e.TypeIdValue = new ElementId(Int(n, "type", -1));
            foreach (string m in n.GetAttribute("materials").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                e.MaterialIds.Add(new ElementId(int.Parse(m, Inv)));
            doc.Add(e);

            BuiltInCategory cat;
            Element type = doc.GetElement(e.TypeIdValue);
            if (n.GetAttribute("category") != "") cat = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), n.GetAttribute("category"));
            else if (!DefaultCategory.TryGetValue(n.Name, out cat)) cat = type != null && type.Category != null ? (BuiltInCategory)type.Category.Id.IntegerValue : BuiltInCategory.INVALID;
            Category c;
            // A category outside CategoryNames leaves the element's Category null, unlike a Revit
            // project, whose settings hold every built-in category.
            e.Category = doc.Settings.Categories.Items.TryGetValue((int)cat, out c) ? c : null;

            foreach (XmlElement p in n.SelectNodes("P")) e.Parameters.Add(ReadParameter(doc, p));
            foreach (XmlElement x in n.SelectNodes("Entity")) ReadEntity(e, x);

            XmlElement line = n["Line"];
            if (line != null) e.Location = new LocationCurve(Line.CreateBound(Point(line, "from"), Point(line, "to")));

            if (e is ElementType) ((ElementType)e).FamilyName = n.GetAttribute("family");
            if (e is WallType) ((WallType)e).Kind = n.GetAttribute("kind") == "" ? WallKind.Basic : (WallKind)Enum.Parse(typeof(WallKind), n.GetAttribute("kind"));
            if (e is HostObjAttributes && n["Layer"] != null) ReadLayers((HostObjAttributes)e, n);
            if (e is Family) ((Family)e).Definition = n;
            if (e is RoofBase && n.GetAttribute("curtainGrids") == "1") ((RoofBase)e).Grids = new CurtainGridSet();
            if (e is Level)
            {
                Level l = (Level)e;
                l.Elevation = Mm(n, "elevation");
                Derive(l, BuiltInParameter.LEVEL_IS_BUILDING_STORY, Int(n, "storey", 1), Int(n, "storey", 1) == 1 ? "是" : "否");
                Derive(l, BuiltInParameter.LEVEL_IS_STRUCTURAL, Int(n, "structural", 0), Int(n, "structural", 0) == 1 ? "是" : "否");
            }
            if (e is Instance && n.HasAttribute("at"))
                ((Instance)e).Placement = Transform.CreateTranslation(Point(n, "at"))
                    * Transform.CreateRotationAtPoint(XYZ.BasisZ, Num(n, "rot") * Math.PI / 180, XYZ.Zero);
            if (e is RevitLinkInstance)
                ((RevitLinkInstance)e).LinkPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(doc.PathName), n.GetAttribute("file")));
            if (e is FamilyInstance) ((FamilyInstance)e).HostId = new ElementId(Int(n, "host", -1));
            if (e is View) ((View)e).Hidden = new HashSet<ElementId>(Ids(n.GetAttribute("hidden")));
            if (e is GenericForm) ReadSketches(doc, e, n);

            ReadGeometry(e, n);
            ReadConnectors(e, n);
            return e;
        }

        /// <summary>A new curve element (Pipe.Create): the node the file would hold for it, read as from the file.</summary>
        internal static Element CreateCurve(Document doc, string cls, ElementId typeId, ElementId levelId, XYZ start, XYZ end, double diameter)
        {
            XmlElement n = Append(doc, "Element", null), line = doc.Xml.CreateElement("Line"), sweep = doc.Xml.CreateElement("Sweep");
            n.SetAttribute("class", cls);
            n.SetAttribute("type", typeId.IntegerValue.ToString(Inv));
            n.SetAttribute("level", levelId.IntegerValue.ToString(Inv));
            line.SetAttribute("from", Text(start));
            line.SetAttribute("to", Text(end));
            sweep.SetAttribute("d", MmText(diameter));
            n.AppendChild(line);
            n.AppendChild(sweep);
            return Read(doc, n);
        }

        static Parameter ReadParameter(Document doc, XmlElement p)
        {
            Parameter par = new Parameter { Name = p.GetAttribute("n"), Document = doc };
            if (p.GetAttribute("b") != "") par.BuiltIn = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), p.GetAttribute("b"));
            if (par.Name == "") par.Name = par.BuiltIn.ToString();
            if (p.HasAttribute("mm")) Set(par, StorageType.Double, Mm(p, "mm"), p.GetAttribute("mm"));
            else if (p.HasAttribute("d")) Set(par, StorageType.Double, Num(p, "d"), p.GetAttribute("d"));
            else if (p.HasAttribute("i")) Set(par, StorageType.Integer, Int(p, "i", 0), p.GetAttribute("i"));
            else if (p.HasAttribute("id")) Set(par, StorageType.ElementId, new ElementId(Int(p, "id", -1)), p.GetAttribute("id"));
            else Set(par, StorageType.String, p.GetAttribute("s"), null);
            return par;
        }

        static void Set(Parameter p, StorageType t, object value, string text) { p.StorageType = t; p.Value = value; p.Text = text; }

        /// <summary>Adds a built-in parameter the host computes itself unless the file gives it.</summary>
        static void Derive(Element e, BuiltInParameter b, object value, string text)
        {
            // A value the file gives wins over the derived one, unlike Revit, where a wall type's
            // width and a floor type's thickness always follow the type's layers and cannot be
            // set.
            if (e.get_Parameter(b) != null) return;
            Parameter p = new Parameter { BuiltIn = b, Name = b.ToString() };
            Set(p, value is int ? StorageType.Integer : StorageType.Double, value, text ?? Convert.ToString(value, Inv));
            e.Parameters.Add(p);
        }

        static void ReadLayers(HostObjAttributes t, XmlElement n)
        {
            CompoundStructure cs = new CompoundStructure();
            double total = 0;
            foreach (XmlElement l in n.SelectNodes("Layer"))
            {
                if (l.GetAttribute("core") == "1") { if (cs.FirstCore < 0) cs.FirstCore = cs.Layers.Count; cs.LastCore = cs.Layers.Count; }
                cs.Layers.Add(new CompoundStructureLayer { Width = Mm(l, "width"), MaterialId = new ElementId(Int(l, "material", -1)) });
                total += Num(l, "width");
                if (cs.Layers.Last().MaterialId.IntegerValue >= 0 && !t.MaterialIds.Contains(cs.Layers.Last().MaterialId)) t.MaterialIds.Add(cs.Layers.Last().MaterialId);
            }
            t.Structure = cs;
            string text = total.ToString(Inv);
            if (t is WallType) Derive(t, BuiltInParameter.WALL_ATTR_WIDTH_PARAM, total / MmPerFoot, text);
            if (t is FloorType) Derive(t, BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, total / MmPerFoot, text);
        }

        static void ReadEntity(Element e, XmlElement x)
        {
            Guid guid = new Guid(x.GetAttribute("schema"));
            Schema s = Schema.Lookup(guid);
            if (s == null)
            {
                s = new Schema(guid) { SchemaName = x.GetAttribute("name") };
                foreach (XmlElement f in x.SelectNodes("F")) s.Fields[f.GetAttribute("n")] = Type.GetType(f.GetAttribute("t"));
                Schema.Registered[guid] = s;
            }
            Entity entity = new Entity(s);
            foreach (XmlElement f in x.SelectNodes("F"))
            {
                Type t;
                if (s.Fields.TryGetValue(f.GetAttribute("n"), out t) && t.FullName == f.GetAttribute("t") && !f.HasAttribute("unset"))
                    entity.Values[f.GetAttribute("n")] = Entity.FromText(f.InnerText, t);
            }
            e.Entities[guid] = entity;
        }

        static void ReadSketches(Document doc, Element form, XmlElement n)
        {
            foreach (XmlElement s in n.SelectNodes("Sketch"))
            {
                CurveArrArray profile = new CurveArrArray();
                foreach (XmlElement loop in s.SelectNodes("Loop"))
                {
                    CurveArray arr = new CurveArray();
                    foreach (Curve c in Polyline(Points(loop.GetAttribute("pts"), null), loop.GetAttribute("closed") != "0")) arr.Append(c);
                    profile.Append(arr);
                }
                SketchPlane plane = new SketchPlane { PlaneValue = new Plane(Point(s, "normal", 1), Point(s, "origin")), Category = form.Category };
                Sketch sketch = new Sketch { Profile = profile, SketchPlane = plane, Category = form.Category };
                plane.Document = sketch.Document = doc;
                if (form is Extrusion) ((Extrusion)form).Sketch = sketch;
                else if (form is Sweep && s.GetAttribute("role") == "path") ((Sweep)form).PathSketch = sketch;
                else if (form is Sweep) ((Sweep)form).ProfileSketch = sketch;
            }
        }

        // ---- geometry -------------------------------------------------------------------------
        static void ReadGeometry(Element e, XmlElement n)
        {
            List<Solid> solids = new List<Solid>();
            foreach (XmlElement g in n.ChildNodes.OfType<XmlElement>())
            {
                if (g.Name == "Box")
                {
                    XYZ a = Point(g, "min"), b = Point(g, "max");
                    solids.Add(GeometryCreationUtilities.CreateExtrusionGeometry(Polygon(new[] { a, new XYZ(b.X, a.Y, a.Z), new XYZ(b.X, b.Y, a.Z), new XYZ(a.X, b.Y, a.Z) }), XYZ.BasisZ, b.Z - a.Z));
                }
                else if (g.Name == "Prism")
                    solids.Add(GeometryCreationUtilities.CreateExtrusionGeometry(Polygon(Points(g.GetAttribute("pts"), Mm(g, "z"))), XYZ.BasisZ, Mm(g, "h")));
                else if (g.Name == "Sweep")
                    solids.Add(SweepAlong(e, g));
            }
            if (solids.Count == 0) return;
            Transform t = e is Instance ? ((Instance)e).Placement : Transform.Identity;
            if (e is FamilyInstance) ((FamilyInstance)e).LocalSolids = solids;
            e.Solids = solids.Select(s => SolidUtils.CreateTransformed(s, t)).ToList();
            // The element's box is that of its solids, as placed.
            List<BoundingBoxXYZ> boxes = e.Solids.Select(x => x.GetBoundingBox()).ToList();
            e.Box = new BoundingBoxXYZ
            {
                Min = new XYZ(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z)),
                Max = new XYZ(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z)),
            };
        }

        /// <summary>A run along the element's location line: round (d) or rectangular (w, h) section,
        /// centred on the line, or standing on it when base="1" (walls).</summary>
        static Solid SweepAlong(Element e, XmlElement g)
        {
            Line line = (Line)((LocationCurve)e.Location).Curve;
            XYZ p0 = line.GetEndPoint(0), dir = line.Direction;
            XYZ side = Math.Abs(dir.Z) > 0.999 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(dir).Normalize();
            XYZ up = dir.CrossProduct(side).Normalize();
            List<CurveLoop> loop;
            if (g.HasAttribute("d"))
            {
                double r = Mm(g, "d") / 2;
                XYZ a = p0 + side * r, b = p0 - side * r;
                loop = new List<CurveLoop> { CurveLoop.Create(new List<Curve> { Arc.Create(a, b, p0 + up * r), Arc.Create(b, a, p0 - up * r) }) };
            }
            else
            {
                double w = Mm(g, "w") / 2, h = Mm(g, "h");
                XYZ bottom = g.GetAttribute("base") == "1" ? p0 : p0 - up * (h / 2);
                loop = Polygon(new[] { bottom - side * w, bottom + side * w, bottom + side * w + up * h, bottom - side * w + up * h });
            }
            return GeometryCreationUtilities.CreateExtrusionGeometry(loop, dir, line.Length);
        }

        static List<CurveLoop> Polygon(IList<XYZ> pts)
        {
            return new List<CurveLoop> { CurveLoop.Create(Polyline(pts, true)) };
        }

        static List<Curve> Polyline(IList<XYZ> pts, bool closed)
        {
            List<Curve> curves = new List<Curve>();
            for (int i = 0; i < pts.Count - (closed ? 0 : 1); i++) curves.Add(Line.CreateBound(pts[i], pts[(i + 1) % pts.Count]));
            return curves;
        }

        static void ReadConnectors(Element e, XmlElement n)
        {
            XmlElement sweep = n["Sweep"];
            ConnectorManager manager = new ConnectorManager(e);
            Action<XmlElement, int> make = (x, id) =>
            {
                XmlElement size = x != null && (x.HasAttribute("d") || x.HasAttribute("w")) ? x : sweep;
                Connector c = new Connector { ConnectorManager = manager, Id = id, Target = x == null ? null : x.GetAttribute("to") };
                if (size != null) c.Shape = size.HasAttribute("d") ? ConnectorProfileType.Round : ConnectorProfileType.Rectangular;
                manager.Connectors.Items.Add(c);
            };
            List<XmlElement> nodes = n.SelectNodes("Connector").OfType<XmlElement>().ToList();
            if (e is MEPCurve)
            {
                for (int i = 0; i < 2; i++)
                    make(nodes.FirstOrDefault(x => Int(x, "id", -1) == i), i);
                ((MEPCurve)e).Manager = manager;
            }
            else if (e is FamilyInstance && nodes.Count > 0)
            {
                foreach (XmlElement x in nodes) make(x, Int(x, "id", 0));
                ((FamilyInstance)e).Mep = new MEPModel(manager);
            }
        }

        // ---- writing ----------------------------------------------------------------------------
        internal static void Write(Document doc)
        {
            // Only the version, the save count, which element nodes there are, names, a view's
            // hidden ids and entities are written. A parameter value or a location changed in the
            // session is not written and is gone after reloading, unlike Revit, which stores the
            // whole document.
            XmlElement root = doc.Xml.DocumentElement;
            root.SetAttribute("version", doc.VersionGuid.ToString());
            root.SetAttribute("saves", doc.Saves.ToString(Inv));
            // The file holds the nodes of the elements there are: deleted ones go, restored ones come back.
            HashSet<XmlNode> live = new HashSet<XmlNode>(doc.Elements.Select(e => e.Node));
            foreach (XmlElement n in root.ChildNodes.OfType<XmlElement>().Where(n => !live.Contains(n)).ToList()) root.RemoveChild(n);
            foreach (Element e in doc.Elements.Where(x => x.Node != null))
            {
                if (e.Node.ParentNode == null) root.AppendChild(e.Node);
                if ((e.Name ?? "") != e.Node.GetAttribute("name")) e.Node.SetAttribute("name", e.Name ?? "");
                if (e is View)   // the ids hidden in the view that are still elements
                {
                    string hidden = string.Join(" ", ((View)e).Hidden.Where(id => doc.GetElement(id) != null).Select(id => id.IntegerValue).OrderBy(i => i));
                    if (hidden != "") e.Node.SetAttribute("hidden", hidden); else e.Node.RemoveAttribute("hidden");
                }
                foreach (XmlNode old in e.Node.SelectNodes("Entity").OfType<XmlNode>().ToList()) e.Node.RemoveChild(old);
                foreach (Entity entity in e.Entities.Values)
                {
                    XmlElement x = doc.Xml.CreateElement("Entity");
                    x.SetAttribute("schema", entity.Schema.GUID.ToString());
                    x.SetAttribute("name", entity.Schema.SchemaName ?? "");
                    // Every field of the schema is written, so a new session learns the whole schema.
                    foreach (var kv in entity.Schema.Fields)
                    {
                        XmlElement f = doc.Xml.CreateElement("F");
                        f.SetAttribute("n", kv.Key);
                        f.SetAttribute("t", kv.Value.FullName);
                        object value;
                        if (entity.Values.TryGetValue(kv.Key, out value)) f.InnerText = Entity.ToText(value);
                        else f.SetAttribute("unset", "1");
                        x.AppendChild(f);
                    }
                    e.Node.AppendChild(x);
                }
            }
            doc.Xml.Save(doc.PathName);
        }

        // ---- attribute helpers ------------------------------------------------------------------
        static int Int(XmlElement n, string a, int dflt) { return n.HasAttribute(a) ? int.Parse(n.GetAttribute(a), Inv) : dflt; }
        static double Num(XmlElement n, string a) { return n.HasAttribute(a) ? double.Parse(n.GetAttribute(a), Inv) : 0; }
        static double Mm(XmlElement n, string a) { return Num(n, a) / MmPerFoot; }
        static IEnumerable<ElementId> Ids(string text) { return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(i => new ElementId(int.Parse(i, Inv))); }
        static string MmText(double feet) { return (feet * MmPerFoot).ToString("0.#########", Inv); }
        static string Text(XYZ p) { return string.Join(",", new[] { p.X, p.Y, p.Z }.Select(MmText)); }

        static XYZ Point(XmlElement n, string a, double scale = 1 / MmPerFoot)
        {
            double[] v = n.GetAttribute(a).Split(',').Select(s => double.Parse(s, Inv) * scale).ToArray();
            return new XYZ(v[0], v[1], v[2]);
        }

        /// <summary>"x,y x,y .." at height z (mm), or "x,y,z .." when z is null.</summary>
        static List<XYZ> Points(string text, double? z)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p =>
            {
                double[] v = p.Split(',').Select(s => double.Parse(s, Inv) / MmPerFoot).ToArray();
                return new XYZ(v[0], v[1], z ?? v[2]);
            }).ToList();
        }
    }
}
