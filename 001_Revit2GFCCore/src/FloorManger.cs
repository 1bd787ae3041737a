/*
 * Assigns Revit elements to storeys by the height of their bounding-box centre, searching a floor
 * list copied at construction.
 */
using Autodesk.Revit.DB;
using Revit2GFCModel;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Revit2GFCCore
{
    public class FloorManger
    {
        List<RFloor> curFloors = new List<RFloor>();
        public FloorManger(IList<RFloor> floors)
        {
            curFloors.AddRange(floors);
        }
        public bool CanExportByBoundingBox(Element element)
        {
            var bb = element.get_BoundingBox(null);
            if (bb==null)
            {
                return false; 
            }
            var center = bb.Min+(bb.Max-bb.Min)/2;
            var _floor = FindFloor(center.Z);
            // A missing box, no storey or an unselected storey each blocks export.
            if(_floor==null||!_floor.Selected)return false;
            return true;
        }
        /// <summary>
        /// The storey of the element's bounding-box centre; null for an element without a box.
        /// </summary>
        public RFloor FindFloor(Element element)
        {
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            return box == null ? null : FindFloor(box.Min.Z + (box.Max.Z - box.Min.Z) / 2);
        }

        RFloor FindFloor(double elavation)
        {
            if (curFloors.Count< 1)
            {
                return null;
            }
            // Sorts the shared list in place on each lookup. A value below the first floor's
            // elevation maps to the first floor; otherwise the backward scan returns the last
            // floor whose elevation is at or below it, within 1e-6. If the sort gives floors at 0
            // then 3000, an elevation of 2999 yields the 0 floor.
            curFloors.Sort(RFloorComparer.SortComparer);
            if (elavation< curFloors[0].Elevation)
            {
                return curFloors[0];
            }
            else
            {
                for (int i = curFloors.Count-1; i>-1;i--)
                {
                    if (elavation > curFloors[i].Elevation|| Math.Abs(elavation- curFloors[i].Elevation)<10e-7)
                    {
                        return curFloors[i];
                    }
                }
                return null;
            }
        }
       
    }
}
