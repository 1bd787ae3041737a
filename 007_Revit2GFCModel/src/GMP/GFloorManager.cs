using System.Collections.Generic;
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
                double low = floor.Elevation * 0.3048;
                ranges.Add(new FloorRange(floor.Id, low, low + floor.Height * 0.3048, true, floor.Height > 0));
            }
        }
    }
}
