namespace Revit2GFCControls.NavigationPage
{
    /// <summary>
    /// The project setup of the legacy export (GFCExporter, and ProjectSetCommand's way back to
    /// the setup); OK stores the choices.
    /// </summary>
    public class WizardFrom : ProjectSetForm
    {
        public WizardFrom() : base(true)
        {
        }
    }

    /// <summary>
    /// The project setup of the "Export GFC" command; the command stores the choices with
    /// setExportInfo once the wizard has closed.
    /// </summary>
    public class WizardFrom_TMEC : ProjectSetForm
    {
        public WizardFrom_TMEC() : base(false)
        {
        }
    }
}
