/*
 * Geometry helpers for Revit elements and planar faces. They find an element's vertical extent
 * from its solid faces and test whether a point lies in a planar loop by counting ray crossings on
 * a projected coordinate plane. They also project points onto planes and compute polygon areas.
 * GetFaceLoops reads a face's edge loops through SearchLoopByOrder and LoopWithArea, orients them
 * by the sign of their area, and writes them through AddPointToLoops into caller-supplied Pt3D
 * lists, then thins them with CombinSameDirPoint. CombainLoop merges neighbouring curves through
 * CombainCurve, which checks CanCombain first. Every method is static and no state is shared
 * between calls.
 */
using System;
using System.Collections.Generic;

namespace RevitGeometryUtil
{
    public partial class GeometryUtil
    {
        /// <summary>
        /// Finds the lowest and highest Z reached by the element's solid faces by sampling points
        /// along every edge of every face loop. When no faces are returned or no point is sampled
        /// it returns false and leaves dBottom and dTop as the caller passed them.
        /// </summary>
        public static bool GetBottomAndTop(Autodesk.Revit.DB.Options op, Autodesk.Revit.DB.Element wall, ref double dBottom, ref double dTop)
        {
            // GetSolidFaces is part of this partial class; a null result ends the method with
            // false before either ref value is written.
            Autodesk.Revit.DB.FaceArray faceArr = GeometryUtil.GetSolidFaces(wall, op);

            if (faceArr == null) return false;
            // bIni stays true until the first sampled point seeds both extremes, so the result
            // never depends on the incoming ref values.
            bool bIni = true;

            foreach (Autodesk.Revit.DB.Face ff in faceArr)
            {
                foreach(Autodesk.Revit.DB.EdgeArray ea in ff.EdgeLoops)
                {
                    foreach(Autodesk.Revit.DB.Edge ee in ea)
                    {
                        // Tessellating, rather than reading only the end points, lets curved edges
                        // contribute their intermediate heights as well.
                        IList<Autodesk.Revit.DB.XYZ> pts = ee.Tessellate();

                        foreach (Autodesk.Revit.DB.XYZ xx in pts)
                        {
                            if (bIni)
                            {
                                dBottom = dTop = xx.Z;
                                bIni = false;
                            }
                            else
                            {
                                // Example: sampled Z values 3, 0 and 10 seed both extremes at 3
                                // and finish with dBottom 0 and dTop 10.
                                if (MathUtil.IsLess(dTop, xx.Z)) dTop = xx.Z;
                                if (MathUtil.IsGreater(dBottom, xx.Z)) dBottom = xx.Z;
                            }
                        }
                    }

                }
            }

            // Reached only when faces exist but no edge produced a point, for instance faces with
            // no edge loops.
            if (bIni) return false;

            return true;
        }


        /// <summary>
        /// Tests a point against a box. On each of X, Y and Z it requires
        /// MathUtil.IsLessAndEqual(box.Max, coordinate) and MathUtil.IsGraterAndEqual(box.Min,
        /// coordinate), and all six must hold for true. IsPtInLoop calls it with the loop's own box
        /// and returns false when it is true, before counting any crossings.
        /// </summary>
        public static bool IsPtCutBox(Autodesk.Revit.DB.XYZ pt,  Autodesk.Revit.DB.BoundingBoxXYZ box)
        {
              return MathUtil.IsLessAndEqual(box.Max.X, pt.X) && MathUtil.IsGraterAndEqual(box.Min.X, pt.X) &&
                MathUtil.IsLessAndEqual(box.Max.Y, pt.Y) && MathUtil.IsGraterAndEqual(box.Min.Y, pt.Y) &&
                 MathUtil.IsLessAndEqual(box.Max.Z, pt.Z) && MathUtil.IsGraterAndEqual(box.Min.Z, pt.Z);
        }

         /// <summary>
         /// Applies the same six comparisons as the XYZ overload to a Pt3D point, so both
         /// IsPtInLoop overloads share one box rule.
         /// </summary>
         public static bool IsPtCutBox(Pt3D pt, Autodesk.Revit.DB.BoundingBoxXYZ box)
        {            
            return MathUtil.IsLessAndEqual(box.Max.X, pt.X) && MathUtil.IsGraterAndEqual(box.Min.X, pt.X) &&
                MathUtil.IsLessAndEqual(box.Max.Y, pt.Y) && MathUtil.IsGraterAndEqual(box.Min.Y, pt.Y) &&
                 MathUtil.IsLessAndEqual(box.Max.Z, pt.Z) && MathUtil.IsGraterAndEqual(box.Min.Z, pt.Z);
        }

