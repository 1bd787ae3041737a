using System.Collections.Generic;

namespace Revit2GFCModel
{
    /// <summary>
    /// A level of the host or of a link as a storey; Elevation is in feet, in host coordinates.
    /// </summary>
    public class RFloor
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsBuildLevel { get; set; }
        public bool IsStructureLevel { get; set; }
        public double Elevation { get; set; }
        public bool Selected { get; set; }

        /// <summary>Highest storey first.</summary>
        public static int OrderByBigger(RFloor x, RFloor y)
        {
            return y.Elevation.CompareTo(x.Elevation);
        }
    }

    /// <summary>Lowest storey first.</summary>
    public class RFloorComparer : IComparer<RFloor>
    {
        public static readonly RFloorComparer SortComparer = new RFloorComparer();

        public int Compare(RFloor x, RFloor y)
        {
            return x.Elevation.CompareTo(y.Elevation);
        }
    }
}
