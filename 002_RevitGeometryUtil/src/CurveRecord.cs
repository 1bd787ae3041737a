/*
 * Holds an integer NPos together with a list of Pt3D points.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RevitGeometryUtil
{
    public class CurveRecord
    {
        public int NPos;

        public List<Pt3D> Pts = new List<Pt3D>();
    }
}
