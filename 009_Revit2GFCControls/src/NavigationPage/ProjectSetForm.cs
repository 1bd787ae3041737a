/*
 * Builds the project setup dialog from the current RevitModel. The left grid has one row per
 * storey of every RevitData in the collection, with columns configured by FloorModel's ColumInfos.
 * The right grid has one row per family type, each with a combo of GLD types. Each row's Tag holds
 * the object it edits (the RFloor, or the RevitData and FamilyTag pair), so setExportInfo writes
 * the grid values straight back. setExportInfo then rebuilds each RevitData's selected elements
 * and storey table and rewrites ProjectInfoSettingTable, including the Floors key that the
 * constructor reads on the next setup. Finally it hands everything to StoragerManager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BraneDor;
using Revit2GFCCore;
using Revit2GFCModel;
using Revit2GFCModel.Floor;
using Revit2GFCControls.Res;

namespace Revit2GFCControls.NavigationPage
{
    /// <summary>
    /// The project setup that WizardFrom, WizardFrom_TMEC and ExportFrm show, run after
    /// RevitController.Start: the storeys of the host and of each link (the grid columns that
    /// ProductConfig.xml gives), each family type with its GLD type (none = not exported), and the
    /// wall and floor reference thicknesses. The choices only reach the model and the document
    /// through setExportInfo(true).
    /// </summary>
    public class ProjectSetForm : Form
    {
        /// <summary>ProjectSetInfo key of the selected storeys, "document:level,…".</summary>
        const string FloorsKey = "Floors";

        /// <summary>
        /// The storey grid keeps a fixed width on the left, and the type grid fills whatever the
        /// docking order in the constructor leaves.
        /// </summary>
        readonly DataGridView floorGrid = new DataGridView { Name = "floorGrid", Dock = DockStyle.Left, Width = 300 };
        readonly DataGridView typeGrid = new DataGridView { Name = "typeGrid", Dock = DockStyle.Fill, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        /// <summary>
        /// Minimum stays at the NumericUpDown default of 0 and DecimalPlaces at 0, so both boxes
        /// offer whole millimetres from 0 to 10000.
        /// </summary>
        readonly NumericUpDown wallRefBox = new NumericUpDown { Name = "wallRefBox", Maximum = 10000, Width = 70 };
        readonly NumericUpDown groundRefBox = new NumericUpDown { Name = "groundRefBox", Maximum = 10000, Width = 70 };

        /// <param name="storeOnOk">OK stores the choices itself; otherwise the caller calls setExportInfo.</param>
        protected ProjectSetForm(bool storeOnOk)
        {
            Text = "工程设置";
            Size = new Size(900, 560);
            StartPosition = FormStartPosition.CenterScreen;
            // setExportInfo casts every row's Tag, so a row added by the user would have a null
            // Tag and throw there; adding and deleting rows are therefore disabled.
            foreach (DataGridView grid in new[] { floorGrid, typeGrid })
            {
                grid.AllowUserToAddRows = false;
                grid.AllowUserToDeleteRows = false;
                grid.RowHeadersVisible = false;
            }
            RevitModel model = RevitModel.Current();

            // Each configured column becomes a check box column when ColumnType is "CheckBox" and
            // a text column otherwise. The casts below take the configured alignment, size mode
            // and sort mode as WinForms enum values unchanged.
            foreach (ColumnInfo info in FloorModel.Current().ColumInfos)
            {
                DataGridViewColumn column = info.ColumnType == "CheckBox" ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                column.Name = info.Name;
                column.HeaderText = info.HeaderText;
                column.DefaultCellStyle.Alignment = (DataGridViewContentAlignment)info.Alignment;
                column.AutoSizeMode = (DataGridViewAutoSizeColumnMode)info.AutoSizeMode;
                column.SortMode = (DataGridViewColumnSortMode)info.SortMode;
                column.MinimumWidth = info.MinimumWidth;
                column.Width = info.Width;
                column.ReadOnly = info.ReadOnly;
                column.Visible = info.Visible;
                floorGrid.Columns.Add(column);
            }
            string floors;
            // When the key is absent, TryGetValue leaves floors null, which the Selected case
            // treats as a first setup.
            model.ProjectInfoSettingTable.TryGetValue(FloorsKey, out floors);
            foreach (RevitData data in model.RevitDataCollection)
            {
                foreach (RFloor floor in data.Levels)
                {
                    DataGridViewRow row = floorGrid.Rows[floorGrid.Rows.Add()];
                    row.Tag = floor;
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        // A first setup exports every storey; later ones start from the stored choice.
                        switch (cell.OwningColumn.Name)
                        {
                            // The stored value is split on commas and compared as whole strings,
                            // so the key built here must match the one written to FloorsKey in
                            // setExportInfo: data.UniqueID 3 with floor.Id 12 gives "3:12". A
                            // stored empty string splits into a single empty entry, so every box
                            // starts unchecked.
                            case "Selected": cell.Value = floors == null || floors.Split(',').Contains(data.UniqueID + ":" + floor.Id); break;
                            case "Name": cell.Value = floor.Name; break;
                            // The converted elevation is shown with at most three decimals and a
                            // dot separator in any culture: 3.14159 shows as "3.142", and 3 shows
                            // as "3".
                            case "Elevation": cell.Value = UnitConverter.CovertFromAPI(floor.Elevation, "Meters").ToString("0.###", CultureInfo.InvariantCulture); break;
                        }
                    }
                }
            }

            typeGrid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Document", HeaderText = "文件", ReadOnly = true });
            typeGrid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Category", HeaderText = "类别", ReadOnly = true });
            typeGrid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Family", HeaderText = "族", ReadOnly = true, Width = 150 });
            typeGrid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Type", HeaderText = "类型", ReadOnly = true, Width = 150 });
            // Only this column is editable; the other four are read-only labels for the row.
            typeGrid.Columns.Add(new DataGridViewComboBoxColumn { Name = "GLDType", HeaderText = "导出类型", Width = 150 });
            foreach (RevitData data in model.RevitDataCollection)
            {
                string document = RevitController.GetDocName(data.Document);
                // Types are ordered by the category name of their first element, then by type
                // name. First() throws on an empty element set, so every symbol must map to at
                // least one element.
                foreach (KeyValuePair<FamilyTag, HashSet<Element>> symbol in data.SymbolTable.OrderBy(s => RevitModel.Category(s.Value.First()).Name).ThenBy(s => s.Key.Name))
                {
                    string category = RevitModel.Category(symbol.Value.First()).Name;
                    string gldType;
                    // A type with no entry leaves gldType null, which the combo shows as the empty
                    // choice.
                    data.GLDTypeTable.TryGetValue(symbol.Key, out gldType);
                    // The family name comes from the first FamilyTable entry whose set contains
                    // this type; First() throws if no family contains it.
                    DataGridViewRow row = typeGrid.Rows[typeGrid.Rows.Add(document, category, data.FamilyTable.First(f => f.Value.Contains(symbol.Key)).Key.Name, symbol.Key.Name)];
                    row.Tag = new KeyValuePair<RevitData, FamilyTag>(data, symbol.Key);
                    DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)row.Cells["GLDType"];
                    // A combo cell whose Value is not among its Items makes the grid raise
                    // DataError, so the stored type is always added even when GetCanBeGLDType no
                    // longer offers it. Distinct then drops repeats: a null gldType with
                    // candidates a and b gives "", a, b.
                    cell.Items.AddRange(new[] { "", gldType ?? "" }.Concat(RevitController.GetCanBeGLDType(category, symbol.Key, data)).Distinct().ToArray());
                    cell.Value = gldType ?? "";
                }
            }

            // Setting Value outside the range 0 to 10000 throws ArgumentOutOfRangeException, so
            // stored thicknesses must lie in that range.
            wallRefBox.Value = (decimal)model.WallRefValue;
            groundRefBox.Value = (decimal)model.GroundRefValue;
            Button ok = new Button { Name = "okButton", Text = Captions.OK, DialogResult = DialogResult.OK };
            Button cancel = new Button { Name = "cancelButton", Text = Captions.Cancel, DialogResult = DialogResult.Cancel };
            // Without this handler, OK only closes the dialog, and nothing is stored until the
            // caller passes true to setExportInfo.
            if (storeOnOk)
                ok.Click += (s, e) => setExportInfo(true);
            AcceptButton = ok;
            CancelButton = cancel;
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // With RightToLeft flow, the first control sits at the right edge. Cancel is
            // rightmost, then OK, then the storey-surface thickness box with its label to its
            // left, then the wall thickness box and its label.
            bottom.Controls.AddRange(new Control[] { cancel, ok, groundRefBox, new Label { Text = "楼地面判断厚度(mm)", AutoSize = true },
                wallRefBox, new Label { Text = "墙面判断厚度(mm)", AutoSize = true } });
            // Docking is laid out from the last added control to the first. The bottom panel takes
            // its strip first, then the storey grid the left side, and the Fill grid, added first,
            // gets the rest.
            Controls.Add(typeGrid);
            Controls.Add(floorGrid);
            Controls.Add(bottom);
        }

        /// <summary>
        /// With ok, puts the choices where the exporter reads them (the storeys' Selected flags, the
        /// GLD types, the elements to export) and stores them in the document, each table in its own
        /// transaction; the setup also assigns each element its storey and clears the model's
        /// changed flag. Without ok, nothing changes.
        /// </summary>
        public void setExportInfo(bool ok)
        {
            // Callers can pass the dialog's outcome directly; false returns before any model or
            // document value is touched.
            if (!ok)
                return;
            // A check box or combo still in edit mode has not committed its value yet; without
            // EndEdit, the loops below would read the old one.
            floorGrid.EndEdit();
            typeGrid.EndEdit();
            RevitModel model = RevitModel.Current();
            foreach (DataGridViewRow row in floorGrid.Rows)
                ((RFloor)row.Tag).Selected = true.Equals(row.Cells["Selected"].Value);
            foreach (DataGridViewRow row in typeGrid.Rows)
            {
                KeyValuePair<RevitData, FamilyTag> symbol = (KeyValuePair<RevitData, FamilyTag>)row.Tag;
                // An unset combo reads as null and is stored as "", the not-exported choice.
                string gldType = (string)row.Cells["GLDType"].Value ?? "";
                string old;
                // Types whose choice equals the stored one are skipped, leaving their
                // ElementTransData as it was. A type with no stored entry is written even when its
                // choice is "".
                if (symbol.Key.GLDTypeTable.TryGetValue(symbol.Value, out old) && old == gldType)
                    continue;
                symbol.Key.GLDTypeTable[symbol.Value] = gldType;
                ElementTransInfo info;
                // Only types that already have an ElementTransData entry get it rebuilt. The
                // entry's category is the first NORMERIXElementCategoryTable category whose
                // SubCategory has the new type as a key, or "" when none does. Only
                // OriginalMaterial is carried over from the old entry.
                if (symbol.Key.ElementTransData.TryGetValue(symbol.Value, out info))
                    symbol.Key.ElementTransData[symbol.Value] = new ElementTransInfo
                    {
                        GldCategory = model.NORMERIXElementCategoryTable.Where(c => c.SubCategory.ContainsKey(gldType)).Select(c => c.Category).FirstOrDefault() ?? "",
                        GldType = gldType,
                        OriginalMaterial = info.OriginalMaterial,
                    };
            }
            foreach (RevitData data in model.RevitDataCollection)
            {
                data.SelectElement.Clear();
                // The selection is rebuilt from scratch: every element of every type whose
                // GLDTypeTable entry exists and is not "". A type left at "" or never set drops
                // out.
                data.SelectElement.AddRange(data.SymbolTable.Where(s => { string type; return data.GLDTypeTable.TryGetValue(s.Key, out type) && type != ""; }).SelectMany(s => s.Value));
                FloorManger floorManager = new FloorManger(data.Levels);
                // The storey table is replaced, not merged, and covers the elements of all types,
                // selected or not. An element for which FindFloor returns null gets no entry, and
                // an element listed under two types keeps the last storey found.
                data.FloorBelongTable = new Dictionary<int, int>();
                foreach (Element element in data.SymbolTable.Values.SelectMany(elements => elements))
                {
                    RFloor floor = floorManager.FindFloor(element);
                    if (floor != null)
                        data.FloorBelongTable[element.Id.IntegerValue] = floor.Id;
                }
            }
            // The whole settings table is replaced, so any key other than these three is dropped.
            // LinkIds lists the UniqueIDs other than -1 that have at least one selected storey.
            // Floors keeps document order, so storeys 5 and 7 of data 0 and storey 9 of data 2
            // give "0:5,0:7,2:9".
            model.ProjectInfoSettingTable = new Dictionary<string, string>
            {
                { "ProjectName", Global.Current().ProjectName },
                { "LinkIds", string.Join(",", model.RevitDataCollection.Where(d => d.UniqueID != -1 && d.Levels.Any(f => f.Selected)).Select(d => d.UniqueID)) },
                { FloorsKey, string.Join(",", model.RevitDataCollection.SelectMany(d => d.Levels.Where(f => f.Selected).Select(f => d.UniqueID + ":" + f.Id))) },
            };
            model.WallRefValue = (double)wallRefBox.Value;
            model.GroundRefValue = (double)groundRefBox.Value;
            // The document now matches the stored setup, so the changed flag is cleared here and
            // written to the document by SetIsDocumentChanged below.
            model.DocumentChanged = false;

            StoragerManager storager = StoragerManager.GetInstance(model.CurDocument);
            storager.SetGLDTypeTable();
            storager.SetElementTransData();
            storager.SetFloorBelongData();
            storager.SetProjectSetInfo();
            storager.SetFaceSetVals();
            // These last two calls mark the document as set up and as unchanged, in line with
            // DocumentChanged cleared above.
            storager.SetIsFirstOpen(false);
            storager.SetIsDocumentChanged(false);
        }
    }
}
