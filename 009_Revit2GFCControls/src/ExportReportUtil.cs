using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Revit2GFCModel;
using Revit2GFCModel.MCRModel;

namespace Revit2GFCControls
{
    /// <summary>
    /// The export report: a modeless window with what the last export wrote (ExportResult.Last)
    /// and how long it took.
    /// </summary>
    public static class ExportReportUtil
    {
        /// <summary>The last export's duration, "hh:mm:ss".</summary>
        public static string m_UseTime = "";

        static Form report;

        /// <param name="page">The tab shown first: 0 the counts, 1 the visible elements left out.</param>
        /// <param name="option">Every caller passes false and none shows what true would change, so
        /// it is not read.</param>
        public static void ShowReport(int page, bool option)
        {
            CloseReport();
            ExportResult result = ExportResult.Last ?? new ExportResult();
            DataGridView counts = Grid("countGrid", "导出类型", "楼层", "数量");
            foreach (var type in result.Counts)
                foreach (var storey in type.Value)
                    counts.Rows.Add(type.Key, storey.Key, storey.Value);
            DataGridView leftOut = Grid("leftOutGrid", "ID", "类别", "名称");
            foreach (var element in result.LeftOut)
                leftOut.Rows.Add(element.Id.IntegerValue, element.Category == null ? "" : element.Category.Name, element.Name);
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(new TabPage("导出统计") { Controls = { counts } });
            tabs.TabPages.Add(new TabPage("未导出的可见构件") { Controls = { leftOut } });
            tabs.SelectedIndex = page;
            report = new Form { Text = "导出报告", Size = new Size(520, 420), StartPosition = FormStartPosition.CenterScreen };
            report.Controls.Add(tabs);
            report.Controls.Add(new Label { Name = "useTimeLabel", Text = "导出用时：" + m_UseTime, Dock = DockStyle.Bottom });
            report.Show();
        }

        public static void CloseReport()
        {
            if (report != null && !report.IsDisposed)
                report.Close();
            report = null;
        }

        /// <summary>Forgets the last export before a new one.</summary>
        public static void Resert()
        {
            ExportResult.Last = null;
            m_UseTime = "";
        }

        static DataGridView Grid(string name, params string[] headers)
        {
            DataGridView grid = new DataGridView { Name = name, Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
            foreach (string header in headers)
                grid.Columns.Add(header, header);
            return grid;
        }
    }
}
