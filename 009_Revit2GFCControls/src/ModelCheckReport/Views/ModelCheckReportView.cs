/*
 * Shows the last model-check result in a read-only WPF grid. The grid has five fixed text columns
 * bound by property name and is refilled whenever a new result is published.
 */
using System.Windows.Controls;
using System.Windows.Data;
using Autodesk.Revit.UI;
using Revit2GFCModel.MCRModel;

namespace Revit2GFCControls.ModelCheckReport.Views
{
    /// <summary>
    /// The model-check report pane: shows ModelCheckResult.Last, again each time a check publishes
    /// a new result.
    /// </summary>
    public class ModelCheckReportView : Page, IDockablePaneProvider
    {
        readonly DataGrid grid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = false };

        public ModelCheckReportView()
        {
            Title = "模型检查报告";
            foreach (string[] column in new[] { new[] { "检查项", "CheckName" }, new[] { "文件", "Document" }, new[] { "ID", "ElementId" }, new[] { "类型", "Type" }, new[] { "楼层", "Storey" } })
                grid.Columns.Add(new DataGridTextColumn { Header = column[0], Binding = new Binding(column[1]) });
            Content = grid;
            // Dispatcher.Invoke runs the refresh on the page's own thread, whichever thread raises
            // Changed.
            ModelCheckResult.Changed += (s, e) => Dispatcher.Invoke(ShowResult);
            ShowResult();
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
        }

        void ShowResult()
        {
            // Without a result, the grid is emptied rather than left showing the previous rows.
            grid.ItemsSource = ModelCheckResult.Last == null ? null : ModelCheckResult.Last.Items;
        }
    }
}
