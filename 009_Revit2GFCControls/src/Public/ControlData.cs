using Autodesk.Revit.UI;

namespace Revit2GFCControls.Public
{
    /// <summary>
    /// A ribbon item the add-in keeps so it can switch it later; IsSetted is set once a project
    /// document is set up for it.
    /// </summary>
    public class ControlData
    {
        public RibbonItem Item { get; set; }
        public bool IsSetted { get; set; }
    }
}
