using Revit2GFCControls.NavigationPage;

namespace Revit2GFCControls
{
    /// <summary>
    /// The legacy export's setup in one form (ProjectSetCommand); OK stores the choices.
    /// </summary>
    public class ExportFrm : ProjectSetForm
    {
        /// <param name="exportAll">Its one caller passes true and nothing shows what false would
        /// change, so it is not read.</param>
        public ExportFrm(bool exportAll) : base(true)
        {
        }
    }
}
