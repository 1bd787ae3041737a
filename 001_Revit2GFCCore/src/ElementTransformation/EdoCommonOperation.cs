using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit2GFCModel;
using RevitGeometryUtil;

namespace Revit2GFCCore.ElementTransformation
{
    /// <summary>
    /// Finds the curves (pipes, ducts, conduits, trays) an MEP fitting or accessory sits on.
    /// Family instances met on the way go to hostingInstances when hosted by an element, else to
    /// belongFloor (standing on a level).
    /// </summary>
    public static class EdoCommonOperation
    {
        /// <summary>
        /// Follows the connectors outward, through joined fittings and accessories, and stops at the
        /// nearest step where curves are met, so a valve between a pipe and an elbow gets the pipe.
        /// </summary>
        public static void GetConnectedEdoByConnector(RevitData data, Element element, ref HashSet<MEPCurve> connectedEdos, ref HashSet<FamilyInstance> hostingInstances, ref HashSet<FamilyInstance> belongFloor)
        {
            HashSet<Element> visited = new HashSet<Element>(ElementComparer.Comparer) { element };
            List<Element> step = new List<Element> { element };
            while (step.Count > 0 && connectedEdos.Count == 0)
            {
                List<Element> next = new List<Element>();
                foreach (Connector connector in step.SelectMany(Connectors))
                {
                    foreach (Connector joined in connector.AllRefs)
                    {
                        Element owner = joined.Owner;
                        if (!visited.Add(owner))
                            continue;
                        if (owner is MEPCurve)
                            connectedEdos.Add((MEPCurve)owner);
                        else if (owner is FamilyInstance)
                        {
                            Sort((FamilyInstance)owner, hostingInstances, belongFloor);
                            next.Add(owner);
                        }
                    }
                }
                step = next;
            }
        }

        /// <summary>
        /// For elements without joined connectors: the curves of the same document whose axis,
        /// lengthened by a small tolerance at both ends, passes through the element's body.
        /// </summary>
        public static void GetConnectedEdoByBodyIntersect(RevitData data, Element element, ref HashSet<MEPCurve> connectedEdos, ref HashSet<FamilyInstance> belongFloor)
        {
            const double tolerance = 0.05;
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            if (box == null)
                return;
            IList<Solid> solids = GeometryUtil.GetElemSolids(element);
            FamilyInstance instance = element as FamilyInstance;
            if (instance != null)
                solids = solids.Select(s => SolidUtils.CreateTransformed(s, instance.GetTotalTransform())).ToList();
            foreach (Element other in data.Elements)
            {
                BoundingBoxXYZ otherBox = other.get_BoundingBox(null);
                if (otherBox == null || ElementComparer.Comparer.Equals(other, element) || !BoundingBoxUtils.BoxIntersect(box, otherBox, tolerance))
                    continue;
                MEPCurve curve = other as MEPCurve;
                LocationCurve location = other.Location as LocationCurve;
                if (curve != null && location != null)
                {
                    XYZ p0 = location.Curve.GetEndPoint(0), p1 = location.Curve.GetEndPoint(1);
                    XYZ extend = (p1 - p0).Normalize() * tolerance;
                    Line axis = Line.CreateBound(p0 - extend, p1 + extend);
                    if (solids.Any(s => s.IntersectWithCurve(axis, new SolidCurveIntersectionOptions()).SegmentCount > 0))
                        connectedEdos.Add(curve);
                }
                else if (other is FamilyInstance)
                {
                    Sort((FamilyInstance)other, new HashSet<FamilyInstance>(ElementComparer.Comparer), belongFloor);
                }
            }
        }

        static IEnumerable<Connector> Connectors(Element element)
        {
            ConnectorManager manager = element is MEPCurve ? ((MEPCurve)element).ConnectorManager
                : element is FamilyInstance && ((FamilyInstance)element).MEPModel != null ? ((FamilyInstance)element).MEPModel.ConnectorManager : null;
            return manager == null ? Enumerable.Empty<Connector>() : manager.Connectors.Cast<Connector>();
        }

        static void Sort(FamilyInstance instance, HashSet<FamilyInstance> hostingInstances, HashSet<FamilyInstance> belongFloor)
        {
            if (instance.Host != null && !(instance.Host is Level))
                hostingInstances.Add(instance);
            else
                belongFloor.Add(instance);
        }
    }
}
