using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace Revit2GFCControls.ModelCheckReport.Utility
{
    /// <summary>
    /// The model-check report pane's id: one fixed id per product, so the pane that the start
    /// registered is found again by every later call.
    /// </summary>
    public static class Globals
    {
        static readonly Dictionary<string, Guid> PaneIds = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase)
        {
            { "GMP", new Guid("6C1B2E47-93A0-4F5D-8E21-3B7A9D4C0F11") },
            { "GQI", new Guid("6C1B2E47-93A0-4F5D-8E21-3B7A9D4C0F12") },
            { "GGJ", new Guid("6C1B2E47-93A0-4F5D-8E21-3B7A9D4C0F13") },
            { "GCL", new Guid("6C1B2E47-93A0-4F5D-8E21-3B7A9D4C0F14") },
        };

        public static DockablePaneId GetCurrentPaneId(string productName)
        {
            return new DockablePaneId(PaneIds[productName]);
        }
    }
}
