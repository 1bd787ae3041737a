/*
 * Per-plane bookkeeping and the dictionary key for grouping mesh triangles by plane: PlanarKey
 * compares a normal and an origin as FuzzyPoint values, and PlanarInfo lists a plane's triangles
 * with an index from each vertex to the triangles using it.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RevitGeometryUtil
{
    public class PlanarInfo
    {
        public IList<int> TriangleList; //三角面片块形成了平面的集合
        public Dictionary<int, HashSet<int>> TrianglesAtVertexList; //点索引，三角面索引数组

        public PlanarInfo()
        {
            TriangleList = new List<int>();
            TrianglesAtVertexList = new Dictionary<int, HashSet<int>>();
        }

        //将三角面索引关联到其顶点上，用来快速查找参与合并的三角面
        public void AddTriangleIndexToVertexGrouping(int triangleIndex, int vertex)
        {
            HashSet<int> triangles = new HashSet<int>();
            // A vertex seen for the first time gets a new set; registering the same triangle twice
            // is absorbed by the HashSet.
            if (TrianglesAtVertexList.TryGetValue(vertex, out triangles))
                triangles.Add(triangleIndex);
            else
            {
                triangles = new HashSet<int>();
                triangles.Add(triangleIndex);
                TrianglesAtVertexList[vertex] = triangles;
            }
        }
    }

    public class PlanarKey
    {
        public FuzzyPoint m_Norm;
        public FuzzyPoint m_Origin;
        public FuzzyPoint Norm()
        {
            return m_Norm;
        }
        public FuzzyPoint Origin()
        {
            return m_Origin;
        }
        public PlanarKey(XYZ norm, XYZ origin)
        {
            m_Norm = new FuzzyPoint(norm);
            m_Origin = new FuzzyPoint(origin);
        }
        public static bool operator ==(PlanarKey first, PlanarKey second)
        {
            // Casting to object makes these null checks compare references instead of calling this
            // operator again.
            object f = first;
            object s = second;
            if (f == null)
            {
                if (s == null)
                    return true;
                return false;
            }
            else if (s == null)
                return false;
            if (first.m_Origin != second.m_Origin)
                return false;
            else if (first.m_Norm != second.m_Norm)
                return false;
            return true;
        }

        public static bool operator !=(PlanarKey first, PlanarKey second)
        {
            return !(first == second);
        }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            return (this == obj as PlanarKey);
        }

        public override int GetHashCode()
        {
            // Dictionary lookups depend on FuzzyPoint giving equal hashes to points it treats as
            // equal, since this sums both hashes.
            return m_Origin.GetHashCode() + m_Norm.GetHashCode();
        }

    }
}
