using System;
using System.Collections.Generic;

namespace Revit2GFCModel.MCRModel
{
    /// <summary>
    /// What the last model check found, kept for the report pane, which shows it again whenever a
    /// new result is published.
    /// </summary>
    public class ModelCheckResult
    {
        public static ModelCheckResult Last { get; private set; }
        public static event EventHandler Changed;

        public List<ModelCheckItem> Items { get; } = new List<ModelCheckItem>();

        public static void Publish(ModelCheckResult result)
        {
            Last = result;
            Changed?.Invoke(null, EventArgs.Empty);
        }
    }

    /// <summary>One finding: the check's name and the element.</summary>
    public class ModelCheckItem
    {
        public string CheckName { get; set; }
        public string Document { get; set; }
        public int ElementId { get; set; }
        public string Type { get; set; }
        public string Storey { get; set; }
    }
}
