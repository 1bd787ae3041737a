/*
 * Adds nothing to ElementTransformator; its constructor passes the RevitData and element straight
 * to the base constructor.
 */
using Autodesk.Revit.DB;
using Revit2GFCModel;
using RevitGeometryUtil;

namespace Revit2GFCCore.ElementTransformation
{
    public class AccessoriesTransformator : ElementTransformator
    {
        public AccessoriesTransformator(RevitData curData, Element element)
            :base(curData, element)
        {
        }
    }
}
