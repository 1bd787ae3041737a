/*
 * Points at one end of one loop within a shared list of 3D point loops: nIndex picks the loop and
 * nParam picks the end. EndPoint and OtherEnd read from the stored list on each call.
 */
using System.Collections.Generic;

namespace RevitGeometryUtil
{
    public class EndPointWidthLoop
    {
        public Pt2D normal;
        public int nIndex;
        public int nParam;

        public List<List<Pt3D>> allLoops = new List<List<Pt3D>>();
        public EndPointWidthLoop(List<List<Pt3D>> loops, Pt2D aNormal, int aIndex, int aParam)
        {
            // The caller's list is stored as is, replacing the initial empty list, so later
            // changes to it show through EndPoint and OtherEnd.
            allLoops = loops;
            normal = aNormal;
            nIndex = aIndex;
            nParam = aParam;
        }

        /// <summary>
        /// EndPoint
        /// </summary>
        public Pt3D EndPoint()
        {
            List<Pt3D> loops = allLoops[nIndex];
            // nParam 0 gives the first point and any other value the last; OtherEnd gives the
            // first point only for nParam 1, so the two methods return opposite ends for 0 and 1.
            if (nParam == 0)
                return loops[0];

            return loops[loops.Count - 1];
        }

        /// <summary>
        /// OtherEnd
        /// </summary>
        public Pt3D OtherEnd()
        {
            List<Pt3D> loops = allLoops[nIndex];
            if (nParam == 1)
                return loops[0];

            return loops[loops.Count - 1];
        }
    }
}
