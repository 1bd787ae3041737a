using System.Collections.Generic;
using System.Linq;

namespace Revit2GFCModel.Floor
{
    /// <summary>
    /// The storeys: the levels taken for export (RFloors) and the building storeys handed to
    /// GFloorManager (GFloors), plus the floor settings read from ProductConfig.xml.
    /// </summary>
    public class FloorModel
    {
        static FloorModel model = null;
        private FloorModel() { }
        public static FloorModel Current()
        {
            if (model == null)
                model = new FloorModel();
            return model;
        }

        public List<ColumnInfo> ColumInfos { get; } = new List<ColumnInfo>();
        public List<int> ConcreteCode { get; } = new List<int>();
        public List<ProLayerThickness> ProLayers { get; } = new List<ProLayerThickness>();
        public List<ElementSetNode> ElementSetNodes { get; } = new List<ElementSetNode>();
        public List<RFloor> RFloors { get; } = new List<RFloor>();
        public List<GFloor> GFloors { get; } = new List<GFloor>();

        public void Resert()
        {
            ColumInfos.Clear();
            ConcreteCode.Clear();
            ProLayers.Clear();
            ElementSetNodes.Clear();
            RFloors.Clear();
            GFloors.Clear();
        }

        /// <summary>
        /// Takes the host's levels and those of the links whose instance ids are given; the RFloor
        /// objects are shared with RevitData.Levels, so a storey selected here is selected there.
        /// </summary>
        public void BuildRFloor(List<int> linkIds)
        {
            RFloors.Clear();
            foreach (RevitData data in RevitModel.Current().RevitDataCollection)
            {
                if (data.UniqueID == -1 || linkIds.Contains(data.UniqueID))
                    RFloors.AddRange(data.Levels);
            }
        }

        /// <summary>
        /// One storey per building-storey level, lowest first, each as high as the distance to the
        /// next one; the top storey is open above (height 0).
        /// </summary>
        public void BuildGFloor()
        {
            GFloors.Clear();
            List<RFloor> levels = RFloors.Where(f => f.IsBuildLevel).ToList();
            levels.Sort(RFloorComparer.SortComparer);
            for (int i = 0; i < levels.Count; i++)
            {
                GFloor floor = new GFloor { Id = levels[i].Id, Name = levels[i].Name, Elevation = levels[i].Elevation };
                if (i + 1 < levels.Count)
                    floor.Height = levels[i + 1].Elevation - levels[i].Elevation;
                GFloors.Add(floor);
            }
        }
    }

    /// <summary>A storey of the exported file; Elevation and Height in feet.</summary>
    public class GFloor
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double Elevation { get; set; }
        public double Height { get; set; }

        public override bool Equals(object obj)
        {
            GFloor other = obj as GFloor;
            return other != null && other.Id == Id && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Id;
        }
    }

    /// <summary>A column of the floor-setting grid.</summary>
    public class ColumnInfo
    {
        public string Name { get; set; }
        public string ColumnType { get; set; }
        public string HeaderText { get; set; }
        public int Alignment { get; set; }
        public int AutoSizeMode { get; set; }
        public int SortMode { get; set; }
        public int MinimumWidth { get; set; }
        public int Width { get; set; }
        public bool ReadOnly { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>A protective-layer thickness for the listed type ids within a concrete-grade range.</summary>
    public class ProLayerThickness
    {
        /// <summary>Comma-separated type ids.</summary>
        public string TypeIds { get; set; }
        public int MaxSfrc { get; set; }
        public int MinSfrc { get; set; }
        public int Thickness { get; set; }

        /// <summary>The thickness when the type is listed and the grade is in range, else -1.</summary>
        public int TestThickne(string typeId, int sfrc)
        {
            if (TypeIds.Split(',').Any(id => id.Trim() == typeId) && sfrc >= MinSfrc && sfrc <= MaxSfrc)
                return Thickness;
            return -1;
        }
    }

    /// <summary>An element setting: named properties, a repeated name keeps the last value.</summary>
    public class ElementSetNode
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void AddProperty(string name, object value)
        {
            properties[name] = value;
        }

        public object GetProperty(string name)
        {
            object value;
            return properties.TryGetValue(name, out value) ? value : null;
        }
    }
}
