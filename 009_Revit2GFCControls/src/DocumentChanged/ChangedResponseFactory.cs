using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit2GFCCore;
using Revit2GFCCore.ElementTransformation;
using Revit2GFCModel;

namespace Revit2GFCControls.DocumentChanged
{
    public enum DocumentChangedType
    {
        _Add_,
        _Del_,
        _Modified_,
    }

    /// <summary>
    /// The responses to one committed edit of the host document: queued by CreateResponse, applied
    /// to its data (RevitDataCollection[0]) together by Run.
    /// </summary>
    public class ChangedResponseFactory
    {
        readonly List<KeyValuePair<DocumentChangedType, List<ElementId>>> responses = new List<KeyValuePair<DocumentChangedType, List<ElementId>>>();

        public void CreateResponse(DocumentChangedType type, ICollection<ElementId> ids)
        {
            responses.Add(new KeyValuePair<DocumentChangedType, List<ElementId>>(type, new List<ElementId>(ids)));
        }

        /// <summary>
        /// Added instances of the exported categories join the data under their type, with its GLD
        /// type, and their storey; deleted ones leave it; modified ones whose type changed are
        /// tagged again. A change to the data marks the model changed; the document keeps that flag
        /// once it is saved (DocumnetSave), as a document cannot be edited while it reports a change.
        /// </summary>
        public void Run()
        {
            RevitModel model = RevitModel.Current();
            if (responses.Count == 0 || model.RevitDataCollection.Count == 0)
                return;
            RevitData data = model.RevitDataCollection[0];
            bool changed = false;
            foreach (KeyValuePair<DocumentChangedType, List<ElementId>> response in responses)
            {
                foreach (ElementId id in response.Value)
                {
                    Element held = data.SymbolTable.Values.SelectMany(elements => elements).FirstOrDefault(e => e.Id.IntegerValue == id.IntegerValue);
                    Element element = data.Document.GetElement(id);
                    if (held != null)
                    {
                        // A fitting regrouped under its curve's GLD category is held under its own
                        // type's name and id still: its type has not changed.
                        FamilyTag tag = ElementTransUtility.GetFamilyTag(data, held), type = element == null ? null : RevitModel.ElementType(element);
                        if (response.Key == DocumentChangedType._Modified_ && type != null && type.ID == tag.ID && type.Name == tag.Name)
                            continue;
                        ElementTransUtility.RemoveOldTag(data, new HashSet<Element>(new[] { held }, ElementComparer.Comparer));
                        data.FloorBelongTable.Remove(id.IntegerValue);
                        changed = true;
                    }
                    if (response.Key == DocumentChangedType._Del_ || element == null || element.Category == null
                        || !model.Categories.Contains((BuiltInCategory)element.Category.Id.IntegerValue))
                        continue;
                    string gldCategory = "", gldType = "", material = "";
                    ElementTransformator transformator = new ElementTransformator(data, element);
                    transformator.Transformation(ref gldCategory, ref gldType, ref material);
                    ElementTransUtility.AddNewTag(data, new List<Element> { element }, transformator.ElementTypeNameTag,
                        new ElementTransInfo { GldCategory = gldCategory, GldType = gldType, OriginalMaterial = material });
                    RFloor floor = new FloorManger(data.Levels).FindFloor(element);
                    if (floor != null)
                        data.FloorBelongTable[id.IntegerValue] = floor.Id;
                    changed = true;
                }
            }
            if (changed)
                model.DocumentChanged = true;
        }
    }
}
