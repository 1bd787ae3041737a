using Revit2GFCControls.Public;

namespace Revit2GFCControls
{
    /// <summary>
    /// The ribbon items that the start keeps for the login and document code: the export button.
    /// </summary>
    public static class MenuData
    {
        public static ControlData ExportBtn { get; set; }
    }
}
