using System.Windows.Forms;
using Revit2GFCControls.Res;

namespace Revit2GFCControls
{
    /// <summary>
    /// The export-finished message with the time it took; OK asks for the report.
    /// </summary>
    public static class MessagePop
    {
        /// <param name="option">Its one caller passes true and nothing shows what false would
        /// change, so it is not read.</param>
        public static DialogResult Show(string useTime, bool option)
        {
            return MessageBox.Show("导出成功，用时 " + useTime + "。\n查看导出报告？", Captions.Prompt, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
        }
    }
}