         /// <summary>
         /// Decides whether pt lies inside or on a closed polygon of 3D vertices on a planar face.
         /// It projects onto the coordinate plane that drops the normal's largest component and
         /// counts crossings of a ray from pt with the loop's edges; an odd count means inside.
         /// Vertices are taken in list order, with the last joined back to the first.
         /// </summary>
         public static bool IsPtInLoop(Autodesk.Revit.DB.PlanarFace face, Autodesk.Revit.DB.XYZ pt, List<Autodesk.Revit.DB.XYZ> loop)
        {
            // GetLoopBox3D is part of this partial class; the box's Max places the far end of the
            // ray beyond the loop.
            Autodesk.Revit.DB.BoundingBoxXYZ box = GetLoopBox3D(loop);

            if (IsPtCutBox(pt, box)) return false;

            // Only the relative magnitudes of the normal's components are used, to choose which
            // coordinate to drop.
            Autodesk.Revit.DB.XYZ normal = BraneDor.MultiVersionFunctions.GetPlanceFaceNormal(face).Normalize();

            // X dominates, so the face is closest to a YZ plane and the loop is tested in (Y, Z).
            // Dropping the largest normal component keeps the projected polygon from collapsing to
            // a line. Ties go to X first, then Y, through the >= tests.
            if (Math.Abs(normal.X) >= Math.Abs(normal.Y) && Math.Abs(normal.X) >= Math.Abs(normal.Z)) 
            {
                double eps = 1E-06 * Math.Abs(normal.X);

                int nCross = 0;

                // ptOther fixes the ray: it starts at pt, runs along +Y at pt's Z, and ends 50
                // units past the box's largest Y. Its X is not read in this branch.
                Pt3D ptOther = new Pt3D(0, box.Max.Y + 50, pt.Z);

                for (int i = 0; i < loop.Count; i++)
                {
                    Autodesk.Revit.DB.XYZ p0 = loop[i];
                    // The modulo closes the loop, so for the last vertex p1 wraps back to loop[0].
                    Autodesk.Revit.DB.XYZ p1 = loop[(i + 1) % loop.Count];


                    // A CompareValue result of zero means that end of the edge lies on the ray's
                    // line; the sign otherwise tells which side it is on.
                    int nPOnLeft = MathUtil.CompareValue(p0.Z, ptOther.Z);
                    int nPOnRight = MathUtil.CompareValue(p1.Z, ptOther.Z);

                    // An end on the ray's line is checked first for pt touching the boundary.
                    // Either pt is that vertex, or pt lies on an edge running along the ray's
                    // line, and both cases return true at once.
                    if (nPOnLeft == 0)
                    {
                        int nStart = MathUtil.CompareValue(p0.Y, pt.Y);
                        if (nStart == 0)
                        {
                            // pt on edge line                                                                                                      
                            return true;

                        }
                        else  if (nPOnRight == 0)
                        {
                            int nEnd = MathUtil.CompareValue(p1.Y, pt.Y);

                            // nStart * nEnd < 0 means the two ends compare to pt.Y with opposite
                            // signs, so pt.Y lies strictly between them on an edge lying along the
                            // ray's line. Example: ends at Y 0 and 10 with pt.Y 4.
                            if (nEnd == 0  || (nStart * nEnd <0) )
                            {
                                return true;

                            }                                    
                        }
                    }
                    else if (nPOnRight == 0)
                    {
                        // Only p1 is on the ray's line here, and a matching Y means pt is that
                        // vertex.
                        if (MathUtil.CompareValue(p1.Y, pt.Y) == 0)
                        {
                            return true;
                        }
                    }
                    

                    // An XOR of two ints is negative exactly when one is negative and the other is
                    // not. So the edge counts when one end is on the negative side of the ray's
                    // line and the other is on the line or the positive side. An end on the line
                    // thus behaves as the non-negative side, which stops a vertex on the ray from
                    // being counted by both of its edges and skips edges lying along the line.
                    if ((nPOnLeft ^ nPOnRight) < 0)
                    {
                        // ff is the edge direction in the (Y, Z) plane after ff.NormalSelf().
                        // Crossing it with the vector from p0 to pt gives a value whose sign tells
                        // which side of the edge line pt is on.
                        Pt2D ff = new Pt2D(p1.Y - p0.Y, p1.Z - p0.Z);
                        ff.NormalSelf();

                     

                        Pt2D l2p0 = new Pt2D(pt.Y - p0.Y, pt.Z - p0.Z);
                        double crosstmp1 = CrossProduct2D(ff, l2p0);

                        // A near-zero cross puts pt on this straddling edge's line, and the method
                        // then returns false at once without finishing the count.
                        if (MathUtil.IsAlmostZero(crosstmp1))
                        {
                            return false;
                        }

                        // pt.Y is at or before both ends, so the whole edge lies ahead of pt along
                        // the +Y ray; because it straddles the ray's line, the ray must cross it.
                        if ((pt.Y <= p0.Y) &&(pt.Y<= p1.Y))
                        {
                            nCross++;
                        }
                        else
                        {                          
                            // pt.Y is past at least one end, so the segment from pt to ptOther
                            // crosses the edge only when the two points lie on opposite sides of
                            // the edge line.
                            Pt2D l2ptOther = new Pt2D(ptOther.Y - p0.Y, ptOther.Z - p0.Z);
                            double crosstmp2 = CrossProduct2D(ff, l2ptOther);

                           // The strict inequalities mean ptOther lying exactly on the edge line
                           // adds no crossing.
                           if ((crosstmp1 > 0 &&crosstmp2 < 0)|| (crosstmp1 < 0 && crosstmp2 >0))
                            {
                                nCross++;
                            }
                        }
                    }
                }

                // An odd count means the ray leaves the polygon once more than it enters it, so pt
                // is inside.
                if (nCross % 2 == 1)
                {
                    return true;
                }

                return false;
            }
            else if (Math.Abs(normal.Y) >= Math.Abs(normal.X) && Math.Abs(normal.Y) >= Math.Abs(normal.Z) )
            {
                double dEps = 1E-06 * Math.Abs(normal.Y);

                int nCross = 0;

                // The ray ends 50 units past the box's largest X, at pt's Z; ptOther's Y is not
                // read here.
                Pt3D ptOther = new Pt3D(box.Max.X + 50, 0, pt.Z);

                for (int i = 0; i < loop.Count; i++)
                {
                    Autodesk.Revit.DB.XYZ p0 = loop[i];
                    Autodesk.Revit.DB.XYZ p1 = loop[(i + 1) % loop.Count];


                    int nPOnLeft = MathUtil.CompareValue(p0.Z, ptOther.Z);
                    int nPOnRight = MathUtil.CompareValue(p1.Z, ptOther.Z);

                    // Vertex and along-the-line edge hits return true, with X now the coordinate
                    // along the ray.
                    if (nPOnLeft == 0)
                    {
                        int nStart = MathUtil.CompareValue(p0.X, pt.X);
                        if (nStart == 0)
                        {
                            // pt on edge line                                                                                                      
                            return true;
                        }
                        else if (nPOnRight == 0)
                        {
                            int nEnd = MathUtil.CompareValue(p1.X, pt.X);

                            if (nEnd== 0 || (nStart * nEnd < 0) )
                            {
                                return true;
                            }
                        }
                    }
                    else if (nPOnRight == 0)
                    {
                        if (MathUtil.CompareValue(p1.X, pt.X) == 0)
                        {
                            return true;
                        }
                    }

                    // The same straddle rule applies: one comparison is negative and the other is
                    // not.
                    if ((nPOnLeft ^ nPOnRight) < 0)
                    {
                        Pt2D ff = new Pt2D(p1.X - p0.X, p1.Z - p0.Z);

                        ff.NormalSelf();



                        Pt2D l2p0 = new Pt2D(pt.X - p0.X, pt.Z - p0.Z);
                        double dcross1 = CrossProduct2D(ff, l2p0);

                        if (MathUtil.IsAlmostZero(dcross1))
                        {
                            return false;
                        }

                        // Here the whole edge lies at or beyond pt along +X, so it is crossed.
                        if (pt.X <=p0.X && pt.X <=p1.X)
                        {
                            nCross++;
                        }
                        else
                        {
                            Pt2D l2ptOther = new Pt2D(ptOther.X - p0.X, ptOther.Z - p0.Z);
                            double dcross2 = CrossProduct2D(ff, l2ptOther);

                            if ((dcross1 > 0 && dcross2 < 0) || (dcross1 < 0 && dcross2 > 0))
                            {
                                nCross++;
                            }
                        }
                    }
                }

                if (nCross % 2 == 1)
                {
                    return true;
                }

                return false;
            }
            else
            {
                // Z dominates, so the face is closest to horizontal and the loop is tested in (X,
                // Y), with the ray along +X at pt's Y.
                double dEps = 1E-06 * Math.Abs(normal.Z);

                int nCross = 0;


                // Example: square (0,0),(10,0),(10,10),(0,10), pt (5,5), box Max.X 10, so ptOther
                // is (60,5). Edge (10,0)-(10,10) straddles Y 5 and pt.X 5 is at or before both
                // ends, so it counts. Edge (0,10)-(0,0) straddles too, but the crosses for pt and
                // ptOther share a sign, so it does not. Both horizontal edges have matching signs
                // and are skipped. nCross is 1, so pt is inside.
                Pt3D ptOther = new Pt3D(box.Max.X + 50, pt.Y, 0);

                for (int i = 0; i < loop.Count; i++)
                {
                    Autodesk.Revit.DB.XYZ p0 = loop[i];
                    Autodesk.Revit.DB.XYZ p1 = loop[(i + 1) % loop.Count];


                    // Here the comparisons use Y, the coordinate fixed along this ray.
                    int nPOnLeft = MathUtil.CompareValue(p0.Y, ptOther.Y);
                    int nPOnRight = MathUtil.CompareValue(p1.Y, ptOther.Y);

                    if (nPOnLeft == 0)
                    {
                        int nStart = MathUtil.CompareValue(p0.X, pt.X);
                        if (nStart == 0)
                        {
                            // pt on edge line                                                                                                      
                            return true;
                        }
                        else if (nPOnRight == 0)
                        {
                            int nEnd = MathUtil.CompareValue(p1.X, pt.X);

                            if (nEnd == 0 || (nStart * nEnd < 0 ))
                            {
                                return true;
                            }
                        }
                    }
                    else if (nPOnRight == 0)
                    {
                        if (MathUtil.CompareValue(p1.X , pt.X )== 0)
                        {
                            return true;
                        }
                    }

                    if ((nPOnLeft ^ nPOnRight) < 0)
                    {
                        Pt2D ff = new Pt2D(p1.X - p0.X, p1.Y- p0.Y);

                        ff.NormalSelf();

                        Pt2D l2p0 = new Pt2D(pt.X - p0.X, pt.Y - p0.Y);
                        double dcross1 = CrossProduct2D(ff, l2p0);

                        if (MathUtil.IsAlmostZero(dcross1))
                        {
                            return false;
                        }

                        // The edge lies wholly at or beyond pt along +X, so the ray crosses it.
                        if (pt.X <= p0.X && pt.X <= p1.X)
                        {
                            nCross++;
                        }
                        else
                        {
                            Pt2D l2ptOther = new Pt2D(ptOther.X - p0.X, ptOther.Y - p0.Y);
                            double dcros2 = CrossProduct2D(ff, l2ptOther);

                            if ((dcross1 > 0 && dcros2 < 0) || (dcross1 < 0 && dcros2 > 0))
                            {
                                nCross++;
                            }
                        }
                    }
                }

                if (nCross % 2 == 1)
                {
                    return true;
                }

                return false;
            }            
        }

