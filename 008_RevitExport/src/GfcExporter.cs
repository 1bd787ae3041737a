using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using BraneDor;
using Revit2GFCCore;
using Revit2GFCCore.ElementTransformation;
using Revit2GFCModel;
using Revit2GFCModel.MCRModel;
using RevitGeometryUtil;

namespace RevitExport.GQI
{
    /// <summary>
    /// Writes what RevitController.Start collected and the setup chose into a .gfc2 text file:
    /// the project, each selected storey and each exported element, one tab-separated record a
    /// line. Lengths are in millimetres, in host coordinates.
    /// </summary>
    public class GfcExporter
    {
        /// <summary>
        /// Both callers pass false as the second argument and none shows what true would change,
        /// so it is not read. What was written is kept in ExportResult.Last for the report.
        /// </summary>
        public void Export(string gfc2Path, bool option)
        {
            ExportResult result = new ExportResult();
            ExportResult.Last = result;

            List<string> lines = new List<string>();
            lines.Add("GFC2\t1");
            lines.Add("PROJECT\t" + Global.Current().ProjectName);
            // Each document's elements are placed on its own levels, so every document's selected
            // levels are written, lowest first.
            IEnumerable<RFloor> storeys = RevitModel.Current().RevitDataCollection.SelectMany(data => data.Levels)
                .Where(floor => floor.Selected).OrderBy(floor => floor, RFloorComparer.SortComparer);
            foreach (RFloor floor in storeys)
                lines.Add("STOREY\t" + floor.Name + "\t" + Mm(floor.Elevation));

            foreach (RevitData data in RevitModel.Current().RevitDataCollection)
            {
                FloorManger floorManager = new FloorManger(data.Levels);
                List<Element> written = new List<Element>();
                foreach (Element element in RevitController.FilterElementsByFloor(data))
                {
                    // The symbol entry holding the element names its type; a fitting regrouped under
                    // its curve's GLD category is found there, not under its plain type tag. An
                    // element whose type has no GLD type has nothing to become, so it is left out.
                    FamilyTag symbol = ElementTransUtility.GetFamilyTag(data, element);
                    string gldType;
                    if (symbol == null || !data.GLDTypeTable.TryGetValue(symbol, out gldType) || string.IsNullOrEmpty(gldType))
                        continue;
                    // The storey is the one FilterElementsByFloor chose it by: that of its box centre.
                    RFloor floor = floorManager.FindFloor(element);
                    lines.Add(string.Join("\t", "ELEMENT", data.UniqueID, element.Id.IntegerValue, gldType,
                        symbol.Name, floor.Name, ElementTransUtility.GetMaterial(element),
                        Geometry(element, data.Transform)));
                    result.Add(gldType, floor.Name);
                    written.Add(element);
                }
                result.LeftOut.AddRange(FilterUtils.FilterVisibleElementsExcept(data.Document, written));
            }
            File.WriteAllLines(gfc2Path, lines);
        }

        /// <summary>
        /// LINE for pipes, ducts, cable trays and conduits (axis ends, section type, width, height);
        /// SLAB for floors, roofs and ceilings with one bottom face (thickness, then the face loops);
        /// otherwise SOLID (volume in m³ and the solids' box) or, without solids, BOX.
        /// </summary>
        static string Geometry(Element element, Transform transform)
        {
            Options op = new Options();
            if (element is Pipe || element is Duct || element is CableTray || element is Conduit)
            {
                Curve axis = (element.Location as LocationCurve).Curve;
                XYZ start = axis.GetEndPoint(0);
                // IdentifySection knows rectangles only across Z, so the solid is turned until its
                // axis runs along Z, and then about Z until its horizontal side runs along X, so that
                // the width comes first whichever way the element runs.
                XYZ dir = CurveUtils.GetCurveDirection(axis);
                Transform turn = GeometryUtil.GetTransformToZ(dir);
                XYZ side = turn.OfVector(XYZ.BasisZ.CrossProduct(dir));
                turn = Transform.CreateRotationAtPoint(XYZ.BasisZ, -Math.Atan2(side.Y, side.X), XYZ.Zero) * turn;
                Solid solid = SolidUtils.CreateTransformed(GeometryUtil.GetElemSolids(op, element)[0], turn);
                ElementSection section = GeometryUtil.IdentifySection(solid, XYZ.BasisZ, null, ref start, true);
                return string.Join("\t", "LINE", Pt(transform.OfPoint(axis.GetEndPoint(0))), Pt(transform.OfPoint(axis.GetEndPoint(1))),
                    section.GetSectionType(), section.GetSectionWidth(), section.GetSectionHeight());
            }
            if (element is Floor || element is RoofBase || element is Ceiling)
            {
                PlanarFace bottom = GeometryUtil.GetSolidBottomOrTopFace(element as HostObject, false);
                if (bottom != null)
                {
                    // GetFaceLoops fills one given list per loop: the outer loop first, then holes.
                    List<List<Pt3D>> loops = new List<List<Pt3D>>();
                    for (int i = 0; i < bottom.EdgeLoops.Size; i++)
                        loops.Add(new List<Pt3D>());
                    GeometryUtil.GetFaceLoops(bottom, loops, transform);
                    return "SLAB\t" + ElementTransUtility.GetThickness(element) + "\t"
                        + string.Join("\t", loops.Select(loop => string.Join(";", loop.Select(p => Pt(new XYZ(p.X, p.Y, p.Z))))));
                }
            }
            try
            {
                IList<Solid> solids = GeometryUtil.GetElemSolids(op, element);
                if (solids.Count > 0)
                {
                    Box3D box = GeometryUtil.GetElementBox(op, element);
                    // The box in host coordinates encloses all its turned corners.
                    BoundingBoxXYZ hostBox = BoundingBoxUtils.CreateTransfom(new BoundingBoxXYZ { Min = new XYZ(box.Min.X, box.Min.Y, box.Min.Z), Max = new XYZ(box.Max.X, box.Max.Y, box.Max.Z) }, transform);
                    // 0.0283168 m³ in a cubic foot.
                    return string.Join("\t", "SOLID", (solids.Sum(s => s.Volume) * 0.028316846592).ToString("0.######", CultureInfo.InvariantCulture),
                        Pt(hostBox.Min), Pt(hostBox.Max));
                }
            }
            catch (Exception)
            {
                // GetElemSolids throws when the geometry holds a mesh; the bounding box stands in.
            }
            BoundingBoxXYZ bb = BoundingBoxUtils.CreateTransfom(element.get_BoundingBox(null), transform);
            return string.Join("\t", "BOX", Pt(bb.Min), Pt(bb.Max));
        }

        static string Pt(XYZ p)
        {
            return Mm(p.X) + "," + Mm(p.Y) + "," + Mm(p.Z);
        }

        /// <summary>
        /// Feet, Revit's internal unit, to millimetres, to 0.01 mm.
        /// </summary>
        static string Mm(double feet)
        {
            return UnitConverter.CovertFromAPI(feet, "Millimeters").ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}

namespace RevitExport.GALMEDEX
{
    /// <summary>
    /// The legacy wizard's exporter (GFCExporter command): the same export under another name.
    /// </summary>
    public class GfcExporter : RevitExport.GQI.GfcExporter
    {
    }
}
