using System.Collections.Generic;
using BraneDor;
using Revit2GFCModel.Floor;
using RevitGeometryUtil;

namespace RevitExport.GMP
{
    /// <summary>
    /// Keeps the storeys as height ranges in metres, the form RevitGeometryUtil cuts slab loops
    /// by (GeometryUtil.SplitLoopByRanges); the top storey's range is open above.
    /// </summary>
    public class GFloorManager
    {
        static GFloorManager manager = null;
        private GFloorManager() { }
        public static GFloorManager Instance()
        {
            if (manager == null)
                manager = new GFloorManager();
            return manager;
        }

        readonly List<FloorRange> ranges = new List<FloorRange>();

        public void init(IList<GFloor> gfloors)
        {
            ranges.Clear();
            foreach (GFloor floor in gfloors)
            {
                double low = UnitConverter.CovertFromAPI(floor.Elevation, "Meters");
                ranges.Add(new FloorRange(floor.Id, low, low + UnitConverter.CovertFromAPI(floor.Height, "Meters"), true, floor.Height > 0));
            }
        }
    }
}
