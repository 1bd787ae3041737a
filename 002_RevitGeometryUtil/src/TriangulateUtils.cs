/*
 * Subdivides triangles by splitting each at its centroid, recursively, from a Revit Face or Mesh,
 * collecting vertex triples into one shared list. count limits the recursion depth, and collinear
 * or repeated-vertex triangles pass through unsplit.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace RevitGeometryUtil
{
    public class TriangulateUtils
    {
        public static IList<IList<XYZ>> Triangulate(Face face, int count = 10)
        {
            Mesh mesh = face.Triangulate();
            return Triangulate(mesh, count);
        }

        public static IList<IList<XYZ>> Triangulate(Mesh mesh, int count = 10)
        {
            IList<IList<XYZ>> xyzs = new List<IList<XYZ>>();

            for (int i = 0; i < mesh.NumTriangles; i++)
            {
                MeshTriangle mt = mesh.get_Triangle(i);
                IList<XYZ> vertices = new List<XYZ>();
                vertices.Add(mt.get_Vertex(0));
                vertices.Add(mt.get_Vertex(1));
                vertices.Add(mt.get_Vertex(2));

                // Each mesh triangle gets its own copy of the budget, since the recursive call
                // decrements the value it receives by ref.
                int triangleCount = count;
                Triangulate(vertices, ref xyzs, ref triangleCount);
            }
            return xyzs;
        }

        //将面等比例切成三块
        public static void Triangulate(IList<XYZ> vertices, ref IList<IList<XYZ>> xyzs, ref int count)
        {
            // The budget drops first, so a call with count 1 adds nothing. A split adds three
            // triangles and recurses on each, keeping both levels in the list. Example: count 3
            // gives 3 + 9 = 12 triangles per input triangle.
            count -= 1;

            if (count < 1) return;

            XYZ first = vertices[0];

            XYZ second = vertices[1];

            XYZ three = vertices[2];

            XYZ direction1 = (first - second).Normalize();

            XYZ direction2 = (second - three).Normalize();

            bool isOK = false;

            // Parallel edges mean the three points are collinear, and such a triangle is added
            // unchanged.
            if (direction1.IsAlmostEqualTo(direction2) || direction1.IsAlmostEqualTo(direction2.Negate()))
                isOK = true;


            if (vertices.Count != 3 || isOK)
            {
                xyzs.Add(vertices);
            }
            else
            {
                //过滤掉重复点集
                for (int i = 0; i < vertices.Count; i++)
                {
                    XYZ xyz = vertices[i];
                    for (int j = i + 1; j < vertices.Count; j++)
                    {
                        if (i == j)
                        {
                            continue;
                        }
                        XYZ tem = vertices[j];
                        if (tem.IsAlmostEqualTo(xyz))
                        {
                            xyzs.Add(vertices);
                            return;
                        }
                    }
                }

                // The two medians meet at the centroid, which cuts the triangle into three of
                // equal area; if Intersect reports no overlap, nothing is added for this triangle.
                Line first1 = Line.CreateBound(first, (second + three) / 2);

                Line second1 = Line.CreateBound(second, (first + three) / 2);

                IntersectionResultArray resultArray = null;

                if (first1.Intersect(second1, out resultArray) == SetComparisonResult.Overlap && resultArray != null)
                {
                    XYZ xyz = resultArray.get_Item(0).XYZPoint;

                    IList<XYZ> xyz1 = new List<XYZ>();

                    xyz1.Add(first);

                    xyz1.Add(second);

                    xyz1.Add(xyz);

                    xyzs.Add(xyz1);

                    int count1 = count;
                    Triangulate(xyz1, ref xyzs, ref count1);


                    IList<XYZ> xyz2 = new List<XYZ>();

                    xyz2.Add(first);

                    xyz2.Add(three);

                    xyz2.Add(xyz);

                    xyzs.Add(xyz2);
                    int count2 = count;
                    Triangulate(xyz2, ref xyzs, ref count2);


                    IList<XYZ> xyz3 = new List<XYZ>();

                    xyz3.Add(second);

                    xyz3.Add(three);

                    xyz3.Add(xyz);

                    xyzs.Add(xyz3);
                    int count3 = count;
                    Triangulate(xyz3, ref xyzs, ref count3);
                }
            }
        }
    }
}
