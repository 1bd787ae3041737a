/*
 * Declares a Revit external command whose Execute does no work and reports success; the attributes
 * request manual transactions, manual regeneration and journaling from command data.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using Revit2GFCModel;
using RevitGeometryUtil;


namespace Revit2GFCCore
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    class Command : IExternalCommand
    {
        /// <summary>
        /// 外部命令执行接口
        /// </summary>
        /// <param name="commandData">Revit应用程序对象</param>
        /// <param name="message">如果执行失败 返回失败信息</param>
        /// <param name="elements">导入后新增的元素集合</param>
        /// <returns>Result 成功或失败</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Nothing is read or changed, so message and elements stay as Revit passed them.
            return Result.Succeeded;
        }
    }
}
