using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Revit2GFCModel.MCRModel
{
    /// <summary>
    /// What the last export wrote, kept for the export report: the number of elements
    /// per GLD type and storey, and the visible elements the file left out.
    /// </summary>
    public class ExportResult
    {
        /// <summary>
        /// The report is shown after the exporter has returned, so the last result is kept here.
        /// </summary>
        public static ExportResult Last { get; set; }

        /// <summary>
        /// GLD type → storey name → number of elements written.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> Counts { get; } = new Dictionary<string, Dictionary<string, int>>();

        public List<Element> LeftOut { get; } = new List<Element>();

        public void Add(string gldType, string storey)
        {
            if (!Counts.ContainsKey(gldType))
                Counts[gldType] = new Dictionary<string, int>();
            int count;
            Counts[gldType].TryGetValue(storey, out count);
            Counts[gldType][storey] = count + 1;
        }
    }
}
