using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Revit2GFCModel;
using Revit2GFCModel.Floor;

namespace Revit2GFCControls.ElementVisibility
{
    /// <summary>
    /// What the element-visibility pane shows for the loaded host document: a tick per storey and
    /// per family type (grouped by GLD type), from its VData. Changing a tick records it in VData
    /// and raises an external event that hides or unhides the elements in the active view: a tick
    /// comes from the modeless pane, where Revit starts no transaction. An element is hidden while
    /// its type or the storey the setup assigned it to is unticked.
    /// </summary>
    public class VisibilityTree : IExternalEventHandler
    {
        readonly RevitData data;
        readonly ExternalEvent applyTicks;

        public List<VisibilityItem> Storeys { get; } = new List<VisibilityItem>();
        /// <summary>GLD type (empty: none) → its family types.</summary>
        public List<KeyValuePair<string, List<VisibilityItem>>> Types { get; } = new List<KeyValuePair<string, List<VisibilityItem>>>();

        VisibilityTree(RevitData data)
        {
            this.data = data;
            applyTicks = ExternalEvent.Create(this);
            foreach (RFloor level in data.Levels)
            {
                GFloor floor = new GFloor { Id = level.Id, Name = level.Name, Elevation = level.Elevation };
                Storeys.Add(new VisibilityItem(level.Name, Flag(data.VData.FloorVisibleTable, floor), v => Set(data.VData.FloorVisibleTable, floor, v)));
            }
            foreach (IGrouping<string, FamilyTag> group in data.SymbolTable.Keys.GroupBy(s => { string t; return data.GLDTypeTable.TryGetValue(s, out t) ? t : ""; }).OrderBy(g => g.Key))
                Types.Add(new KeyValuePair<string, List<VisibilityItem>>(group.Key, group.OrderBy(s => s.Name)
                    .Select(s => new VisibilityItem(s.Name, Flag(data.VData.SymbolVisibleTable, s), v => Set(data.VData.SymbolVisibleTable, s, v))).ToList()));
        }

        /// <summary>The ticks of the loaded host document; none when no document is loaded. Called
        /// in API context (a command or a document event), where the external event is created.</summary>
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
            int visible;
            return !table.TryGetValue(key, out visible) || visible != 0;
        }

        void Set<K>(Dictionary<K, int> table, K key, bool visible)
        {
            table[key] = visible ? 1 : 0;
            applyTicks.Raise();
        }

        /// <summary>Hides and unhides the elements in the active view as the ticks say.</summary>
        public void Execute(UIApplication app)
        {
            View view = data.Document.ActiveView;
            HashSet<int> hiddenLevels = new HashSet<int>(data.VData.FloorVisibleTable.Where(f => f.Value == 0).Select(f => f.Key.Id));
            List<ElementId> hide = new List<ElementId>(), show = new List<ElementId>();
            int level;
            foreach (KeyValuePair<FamilyTag, HashSet<Element>> symbol in data.SymbolTable)
            {
                foreach (Element element in symbol.Value)
                {
                    bool hidden = !Flag(data.VData.SymbolVisibleTable, symbol.Key)
                        || (data.FloorBelongTable.TryGetValue(element.Id.IntegerValue, out level) && hiddenLevels.Contains(level));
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

        public string GetName()
        {
            return "构件显隐";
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