        /// <summary>
        /// Runs the same algorithm as the PlanarFace overload, but takes the normal as a Pt3D and
        /// does not normalise it. Only the magnitudes of its components are compared, so any
        /// non-zero length picks the same plane.
        /// </summary>
        public static bool IsPtInLoop(Pt3D pFNormal, Pt3D pt, List<Pt3D> loop)
        {
            Autodesk.Revit.DB.BoundingBoxXYZ box = GetLoopBox3D(loop);

            if (IsPtCutBox(pt, box)) return false;
             
            if (Math.Abs(pFNormal.X) >= Math.Abs(pFNormal.Y) && Math.Abs(pFNormal.X) >= Math.Abs(pFNormal.Z))
            {
                double eps = 1E-06 * Math.Abs(pFNormal.X);

                int nCross = 0;

                // As in the face overload, the ray runs along +Y at pt's Z and ends 50 units past
                // the box's largest Y.
                Pt3D ptOther = new Pt3D(0, box.Max.Y + 50, pt.Z);

                for (int i = 0; i < loop.Count; i++)
                {
                    Pt3D p0 = loop[i];
                    Pt3D p1 = loop[(i + 1) % loop.Count];


                    int nPOnLeft = MathUtil.CompareValue(p0.Z, ptOther.Z);
                    int nPOnRight = MathUtil.CompareValue(p1.Z, ptOther.Z);

                    // This is the boundary check: pt equal to a vertex, or lying between two
                    // on-line ends, returns true.
                    if (nPOnLeft == 0)
                    {
                       
                       int nStart = MathUtil.CompareValue(p0.Y, pt.Y);
                        if (nStart ==0)
                        {                            
                            return true;
                        }
                       else  if (nPOnRight == 0)
                        {                            
                            int nEnd = MathUtil.CompareValue(p1.Y, pt.Y);

                            if (nEnd == 0 || (nStart*nEnd <0))
                            {
                                return true;
                            }
                        }
                    }
                    else if (nPOnRight == 0)
                    {
                        if (MathUtil.CompareValue(p1.Y, pt.Y) == 0)
                        {
                            return true;
                        }
                    }

                    // The edge counts only when one end compares negative and the other does not.
                    if ((nPOnLeft ^ nPOnRight) < 0)
                    {
                        Pt2D ff = new Pt2D(p1.Y - p0.Y, p1.Z - p0.Z);
                        ff.NormalSelf();

                      

                        Pt2D l2p0 = new Pt2D(pt.Y - p0.Y, pt.Z - p0.Z);
                        double crosstmp1 = CrossProduct2D(ff, l2p0);

                        // pt lies on the edge line, and the whole test returns false.
                        if (MathUtil.IsAlmostZero(crosstmp1))
                        {
                            return false;
                        }

                        if ((pt.Y <= p0.Y) && (pt.Y <=p1.Y) )
                        {
                            nCross++;
                        }
                        else
                        {                            
                            Pt2D l2ptOther = new Pt2D(ptOther.Y - p0.Y, ptOther.Z - p0.Z);
                            double crosstmp2 = CrossProduct2D(ff, l2ptOther);

                            if ((crosstmp1 > 0 && crosstmp2 < 0) || (crosstmp1 < 0 && crosstmp2 > 0))
                            {
                                nCross++;
                            }
                        }
                    }
                }

                if (nCross % 2 == 1)
                {
                    return true;
                }

                return false;
            }
            else if (Math.Abs(pFNormal.Y) >= Math.Abs(pFNormal.X) && Math.Abs(pFNormal.Y) >= Math.Abs(pFNormal.Z))
            {
                double dEps = 1E-06 * Math.Abs(pFNormal.Y);

                int nCross = 0;

                Pt3D ptOther = new Pt3D(box.Max.X + 50, 0, pt.Z);

                for (int i = 0; i < loop.Count; i++)
                {
                    Pt3D p0 = loop[i];
                    Pt3D p1 = loop[(i + 1) % loop.Count];


                    int nPOnLeft = MathUtil.CompareValue(p0.Z, ptOther.Z);
                    int nPOnRight = MathUtil.CompareValue(p1.Z, ptOther.Z);

                    if (nPOnLeft == 0)
                    {
                        int nStart = MathUtil.CompareValue(p0.X, pt.X);
                        if (nStart == 0)
                        {
                            // pt on edge line                                                                                                      
                            return true;
                        }
                        else if (nPOnRight == 0)
                        {
                            int nEnd = MathUtil.CompareValue(p1.X, pt.X);

                            if (nEnd== 0 || (nStart * nEnd < 0) )
                            {
                                return true;
                            }
                        }
                    }
                    else if (nPOnRight == 0)
                    {
                        if (MathUtil.CompareValue(p1.X, pt.X) == 0)
                        {
                            return true;
                        }
                    }

                    // The same straddle and side-of-line counting is done in (X, Z).
                    if ((nPOnLeft ^ nPOnRight) < 0)
                    {
                        Pt2D ff = new Pt2D(p1.X - p0.X, p1.Z - p0.Z);

                        ff.NormalSelf();

                      

                        Pt2D l2p0 = new Pt2D(pt.X - p0.X, pt.Z - p0.Z);
                        double dcross1 = CrossProduct2D(ff, l2p0);

                        if (MathUtil.IsAlmostZero(dcross1))
                        {
                            return false;
                        }

                        if (pt.X <=p0.X && pt.X <= p1.X)
                        {
                            nCross++;
                        }
                        else
                        {
                            Pt2D l2ptOther = new Pt2D(ptOther.X - p0.X, ptOther.Z - p0.Z);
                            double dcross2 = CrossProduct2D(ff, l2ptOther);

                            if ((dcross1 > 0 && dcross2 < 0) || (dcross1 < 0 && dcross2 > 0))
                            {
                                nCross++;
                            }
                        }
                    }
                }

                if (nCross % 2 == 1)
                {
                    return true;
                }

                return false;
            }
            else
            {
                // The Z-dominant case projects to (X, Y) with the ray along +X at pt's Y, as in
                // the Z branch of the face overload.
                double dEps = 1E-06 * Math.Abs(pFNormal.Z);

                int nCross = 0;


                Pt3D ptOther = new Pt3D(box.Max.X + 50, pt.Y, 0);

                for (int i = 0; i < loop.Count; i++)
                {
                    Pt3D p0 = loop[i];
                    Pt3D p1 = loop[(i + 1) % loop.Count];


                    int nPOnLeft = MathUtil.CompareValue(p0.Y, ptOther.Y);
                    int nPOnRight = MathUtil.CompareValue(p1.Y, ptOther.Y);

                    if (nPOnLeft == 0)
                    {
                        int nStart = MathUtil.CompareValue(p0.X, pt.X);
                        if (nStart == 0)
                        {
                            // pt on edge line                                                                                                      
                            return true;
                        }
                        else if (nPOnRight == 0)
                        {
                            int nEnd = MathUtil.CompareValue(p1.X, pt.X);

                            if (nEnd == 0 || (nStart * nEnd < 0) )
                            {
                                return true;
                            }
                        }
                    }
                    else if (nPOnRight == 0)
                    {
                        if (MathUtil.CompareValue(p1.X, pt.X) == 0)
                        {
                            return true;
                        }
                    }

                    // Edges that straddle the ray's Y line are counted as in the other branches.
                    if ((nPOnLeft ^ nPOnRight) < 0)
                    {
                        Pt2D ff = new Pt2D(p1.X - p0.X, p1.Y - p0.Y);

                        ff.NormalSelf();


                        Pt2D l2p0 = new Pt2D(pt.X - p0.X, pt.Y - p0.Y);
                        double dcross1 = CrossProduct2D(ff, l2p0);

                        if (MathUtil.IsAlmostZero(dcross1))
                        {
                            return false;
                        }

                        if (pt.X <= p0.X && pt.X <= p1.X)
                        {
                            nCross++;
                        }
                        else
                        {
                            Pt2D l2ptOther = new Pt2D(ptOther.X - p0.X, ptOther.Y - p0.Y);
                            double dcros2 = CrossProduct2D(ff, l2ptOther);

                            if ((dcross1 > 0 && dcros2 < 0) || (dcross1 < 0 && dcros2 > 0))
                            {
                                nCross++;
                            }
                        }
                    }
                }

                if (nCross % 2 == 1)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Projects pt orthogonally onto the plane through ptOnPlane with the given normal, writing
        /// the result into ptProj's coordinates. The normal need not be unit length, because dcap
        /// divides by its squared length. A zero normal makes dcap 0/0, so every coordinate becomes
        /// NaN.
        /// </summary>
        public static void GetProjectionPt(Pt3D normal, Pt3D ptOnPlane, Pt3D pt, ref Pt3D ptProj)
        {
            // dtmp is the constant d in n·p + d = 0, chosen so that ptOnPlane satisfies the
            // equation.
            double dtmp = -(normal.X * ptOnPlane.X + normal.Y * ptOnPlane.Y + normal.Z * ptOnPlane.Z);
            // dcap is the multiple of the normal separating pt from the plane. Example: normal
            // (0,0,2), ptOnPlane (0,0,1) and pt (3,4,5) give dtmp -2 and dcap (10 - 2) / 4 = 2.
            double dcap = (normal.X * pt.X + normal.Y * pt.Y + normal.Z * pt.Z + dtmp) 
                /(normal.X*normal.X +normal.Y * normal.Y + normal.Z * normal.Z);

            // Subtracting normal*dcap drops the point onto the plane: (3,4,1) for the example above.
            ptProj.X = pt.X - normal.X* dcap;
            ptProj.Y = pt.Y - normal.Y * dcap;
            ptProj.Z = pt.Z - normal.Z * dcap;
            
        }

        /// <summary>
        /// Tests pt against the loop's X and Y only, ignoring Z, with the crossing rules of the
        /// Z-dominant branch of IsPtInLoop. The ray runs along +X at pt.Y; vertex or along-the-line
        /// hits return true, and an edge whose line passes through pt ends the test with false. An
        /// empty loop throws on loop[0].
        /// </summary>
        public static bool IsPtInLoop2D(Pt2D pt, List<Pt3D> loop)
        {
            // No box is built here, so the largest X is scanned directly, and the ray's far end
            // sits 50 units beyond it.
            double dMaxX = loop[0].X;

            for(int i=1;i< loop.Count; i++)
            {
                if (loop[i].X > dMaxX) dMaxX = loop[i].X;
            }

            double dEps = 1E-06;

            int nCross = 0;


            Pt3D ptOther = new Pt3D ( dMaxX + 50, pt.Y, 0);

            for (int i = 0; i < loop.Count; i++)
            {
                Pt3D p0 = loop[i];
                Pt3D p1 = loop[(i + 1) % loop.Count];


                // Each end's Y is compared with the ray's Y; zero means that end lies on the ray's
                // line.
                int nPOnLeft = MathUtil.CompareValue(p0.Y, ptOther.Y);
                int nPOnRight = MathUtil.CompareValue(p1.Y, ptOther.Y);

                if (nPOnLeft == 0)
                {
                    int nStart = MathUtil.CompareValue(p0.X, pt.X);
                    if (nStart == 0)
                    {
                        // pt on edge line                                                                                                      
                        return true;
                    }
                    else if (nPOnRight == 0)
                    {
                        int nEnd = MathUtil.CompareValue(p1.X, pt.X);

                        if (nEnd == 0 || (nStart * nEnd < 0))
                        {
                            return true;
                        }
                    }
                }
                else if (nPOnRight == 0)
                {
                    if (MathUtil.CompareValue(p1.X, pt.X) == 0)
                    {
                        return true;
                    }
                }

                // The edge counts when one end compares negative and the other does not, so a
                // vertex on the ray is counted once.
                if ((nPOnLeft ^ nPOnRight) < 0)
                {
                    Pt2D ff = new Pt2D(p1.X - p0.X, p1.Y - p0.Y);

                    ff.NormalSelf();



                    Pt2D l2p0 = new Pt2D(pt.X - p0.X, pt.Y - p0.Y);
                    double dcross1 = CrossProduct2D(ff, l2p0);

                    if (MathUtil.IsAlmostZero(dcross1))
                    {
                        return false;
                    }

                    // The edge lies wholly at or beyond pt along +X, so the ray crosses it.
                    if ((pt.X <= p0.X) && (pt.X <=p1.X) )
                    {
                        nCross++;
                    }
                    else
                    {
                        // The segment from pt to ptOther crosses the edge only when the two
                        // crosses have strictly opposite signs.
                        Pt2D l2ptOther = new Pt2D(ptOther.X - p0.X, ptOther.Y - p0.Y);
                        double dcros2 = CrossProduct2D(ff, l2ptOther);

                        if ((dcross1 > 0 && dcros2 < 0) || (dcross1 < 0 && dcros2 > 0))
                        {
                            nCross++;
                        }
                    }
                }
            }

            if (nCross % 2 == 1)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Passes a null transform, so AddPointToLoops keeps points in the face's own coordinates.
        /// </summary>
        public static void GetFaceLoops(Autodesk.Revit.DB.PlanarFace face, List<List<Pt3D>> loops, bool needReverse = false)
        {
            Autodesk.Revit.DB.Transform trans= null;

            GetFaceLoops(face, loops, trans, needReverse);

        }
        /// <summary>
        /// Adds one point to loopRes, applying the transform first when one is given. With
        /// needReverse each point is inserted at index 0, so a sequence fed in order ends up
        /// reversed in the list.
        /// </summary>
        public static void AddPointToLoops(List<Pt3D> loopRes, Autodesk.Revit.DB.XYZ pt, Autodesk.Revit.DB.Transform trans, bool needReverse)
        {
            Autodesk.Revit.DB.XYZ tmp = pt;

            if (trans != null)
                tmp = trans.OfPoint(pt);
            Pt3D ptCur = new Pt3D(tmp.X, tmp.Y, tmp.Z);

            if (needReverse)
                loopRes.Insert(0, ptCur);
            else loopRes.Add(ptCur);
        }

        /// <summary>
        /// Removes vertices lying in the middle of a straight run. A vertex goes when the unit
        /// vector from it back to its predecessor equals the unit vector from its successor back to
        /// it, with neighbours wrapping around. Example: in (0,0,0),(1,0,0),(2,0,0),(2,1,0), both
        /// vectors at (1,0,0) are (-1,0,0), so it is removed. A vertex where the path doubles back
        /// gives opposite vectors and is kept.
        /// </summary>
        public static void CombinSameDirPoint(List<Pt3D> loop)
        {
            // Removals are collected first, so every vertex is judged against its original
            // neighbours and indices stay valid during the scan.
            List<Pt3D> ptRM = new List<Pt3D>();
            for (int i = 0; i < loop.Count; i++)
            {
                int nPre = i - 1;
                if (i == 0) nPre = loop.Count - 1;

                int nNext = (i + 1) % loop.Count;

                Pt3D pPre = loop[nPre];
                Pt3D pCur = loop[i];
                Pt3D pNext = loop[nNext];

                Autodesk.Revit.DB.XYZ l2pre = new Autodesk.Revit.DB.XYZ(pPre.X - pCur.X, pPre.Y - pCur.Y, pPre.Z - pCur.Z).Normalize();
                Autodesk.Revit.DB.XYZ l2next = new Autodesk.Revit.DB.XYZ(pCur.X - pNext.X, pCur.Y - pNext.Y, pCur.Z - pNext.Z).Normalize();

                if (l2pre.IsAlmostEqualTo(l2next))
                {
                    ptRM.Add(loop[i]);
                }
            }

            foreach (Pt3D pData in ptRM)
            {
                loop.Remove(pData);
            }
        }


        /// <summary>
        /// Copies any curve sequence into a CurveArray, merges it with the CurveArray overload and
        /// returns the result as a List.
        /// </summary>
        public static  IList <Autodesk.Revit.DB.Curve> CombainLoop(IEnumerable<Autodesk.Revit.DB.Curve> curves)
        {
            Autodesk.Revit.DB.CurveArray loopLCD = new Autodesk.Revit.DB.CurveArray();
            foreach (Autodesk.Revit.DB.Curve c in curves)
            {
                loopLCD.Append(c);
            }
            Autodesk.Revit.DB.CurveArray loop = CombainLoop(loopLCD);

            List<Autodesk.Revit.DB.Curve> loopIList = new List<Autodesk.Revit.DB.Curve>();

            foreach (Autodesk.Revit.DB.Curve c in loop)
            {
                loopIList.Add(c);
            }

            return loopIList;
        }

        /// <summary>
        /// Walks the curves in array order and merges each run of neighbours that CombainCurve can
        /// join. Each merged curve becomes curLeft for the next neighbour. Only neighbours in array
        /// order are tried, so the last curve is never joined with the first. With fewer than two
        /// curves the outer loop never runs and an empty array is returned.
        /// </summary>
        public static Autodesk.Revit.DB.CurveArray CombainLoop(Autodesk.Revit.DB.CurveArray curves)
        {

            Autodesk.Revit.DB.CurveArray results = new Autodesk.Revit.DB.CurveArray();

            int i = 0;
            while (i < curves.Size - 1)
            {
                // curLeft is reset for each run, and the first inner pass seeds it with curves[i].
                Autodesk.Revit.DB.Curve curLeft = null;
                for (; i < curves.Size - 1; ++i)
                {
                    if (curLeft == null)
                        curLeft = curves[i];

                    Autodesk.Revit.DB.Curve curRight = curves[i + 1];
                    Autodesk.Revit.DB.Curve combined = CombainCurve(curLeft, curRight);
                    if (combined != null)
                    {
                        curLeft = combined;
                        // On the last pair a successful merge completes the run, so it is appended
                        // and i moves past the end, stopping both loops.
                        if (i == curves.Size - 2)
                        {
                            results.Append(curLeft);
                            i++;
                            break;
                        }
                    }
                    else
                    {
                        // On the final pair with no merge, curRight follows curLeft as the last
                        // result.
                        results.Append(curLeft);
                        if (i == curves.Size - 2)
                        {
                            results.Append(curRight);
                        }
                        // After a failed merge i points at curRight, which starts the next run.
                        // Example: A and B touch and are collinear but C is not; A and B merge at
                        // i 0, the merge with C fails at i 1, and the result is [AB, C].
                        ++i;
                        break;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Returns true when the arc's normal is almost parallel to Z, meaning its dot products
        /// with the X and Y basis vectors both have magnitude below 0.001. A null arc gives false.
        /// </summary>
        public static bool IsHorizontalArc(Autodesk.Revit.DB.Arc arc)
        {
            if (arc == null)
            {
                return false;
            }
            else
            {
                Autodesk.Revit.DB.XYZ normal = arc.Normal;
                if (Math.Abs(normal.DotProduct(Autodesk.Revit.DB.XYZ.BasisX)) < 0.001 && Math.Abs(normal.DotProduct(Autodesk.Revit.DB.XYZ.BasisY)) < 0.001)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the area from each curve's start point, so arcs count as their chords. It fans
        /// triangles from the first point; each adds |v0||v1|sinθ, twice its area, and the total is
        /// halved. Fewer than three curves give 0. Example: square (0,0),(2,0),(2,2),(0,2) gives
        /// two terms of 4 each, so 8 * 0.5 = 4.
        /// </summary>
        public static double CalPolygonArea( Autodesk.Revit.DB.CurveArray loop)
        {
            if (loop.Size < 3) return 0;
          
            IList<Autodesk.Revit.DB.XYZ> pts = new List<Autodesk.Revit.DB.XYZ>();

            foreach(Autodesk.Revit.DB.Curve curve in loop)
                {
                    pts.Add(curve.GetEndPoint(0));                    
                }

            Autodesk.Revit.DB.XYZ p0 = pts[0];
            double dArea = 0;

            for(int i=1;i<pts.Count-1; i++)
                {
                    Autodesk.Revit.DB.XYZ v0 = p0.Subtract(pts[i]);
                    Autodesk.Revit.DB.XYZ v1 = p0.Subtract(pts[i+1]);

                    // Triangles whose two points coincide (v0 ≈ v1), or whose first point is their
                    // midpoint (v0 ≈ -v1), have no area and are skipped.
                    if (v0.IsAlmostEqualTo(v1) || v0.IsAlmostEqualTo(v1.Negate()))
                    {
                        continue;
                    }

                    double cos_theta = v0.DotProduct(v1) / ( v0.GetLength()*v1.GetLength());
                    // Rounding can push cos_theta slightly past ±1, and clamping 1 - cos² at 0
                    // keeps Math.Sqrt from returning NaN.
                    double sin_theta = Math.Sqrt(1- cos_theta*cos_theta <0?0: 1- cos_theta*cos_theta);

                    // Each term is non-negative, so the loop's orientation does not change the
                    // sign of the result.
                    dArea += Math.Abs(v0.GetLength()*v1.GetLength()*sin_theta);
                }

            dArea *= 0.5;

            return Math.Abs(dArea);
        }

        /// <summary>
        /// Decides whether two curves may merge. They must share a runtime type. Two lines qualify
        /// when their directions are parallel or opposite, meaning the cross product is almost
        /// zero. Two arcs qualify when neither is cyclic and their centres and radii match, the
        /// radius within 0.001. Any other type gives false. Whether the curves touch is left to
        /// CombainCurve.
        /// </summary>
        public static bool CanCombain(Autodesk.Revit.DB.Curve left, Autodesk.Revit.DB.Curve right)
        {

            if (left.GetType() != right.GetType())
                return false;

            if (left is Autodesk.Revit.DB.Line)
            {
                Autodesk.Revit.DB.Line curleft = left as Autodesk.Revit.DB.Line;
                Autodesk.Revit.DB.Line curRight = right as Autodesk.Revit.DB.Line;

                if (curleft.Direction.CrossProduct(curRight.Direction).IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.Zero))
                {
                    return true;
                }
            }
            else if (left is Autodesk.Revit.DB.Arc)
            {
                Autodesk.Revit.DB.Arc curleft = left as Autodesk.Revit.DB.Arc;
                Autodesk.Revit.DB.Arc curRight = right as Autodesk.Revit.DB.Arc;

                if (left.IsCyclic || curRight.IsCyclic)
                    return false;

                if (curleft.Center.IsAlmostEqualTo(curRight.Center) && Math.Abs(curleft.Radius - curRight.Radius) < 0.001)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Joins two mergeable curves that share an end point into one curve running from left's
        /// free end to right's free end, or returns null when no end is shared. The four end
        /// pairings are tested in turn, and a later match overrides an earlier one. Example: lines
        /// (0,0,0)-(1,0,0) and (1,0,0)-(3,0,0) match left's end to right's start and give the line
        /// (0,0,0)-(3,0,0).
        /// </summary>
        public static Autodesk.Revit.DB.Curve CombainCurve(Autodesk.Revit.DB.Curve left, Autodesk.Revit.DB.Curve right)
        {
            if (!CanCombain(left, right))
                return null;

            Autodesk.Revit.DB.XYZ lSPT = left.GetEndPoint(0);
            Autodesk.Revit.DB.XYZ lEPT = left.GetEndPoint(1);

            Autodesk.Revit.DB.XYZ rSPT = right.GetEndPoint(0);
            Autodesk.Revit.DB.XYZ rEPT = right.GetEndPoint(1);


            Autodesk.Revit.DB.XYZ pStart = null;
            Autodesk.Revit.DB.XYZ pEnd = null;

            Autodesk.Revit.DB.XYZ pMid = null;
            if (lSPT.IsAlmostEqualTo(rSPT))
            {
                pMid = lSPT;
                pStart = lEPT;
                pEnd = rEPT;
            }

            if (lSPT.IsAlmostEqualTo(rEPT))
            {
                pMid = lSPT;
                pStart = lEPT;
                pEnd = rSPT;
            }

            if (lEPT.IsAlmostEqualTo(rSPT))
            {
                pMid = lEPT;
                pStart = lSPT;
                pEnd = rEPT;
            }

            if (lEPT.IsAlmostEqualTo(rEPT))
            {
                pMid = lEPT;
                pStart = lSPT;
                pEnd = rSPT;
            }

            if (pMid == null)
                return null;

            if (left is Autodesk.Revit.DB.Arc)
            {
                // For arcs the shared end is passed as the point the new arc runs through, so the
                // merged arc keeps the original circle between the two free ends.
                return Autodesk.Revit.DB.Arc.Create(pStart, pEnd, pMid);
            }
            else if (left is Autodesk.Revit.DB.Line)
            {
                return Autodesk.Revit.DB.Line.CreateBound(pStart, pEnd);
            }

            return null;
        }

        /// <summary>
        /// Reads a planar face's edge loops into Pt3D lists. loopRes[0] receives the outer loop and
        /// loopRes[1], loopRes[2] and so on the inner ones, each optionally transformed and
        /// reversed, then stripped of collinear vertices. The method never adds lists to loopRes:
        /// the caller must supply them, and points are added to whatever they already hold. With at
        /// least one loop, an empty loopRes throws on loopRes[0], while inner loops without a
        /// matching list are skipped.
        /// </summary>
        public static void GetFaceLoops(Autodesk.Revit.DB.PlanarFace face, List<List<Pt3D>> loopRes, Autodesk.Revit.DB.Transform trans, bool needReverse = false)
        {
            if (face == null) return;

            Autodesk.Revit.DB.XYZ normal = BraneDor.MultiVersionFunctions.GetPlanceFaceNormal(face).Normalize();

            List<LoopWithArea> Loops = new List<LoopWithArea>();

            Autodesk.Revit.DB.EdgeArrayArray eAArr = face.EdgeLoops;

            foreach (Autodesk.Revit.DB.EdgeArray edgeArr in eAArr)
            {
                List<Autodesk.Revit.DB.XYZ> loop = new List<Autodesk.Revit.DB.XYZ>();

                // SearchLoopByOrder is part of this partial class; loops it rejects, or that give
                // fewer than three points, are dropped.
                if (GeometryUtil.SearchLoopByOrder(edgeArr, face, loop) && loop.Count>2)
                {
                    LoopWithArea l = new LoopWithArea();

                    // SetLoop receives the face normal with the points, and the sign of GetArea is
                    // read below to decide orientation.
                    l.SetLoop(normal, loop);


                    Loops.Add(l);
                }
            }

            List<int> lIdxsIn = new List<int>();
            List<int> lIdxsOut = new List<int>();

            // A single loop is stored in the order whose GetArea is non-negative; a negative area
            // makes the loop be fed backwards.
            if (Loops.Count  == 1)
            {
                List<Autodesk.Revit.DB.XYZ> pts = Loops[0].GetLoop();
                if (Loops[0].GetArea() < 0)
                {
                    for (int i = pts.Count - 1; i >= 0; i--)
                        GeometryUtil.AddPointToLoops(loopRes[0], pts[i], trans, needReverse);
                }
                else
                {
                    foreach (Autodesk.Revit.DB.XYZ pt in pts)
                        GeometryUtil.AddPointToLoops(loopRes[0], pt, trans, needReverse);
                }

                GeometryUtil.CombinSameDirPoint(loopRes[0]);

            }
            else if (Loops.Count> 0)
            {
                LoopWithAreaComparer cp = new LoopWithAreaComparer();
                // After sorting with LoopWithAreaComparer, the last loop's sign sets bReverseMax.
                // Loops sharing that sign go to lIdxsOut and the others to lIdxsIn; zero-area
                // loops always go to lIdxsOut.
                Loops.Sort(0, Loops.Count, cp);

                bool bReverseMax = Loops[ Loops.Count-1].GetArea() < 0;

                for (int i = 0; i < Loops.Count; i++)
                {
                    if (bReverseMax)
                    {
                        if (Loops[i].GetArea() > 0)
                            lIdxsIn.Add(i);
                        else lIdxsOut.Add(i);
                    }
                    else
                    {
                        if (Loops[i].GetArea() < 0)
                            lIdxsIn.Add(i);
                        else lIdxsOut.Add(i);
                    }
                }

                // Nothing is written unless exactly one loop shares the last loop's sign. That
                // loop goes to loopRes[0], and each lIdxsIn loop goes, in sorted order, to
                // loopRes[j + 1].
                if (lIdxsOut.Count == 1)
                {
                    List<Autodesk.Revit.DB.XYZ> pts = Loops[lIdxsOut[0]].GetLoop();

                    // When the last loop's area is negative, every loop is fed backwards, flipping
                    // all signs together so outer and inner loops keep opposite orientations.
                    if (bReverseMax)
                    {
                        for (int i = pts.Count - 1; i >= 0; i--)
                            GeometryUtil.AddPointToLoops(loopRes[0], pts[i], trans, needReverse);                      
                    }
                    else
                    {
                        foreach (Autodesk.Revit.DB.XYZ pt in pts)
                            GeometryUtil.AddPointToLoops(loopRes[0], pt, trans, needReverse);                        
                    }

                    GeometryUtil.CombinSameDirPoint(loopRes[0]);

                    for (int j = 0; j < lIdxsIn.Count; j++)
                    {
                        List<Autodesk.Revit.DB.XYZ> pts1 = Loops[lIdxsIn[j]].GetLoop();
                        if (bReverseMax)
                        {
                            for (int i = pts1.Count - 1; i >= 0; i--)
                            {
                                // Inner loops beyond the lists the caller supplied are skipped
                                // rather than added.
                                if(loopRes.Count> j+1)
                                GeometryUtil.AddPointToLoops(loopRes[j+1], pts1[i], trans, needReverse);
                            }
                                
                        }
                        else
                        {
                            foreach (Autodesk.Revit.DB.XYZ pt in pts1)
                            {
                                if (loopRes.Count > j+1)
                                GeometryUtil.AddPointToLoops(loopRes[j+1], pt, trans, needReverse);
                            }
                               
                        }

                        if (loopRes.Count > j + 1)
                        GeometryUtil.CombinSameDirPoint(loopRes[j+1]);
                    }

                }
            }
        }
      
    }
}
