using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Revit2GFCModel;
using Revit2GFCControls.Res;

namespace Revit2GFCControls
{
    /// <summary>
    /// Renames the family types of one document's data. OK renames the changed ones in one
    /// transaction and moves them to their new names in the data, so the setup and the export show
    /// them; a name the document refuses leaves that type as it was and is reported.
    /// </summary>
    public class ModifyFamilyNameForm : Form
    {
        readonly RevitData data;
        readonly DataGridView typeGrid = new DataGridView { Name = "typeGrid", Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };

        public ModifyFamilyNameForm(RevitData data)
        {
            this.data = data;
            Text = "修改族类型名称";
            Size = new Size(520, 460);
            StartPosition = FormStartPosition.CenterScreen;
            typeGrid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Family", HeaderText = "族", ReadOnly = true, Width = 180 });
            typeGrid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Type", HeaderText = "类型名称", Width = 240 });
            // A fitting regrouped under several GLD categories is still one type.
            foreach (ElementType type in data.SymbolTable.Keys.Select(s => data.Document.GetElement(new ElementId(s.ID))).OfType<ElementType>().Distinct().OrderBy(t => t.FamilyName).ThenBy(t => t.Name))
                typeGrid.Rows[typeGrid.Rows.Add(type.FamilyName, type.Name)].Tag = type;

            Button ok = new Button { Name = "okButton", Text = Captions.OK, DialogResult = DialogResult.OK };
            ok.Click += (s, e) => Rename();
            Button cancel = new Button { Text = Captions.Cancel, DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            bottom.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(typeGrid);
            Controls.Add(bottom);
        }

        void Rename()
        {
            List<string> refused = new List<string>();
            Dictionary<FamilyTag, HashSet<Element>> renamed = new Dictionary<FamilyTag, HashSet<Element>>(FamilyTagComparer.Comparer);
            Transaction transaction = new Transaction(data.Document, "修改族类型名称");
            transaction.Start();
            foreach (DataGridViewRow row in typeGrid.Rows)
            {
                ElementType type = (ElementType)row.Tag;
                string name = (string)row.Cells["Type"].Value ?? "";
                if (name == type.Name)
                    continue;
                try
                {
                    type.Name = name;
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    refused.Add(type.Name + " → " + name);
                    continue;
                }
                foreach (KeyValuePair<FamilyTag, HashSet<Element>> symbol in data.SymbolTable.Where(s => s.Key.ID == type.Id.IntegerValue))
                    renamed[new FamilyTag(name, symbol.Key.ID, symbol.Key.GldCategory)] = new HashSet<Element>(symbol.Value, ElementComparer.Comparer);
            }
            // Before the commit: its DocumentChanged handler tags instances whose tag is unknown
            // again from the keywords, which would drop the GLD types chosen in the setup.
            data.Update(renamed);
            transaction.Commit();
            if (refused.Count > 0)
                MessageBox.Show("以下类型名称无效或已被同一族的类型使用，未修改：\n" + string.Join("\n", refused), Captions.Prompt);
        }
    }
}
