using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit2GFCModel;
using Revit2GFCModel.Floor;

namespace Revit2GFCControls.ElementVisibility
{
    /// <summary>
    /// What the element-visibility pane shows for the loaded host document: a tick per storey and
    /// per family type (grouped by GLD type), from its VData. Changing a tick records it in VData
    /// and hides or unhides the elements in the active view: an element is hidden while its type
    /// or the storey the setup assigned it to is unticked.
    /// </summary>
    public class VisibilityTree
    {
        readonly RevitData data;

        public List<VisibilityItem> Storeys { get; } = new List<VisibilityItem>();
        /// <summary>GLD type (empty: none) → its family types.</summary>
        public List<KeyValuePair<string, List<VisibilityItem>>> Types { get; } = new List<KeyValuePair<string, List<VisibilityItem>>>();

        VisibilityTree(RevitData data)
        {
            this.data = data;
            foreach (RFloor level in data.Levels)
            {
                GFloor floor = new GFloor { Id = level.Id, Name = level.Name, Elevation = level.Elevation };
                Storeys.Add(new VisibilityItem(level.Name, Flag(data.VData.FloorVisibleTable, floor), v => Set(data.VData.FloorVisibleTable, floor, v)));
            }
            foreach (IGrouping<string, FamilyTag> group in data.SymbolTable.Keys.GroupBy(s => data.GLDTypeTable.TryGetValue(s, out string t) ? t : "").OrderBy(g => g.Key))
                Types.Add(new KeyValuePair<string, List<VisibilityItem>>(group.Key, group.OrderBy(s => s.Name)
                    .Select(s => new VisibilityItem(s.Name, Flag(data.VData.SymbolVisibleTable, s), v => Set(data.VData.SymbolVisibleTable, s, v))).ToList()));
        }

        /// <summary>The ticks of the loaded host document; none when no document is loaded.</summary>
        public static VisibilityTree Load()
        {
            RevitModel model = RevitModel.Current();
            return model.RevitDataCollection.Count == 0 ? null : new VisibilityTree(model.RevitDataCollection[0]);
        }

        /// <summary>Stores every document's ticks in the loaded document.</summary>
        public static void UpLoad()
        {
            StoragerManager storager = StoragerManager.GetInstance(RevitModel.Current().CurDocument);
            storager.SetSymbolVisibleTable();
            storager.SetFloorVisibleTable();
        }

        static bool Flag<K>(Dictionary<K, int> table, K key)
        {
            return !table.TryGetValue(key, out int visible) || visible != 0;
        }

        void Set<K>(Dictionary<K, int> table, K key, bool visible)
        {
            table[key] = visible ? 1 : 0;
            View view = data.Document.ActiveView;
            HashSet<int> hiddenLevels = new HashSet<int>(data.VData.FloorVisibleTable.Where(f => f.Value == 0).Select(f => f.Key.Id));
            List<ElementId> hide = new List<ElementId>(), show = new List<ElementId>();
            foreach (KeyValuePair<FamilyTag, HashSet<Element>> symbol in data.SymbolTable)
            {
                foreach (Element element in symbol.Value)
                {
                    bool hidden = !Flag(data.VData.SymbolVisibleTable, symbol.Key)
                        || (data.FloorBelongTable.TryGetValue(element.Id.IntegerValue, out int level) && hiddenLevels.Contains(level));
                    if (hidden != element.IsHidden(view))
                        (hidden ? hide : show).Add(element.Id);
                }
            }
            if (hide.Count == 0 && show.Count == 0)
                return;
            Transaction transaction = new Transaction(data.Document, "构件显隐");
            transaction.Start();
            if (hide.Count > 0)
                view.HideElements(hide);
            if (show.Count > 0)
                view.UnhideElements(show);
            transaction.Commit();
        }
    }

    /// <summary>One tick of the pane; setting Visible applies it.</summary>
    public class VisibilityItem
    {
        readonly Action<bool> apply;
        bool visible;

        internal VisibilityItem(string name, bool visible, Action<bool> apply)
        {
            Name = name;
            this.visible = visible;
            this.apply = apply;
        }

        public string Name { get; private set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                    return;
                visible = value;
                apply(value);
            }
        }
    }
}
