/*
 * Classifies Revit geometry and measures it. IdentifySection takes a solid extruded along a given
 * normal and returns an ElementSection typed as circle, rectangle, polygon or "other". The
 * remaining methods are predicates that test vectors, lines, arcs, curve loops, faces and solids
 * for perpendicularity, parallelism, rectangularity or circularity. The predicates build on each
 * other: IsRectSolid uses IsRect(PlanarFace), which uses IsRect(CurveArray), which uses
 * IsPerpendicular. The curve IsParallel picks the line or arc overload, and the arc overload falls
 * back to the vector test. Size outputs turn Revit internal feet into millimetres by multiplying
 * by 304.8 and rounding.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BraneDor;
namespace RevitGeometryUtil
{
	public partial class GeometryUtil
	{
		/// <summary>
		/// Sorts the faces into two end caps, whose normals are parallel to pNormal1 in either
		/// sense, and side faces, then rejects anything that is not a straight prism or cylinder.
		/// On rejection it returns an untyped section when bCanInc is false, or a CstOther section
		/// when it is true. All-cylindrical sides of one radius give CstCircle; a four-point
		/// axis-aligned loop seen along Z gives CstRect; anything else gives CstPoly built from the
		/// lower cap's loop.
		/// </summary>
		public static ElementSection IdentifySection(Solid pSolid, XYZ pNormal1, Transform trans, ref XYZ ptInsert, bool bCanInc)
		{
			// The negated normal lets caps facing either way along the axis be matched.
			XYZ pNormal2 = pNormal1.Negate();
			IList<PlanarFace> holeFaces = new List<PlanarFace>();
			IList<Face> ortherFaces = new List<Face>();
			bool bCandHole = true;
			FaceArray faces = pSolid.Faces;
			foreach (Face face in faces)
			{
				PlanarFace planarFace = face as PlanarFace;
				if (null != planarFace)
				{
					XYZ curNormal = MultiVersionFunctions.GetPlanceFaceNormal(planarFace).Normalize();
					if (curNormal.IsAlmostEqualTo(pNormal1) || curNormal.IsAlmostEqualTo(pNormal2))
					{
						holeFaces.Add(planarFace);
						continue;
					}
					// A planar side must be perpendicular to the axis (dot product near zero),
					// otherwise the solid is not a straight extrusion and the scan stops.
					if (!MathUtil.IsAlmostZero(MultiVersionFunctions.GetPlanceFaceNormal(planarFace).Normalize().DotProduct(pNormal1)))
					{
						bCandHole = false;
						break;
					}
				}
				// Non-planar faces reach the side list unchecked here and are filtered by type
				// below.
				ortherFaces.Add(face);
			}
			// Exactly two caps and at least one side face are required.
			if (!(bCandHole && holeFaces.Count == 2) || ortherFaces.Count == 0)
			{
				ElementSection tmpCstSection = new ElementSection();
				if (bCanInc)
				{
					tmpCstSection = new ElementSection();
					tmpCstSection.SetSectionType(SectionType.CstOther);
				}
				return tmpCstSection;
			}
			bCandHole = true;
			foreach (Face face2 in ortherFaces)
			{
				// Sides may only be planar or cylindrical; any other surface, such as a cone or a
				// NURBS patch, gives "other".
				if (!(face2 is PlanarFace) && !(face2 is CylindricalFace))
				{
					bCandHole = false;
					break;
				}
			}
			if (!bCandHole)
			{
				ElementSection tmpCstSection2 = new ElementSection();
				if (bCanInc)
				{
					tmpCstSection2 = new ElementSection();
					tmpCstSection2.SetSectionType(SectionType.CstOther);
				}
				return tmpCstSection2;
			}
			PlanarFace pSectionFace = holeFaces[0];
			PlanarFace secondFace = holeFaces[1];
			PlanarFace upperFace = null;
			PlanarFace lowerFace = null;
			// One cap must face pNormal1 and the other pNormal2; if both face the same way, one of
			// upperFace or lowerFace stays null and the next check rejects the solid.
			if (MultiVersionFunctions.GetPlanceFaceNormal(pSectionFace).Normalize().IsAlmostEqualTo(pNormal1))
			{
				upperFace = pSectionFace;
			}
			else if (MultiVersionFunctions.GetPlanceFaceNormal(pSectionFace).Normalize().IsAlmostEqualTo(pNormal2))
			{
				lowerFace = pSectionFace;
			}
			if (MultiVersionFunctions.GetPlanceFaceNormal(secondFace).Normalize().IsAlmostEqualTo(pNormal1))
			{
				upperFace = secondFace;
			}
			else if (MultiVersionFunctions.GetPlanceFaceNormal(secondFace).Normalize().IsAlmostEqualTo(pNormal2))
			{
				lowerFace = secondFace;
			}
			// Each cap must have a single loop, so no holes, and the two caps must have equal area
			// within 1e-6 square feet.
			if (!((upperFace != null && lowerFace != null && upperFace.EdgeLoops.Size == 1 && lowerFace.EdgeLoops.Size == 1) && MathUtil.IsAlmostEqual(upperFace.Area, lowerFace.Area, 1E-06)))
			{
				ElementSection tmpCstSection3 = new ElementSection();
				if (bCanInc)
				{
					tmpCstSection3 = new ElementSection();
					tmpCstSection3.SetSectionType(SectionType.CstOther);
				}
				return tmpCstSection3;
			}
			bool bCircle = true;
			CylindricalFace curCylFace = ortherFaces[0] as CylindricalFace;
			if (null == curCylFace)
			{
				bCircle = false;
			}
			if (bCircle)
			{
				// The length of the first cylinder's radius vector becomes the reference that
				// every other side face must match.
				double nLastRadius = Math.Sqrt(curCylFace.get_Radius(0).X * curCylFace.get_Radius(0).X + curCylFace.get_Radius(0).Y * curCylFace.get_Radius(0).Y + curCylFace.get_Radius(0).Z * curCylFace.get_Radius(0).Z);
				for (int idx = 1; idx < ortherFaces.Count<Face>(); idx++)
				{
					CylindricalFace tmpCF = ortherFaces[idx] as CylindricalFace;
					if (null == tmpCF)
					{
						bCircle = false;
						break;
					}
					if (!MathUtil.IsAlmostEqual(nLastRadius, tmpCF.get_Radius(0).GetLength(), 1E-06))
					{
						bCircle = false;
						break;
					}
				}
				if (bCircle)
				{
					ElementSection retCstSection = new ElementSection();
					retCstSection.SetSectionType(SectionType.CstCircle);
					// Width holds the radius, not the diameter, in millimetres. Example: a radius
					// of 0.5 ft gives 152.4, which rounds to 152.
					retCstSection.SetWidth((int)Math.Round(Math.Abs(nLastRadius) * 304.8));
					return retCstSection;
				}
			}
			List<XYZ> vecs = new List<XYZ>();
			// SearchLoopByOrder fills vecs with the ordered points of the lower cap's loop; if it
			// fails, the solid is classed as "other".
			if (!SearchLoopByOrder(lowerFace.EdgeLoops.get_Item(0), lowerFace, vecs))
			{
				ElementSection tmpCstSection4 = new ElementSection();
				if (bCanInc)
				{
					tmpCstSection4 = new ElementSection();
					tmpCstSection4.SetSectionType(SectionType.CstOther);
				}
				return tmpCstSection4;
			}
			List<XYZ> curveItems = new List<XYZ>();
			// There are three frames. With a transform, an insert point and bCanInc, the insert is
			// mapped into local space and the points are made relative to it. Without bCanInc, the
			// insert is subtracted and the transform, if any, is applied afterwards. Otherwise the
			// raw points are kept.
			if (null != ptInsert && null != trans && bCanInc)
			{
				XYZ relativeInsert = trans.Inverse.OfPoint(ptInsert);
				foreach (XYZ v in vecs)
				{
					curveItems.Add(v.Subtract(relativeInsert));
				}
			}
			else if (!bCanInc)
			{
				foreach (XYZ v2 in vecs)
				{
					if (null != trans)
					{
						XYZ tmpV = v2.Subtract(ptInsert);
						curveItems.Add(trans.OfPoint(tmpV));
					}
					else
					{
						curveItems.Add(v2.Subtract(ptInsert));
					}
				}
			}
			else
			{
				foreach (XYZ v3 in vecs)
				{
					curveItems.Add(v3);
				}
			}
			// The rectangle test runs only for four points on a section whose axis is global Z, so
			// the loop lies in the XY plane.
			if (curveItems.Count == 4 && (pNormal1.IsAlmostEqualTo(XYZ.BasisZ) || pNormal1.IsAlmostEqualTo(XYZ.BasisZ.Negate())))
			{
				XYZ pnt1 = curveItems[0];
				XYZ pnt2 = curveItems[1];
				XYZ pnt3 = curveItems[2];
				XYZ pnt4 = curveItems[3];
				XYZ vctBa = pnt1.Subtract(pnt2).Normalize();
				XYZ vctBc = pnt3.Subtract(pnt2).Normalize();
				XYZ vctDc = pnt2.Subtract(pnt3).Normalize();
				XYZ vctDa = pnt4.Subtract(pnt3).Normalize();
				double nAngleABC = Math.Abs(vctBc.AngleTo(vctBa));
				double nAngleCDA = Math.Abs(vctDa.AngleTo(vctBc));
				bool bRect = false;
				double dblHeight = 0.0;
				double dblWidth = 0.0;
				// The two edges meeting at pnt2 must lie along the global X and Y axes. Example:
				// pnt1 (0,2,0), pnt2 (0,0,0), pnt3 (3,0,0) give BA = +Y and BC = +X, so dblHeight
				// = 3 and dblWidth = 2.
				if ((vctBa.IsAlmostEqualTo(XYZ.BasisY) || vctBa.IsAlmostEqualTo(XYZ.BasisY.Negate())) && (vctBc.IsAlmostEqualTo(XYZ.BasisX) || vctBc.IsAlmostEqualTo(XYZ.BasisX.Negate())))
				{
					dblHeight = Math.Abs(pnt2.DistanceTo(pnt3));
					dblWidth = Math.Abs(pnt1.DistanceTo(pnt2));
					bRect = true;
				}
				else if ((vctBa.IsAlmostEqualTo(XYZ.BasisX) || vctBa.IsAlmostEqualTo(XYZ.BasisX.Negate())) && (vctBc.IsAlmostEqualTo(XYZ.BasisY) || vctBc.IsAlmostEqualTo(XYZ.BasisY.Negate())))
				{
					dblHeight = Math.Abs(pnt1.DistanceTo(pnt2));
					dblWidth = Math.Abs(pnt2.DistanceTo(pnt3));
					bRect = true;
				}
				// Continuing the example, SetWidth gets round(914.4) = 914 and SetHeight gets
				// round(609.6) = 610.
				if (bRect && MathUtil.IsAlmostEqual(nAngleABC, nAngleCDA, 1E-06))
				{
					ElementSection retCstSection2 = new ElementSection();
					retCstSection2.SetSectionType(SectionType.CstRect);
					retCstSection2.SetWidth((int)Math.Round(dblHeight * 304.8));
					retCstSection2.SetHeight((int)Math.Round(dblWidth * 304.8));
					return retCstSection2;
				}
			}
			// In the fallback polygon case, the boundary uses the already-relative points, so the
			// insert is set to the origin.
			ElementSection cstSection = new ElementSection();
			cstSection.SetSectionType(SectionType.CstPoly);
			GeometryUtil.ConvertCurves2D(curveItems, cstSection.Boundary);
			cstSection.Boundary.SetInsert(new Pt3D(0.0, 0.0, 0.0));
			return cstSection;
		}
		/// <summary>
		/// Normalised directions whose dot product is within 1e-6 of zero count as perpendicular.
		/// Null lines give false.
		/// </summary>
		public static bool IsPerpendicular(Line line1, Line line2)
		{
			if (null == line1 || null == line2)
			{
				return false;
			}
			XYZ vct1 = line1.Direction.Normalize();
			XYZ vct2 = line2.Direction.Normalize();
			return MathUtil.IsAlmostEqual(vct1.DotProduct(vct2), 0.0, 1E-06);
		}
		/// <summary>
		/// This is the same dot-product test for raw vectors, which are normalised first.
		/// </summary>
		public static bool IsPerpendicular(XYZ xyz1, XYZ xyz2)
		{
			if (null == xyz1 || null == xyz2)
			{
				return false;
			}
			XYZ vct1 = xyz1.Normalize();
			XYZ vct2 = xyz2.Normalize();
			return MathUtil.IsAlmostEqual(vct1.DotProduct(vct2), 0.0, 1E-06);
		}
		/// <summary>
		/// The default tolerance is π/60 rad, which is 3°. Angles above 90° are folded, so opposite
		/// directions count as parallel: 179° becomes 1° and returns true.
		/// </summary>
		public static bool IsParallel(XYZ xyz1, XYZ xyz2, double telerance = 0.05235987755982988)
		{
			if (null == xyz1 || null == xyz2)
			{
				return false;
			}
			XYZ vct1 = xyz1.Normalize();
			XYZ vct2 = xyz2.Normalize();
			double angle = vct1.AngleTo(vct2);
			if (angle > 1.5707963267948966)
			{
				angle = 3.141592653589793 - angle;
			}
			return angle < telerance;
		}
		/// <summary>
		/// Uses the AutoCAD Vector3d parallel test, with the given value as both tolerance
		/// components.
		/// </summary>
		public static bool IsVecParallel(XYZ xyz1, XYZ xyz2, double telerance = 1E-06)
		{
			if (null == xyz1 || null == xyz2)
			{
				return false;
			}
			Autodesk.AutoCAD.Geometry.Vector3d cadvct1 = GeometryConverter.ToCadVector3d(xyz1);
			Autodesk.AutoCAD.Geometry.Vector3d cadvct2 = GeometryConverter.ToCadVector3d(xyz2);
			Autodesk.AutoCAD.Geometry.Tolerance tor = new Autodesk.AutoCAD.Geometry.Tolerance(telerance, telerance);
			return cadvct1.IsParallelTo(cadvct2, tor);
		}
		/// <summary>
		/// Both curves must have the exact same runtime type. Lines go to the line overload; arcs
		/// go to the arc overload, which ignores the transforms. Any other curve type returns
		/// false.
		/// </summary>
		public static bool IsParallel(Curve cv1, Curve cv2, XYZ axis = null, Transform trans1 = null, Transform trans2 = null)
		{
			if (null == cv1 || null == cv2)
			{
				return false;
			}
			if (cv1.GetType() != cv2.GetType())
			{
				return false;
			}
			if (cv1.GetType() == typeof(Line))
			{
				Line line = cv1 as Line;
				Line line2 = cv2 as Line;
				return GeometryUtil.IsParallel(line, line2, trans1, trans2);
			}
			if (cv1.GetType() == typeof(Arc))
			{
				Arc line3 = cv1 as Arc;
				Arc line4 = cv2 as Arc;
				return GeometryUtil.IsParallel(line3, line4, axis, null, null);
			}
			return false;
		}
		/// <summary>
		/// Each normalised direction is first mapped by its transform when one is given, then
		/// compared with the other, same or reversed, at tolerance 0.001.
		/// </summary>
		public static bool IsParallel(Line line1, Line line2, Transform trans1 = null, Transform trans2 = null)
		{
			if (null == line1 || null == line2)
			{
				return false;
			}
			XYZ vct1 = null;
			XYZ vct2 = null;
			if (null == trans1)
			{
				vct1 = line1.Direction.Normalize();
			}
			else
			{
				vct1 = trans1.OfVector(line1.Direction.Normalize());
			}
			if (null == trans2)
			{
				vct2 = line2.Direction.Normalize();
			}
			else
			{
				vct2 = trans2.OfVector(line2.Direction.Normalize());
			}
			return vct1.IsAlmostEqualTo(vct2, 0.001) || vct1.IsAlmostEqualTo(vct2.Negate(), 0.001);
		}
		/// <summary>
		/// Concentric arcs count as parallel. Otherwise the vector between the centres must lie
		/// within 3° of axis, and a null axis makes the vector test return false.
		/// </summary>
		public static bool IsParallel(Arc arc1, Arc arc2, XYZ axis = null, Transform trans1 = null, Transform trans2 = null)
		{
			if (null == arc1 || null == arc2)
			{
				return false;
			}
			XYZ potion1 = arc1.Center;
			XYZ potion2 = arc2.Center;
			if (potion1.IsAlmostEqualTo(potion2))
			{
				return true;
			}
			XYZ vct = potion1.Subtract(potion2);
			return GeometryUtil.IsParallel(vct, axis, 0.05235987755982988);
		}
		/// <summary>
		/// Requires four lines, and only the neighbouring pairs 0-1, 1-2 and 2-3 are tested for
		/// perpendicularity.
		/// </summary>
		public static bool IsRect(CurveArray cvAry)
		{
			if (cvAry.Size != 4)
			{
				return false;
			}
			foreach (Curve curve in cvAry)
			{
				if (!(curve is Line))
				{
					return false;
				}
			}
			for (int i = 1; i < cvAry.Size; i++)
			{
				Line line1 = cvAry.get_Item(i - 1) as Line;
				Line line2 = cvAry.get_Item(i) as Line;
				if (!GeometryUtil.IsPerpendicular(line1, line2))
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// A perpendicular neighbour pair sets width and length, with width taken from whichever
		/// line runs within 3° of Y. A non-perpendicular pair must be parallel and of equal length.
		/// Later pairs overwrite earlier outputs, and the values stay in internal units.
		/// </summary>
		public static bool IsPlaneRect(CurveArray cvAry, ref double width, ref double length)
		{
			if (cvAry.Size != 4)
			{
				return false;
			}
			foreach (Curve curve in cvAry)
			{
				if (!(curve is Line))
				{
					return false;
				}
			}
			for (int i = 1; i < cvAry.Size; i++)
			{
				Line line1 = cvAry.get_Item(i - 1) as Line;
				Line line2 = cvAry.get_Item(i) as Line;
				if (GeometryUtil.IsPerpendicular(line1, line2))
				{
					XYZ vct1 = (GeometryUtil.GetEndPoint(line1, 1) - GeometryUtil.GetEndPoint(line1, 0)).Normalize();
					XYZ vct2 = (GeometryUtil.GetEndPoint(line2, 1) - GeometryUtil.GetEndPoint(line2, 0)).Normalize();
					if (GeometryUtil.IsParallel(vct1, XYZ.BasisY, 0.05235987755982988))
					{
						width = line1.Length;
						length = line2.Length;
					}
					else
					{
						length = line1.Length;
						width = line2.Length;
					}
				}
				else
				{
					if (!GeometryUtil.IsParallel(line1, line2, null, null) || MathUtil.CompareValue(line1.Length, line2.Length) != 0)
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// The first pass suits an upright rectangle: lines along Z set nHeight and lines
		/// perpendicular to Z set nWidth, and two of each gives true. The second pass suits a
		/// rectangle lying in the XY plane: X lines set nHeight and Y lines set nWidth, in
		/// millimetres. The outputs may be written even when the result is false.
		/// </summary>
		public static bool IsRect(CurveArray cvAry, ref int nWidth, ref int nHeight)
		{
			if (cvAry.Size != 4)
			{
				return false;
			}
			foreach (Curve curve in cvAry)
			{
				if (!(curve is Line))
				{
					return false;
				}
			}
			int widCount = 0;
			int height = 0;
			foreach (Curve curve2 in cvAry)
			{
				Line line = curve2 as Line;
				XYZ vct = (GeometryUtil.GetEndPoint(line, 1) - GeometryUtil.GetEndPoint(line, 0)).Normalize();
				Autodesk.AutoCAD.Geometry.Vector3d vctCad = GeometryConverter.ToCadVector3d(vct);
				if (vct.IsAlmostEqualTo(XYZ.BasisZ) || vct.IsAlmostEqualTo(XYZ.BasisZ.Negate()))
				{
					nHeight = (int)Math.Round(line.Length * 304.8);
					height++;
				}
				else if (vctCad.IsPerpendicularTo(Autodesk.AutoCAD.Geometry.Vector3d.ZAxis))
				{
					nWidth = (int)Math.Round(line.Length * 304.8);
					widCount++;
				}
			}
			if (height == 2 && widCount == 2)
			{
				return true;
			}
			widCount = 0;
			height = 0;
			foreach (Curve curve3 in cvAry)
			{
				Line line2 = curve3 as Line;
				XYZ vct2 = (GeometryUtil.GetEndPoint(line2, 1) - GeometryUtil.GetEndPoint(line2, 0)).Normalize();
				if (vct2.IsAlmostEqualTo(XYZ.BasisX) || vct2.IsAlmostEqualTo(XYZ.BasisX.Negate()))
				{
					nHeight = (int)Math.Round(line2.Length * 304.8);
					widCount++;
				}
				else if (vct2.IsAlmostEqualTo(XYZ.BasisY) || vct2.IsAlmostEqualTo(XYZ.BasisY.Negate()))
				{
					nWidth = (int)Math.Round(line2.Length * 304.8);
					height++;
				}
			}
			return height == 2 && widCount == 2;
		}
		/// <summary>
		/// loc is dereferenced without a null check. The angle is folded into [0, π/2], and the
		/// result is true when line runs within 45° of loc's direction.
		/// </summary>
		public static bool IsRectLongEdge(Line line, Line loc)
		{
			if (null == line)
			{
				return false;
			}
			XYZ vct = GeometryUtil.GetEndPoint(line, 0) - GeometryUtil.GetEndPoint(line, 1);
			double angle = vct.AngleTo(loc.Direction);
			if (angle - 1.5707963267948966 > 1E-06)
			{
				angle = 3.141592653589793 - angle;
			}
			return angle < 0.7853981633974483;
		}
		/// <summary>
		/// Accepts an upright quad in either of two labellings: two pairs of points sharing X and Y
		/// (vertical edges) and two pairs sharing Z. Example: (0,0,0), (0,0,3), (2,1,3), (2,1,0)
		/// match the first labelling.
		/// </summary>
		public static bool IsRect(List<Pt3D> loop)
		{
			if (loop.Count<Pt3D>() != 4)
			{
				return false;
			}
			Pt3D pt1 = loop[0];
			Pt3D pt2 = loop[1];
			Pt3D pt3 = loop[2];
			Pt3D pt4 = loop[3];
			return (MathUtil.IsAlmostEqual(pt1.X, pt2.X, 1E-06) && MathUtil.IsAlmostEqual(pt1.Y, pt2.Y, 1E-06) && MathUtil.IsAlmostEqual(pt1.Z, pt4.Z, 1E-06) && MathUtil.IsAlmostEqual(pt2.Z, pt3.Z, 1E-06) && MathUtil.IsAlmostEqual(pt3.X, pt4.X, 1E-06) && MathUtil.IsAlmostEqual(pt3.Y, pt4.Y, 1E-06)) || (MathUtil.IsAlmostEqual(pt1.X, pt4.X, 1E-06) && MathUtil.IsAlmostEqual(pt1.Y, pt4.Y, 1E-06) && MathUtil.IsAlmostEqual(pt1.Z, pt2.Z, 1E-06) && MathUtil.IsAlmostEqual(pt3.Z, pt4.Z, 1E-06) && MathUtil.IsAlmostEqual(pt2.X, pt3.X, 1E-06) && MathUtil.IsAlmostEqual(pt2.Y, pt3.Y, 1E-06));
		}
		/// <summary>
		/// The loop is first replaced by CombainLoop's result and must then be four lines. A line
		/// counts as horizontal if its direction has |Z| &lt; 1e-4 and as vertical if it is
		/// parallel to Z. Width and height come from the first line of each group, in internal
		/// units, and any exception yields false.
		/// </summary>
		public static bool IsStrictRect(CurveArray curves, ref double width, ref double height)
		{
			bool result;
			try
			{
				if (null == curves)
				{
					result = false;
				}
				else
				{
					curves = GeometryUtil.CombainLoop(curves);
					if (curves.Size != 4)
					{
						result = false;
					}
					else
					{
						List<Line> lines = new List<Line>();
						foreach (Curve c in curves)
						{
							if (c is Line)
							{
								lines.Add(c as Line);
							}
							else
							{
								result = false;
								return result;
							}
						}
						List<Line> lineHeight = new List<Line>();
						List<Line> lineWidth = new List<Line>();
						foreach (Line l in lines)
						{
							if (Math.Abs(l.Direction.DotProduct(XYZ.BasisZ)) < 0.0001)
							{
								lineWidth.Add(l);
							}
							else
							{
								if (l.Direction.CrossProduct(XYZ.BasisZ).IsAlmostEqualTo(XYZ.Zero))
								{
									lineHeight.Add(l);
								}
							}
						}
						if (lineHeight.Count != 2 || lineWidth.Count != 2)
						{
							result = false;
						}
						else
						{
							width = lineWidth.First<Line>().Length;
							height = lineHeight.First<Line>().Length;
							result = true;
						}
					}
				}
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// The face must have a single edge loop; its edges become curves that are checked by
		/// IsRect(CurveArray).
		/// </summary>
		public static bool IsRect(PlanarFace face)
		{
			EdgeArrayArray edgeLoops = face.EdgeLoops;
			if (edgeLoops.Size != 1)
			{
				return false;
			}
			EdgeArray edgeArr = edgeLoops.get_Item(0);
			CurveArray curves = new CurveArray();
			foreach (Edge edge in edgeArr)
			{
				Curve curve = edge.AsCurve();
				if (null != curve)
				{
					curves.Append(curve);
				}
			}
			return GeometryUtil.IsRect(curves);
		}
		/// <summary>
		/// Applies the millimetre two-pass check of IsRect(CurveArray, ref, ref) to the edges of a
		/// single-loop face.
		/// </summary>
		public static bool IsRect(PlanarFace face, ref int nWidth, ref int nHeight)
		{
			if (null == face)
			{
				return false;
			}
			EdgeArrayArray edgeLoops = face.EdgeLoops;
			if (edgeLoops.Size != 1)
			{
				return false;
			}
			EdgeArray edgeArr = edgeLoops.get_Item(0);
			CurveArray curves = new CurveArray();
			foreach (Edge edge in edgeArr)
			{
				Curve curve = edge.AsCurve();
				if (null != curve)
				{
					curves.Append(curve);
				}
			}
			if (curves.Size != 4)
			{
				return false;
			}
			foreach (Curve curve2 in curves)
			{
				if (!(curve2 is Line))
				{
					return false;
				}
			}
			int widCount = 0;
			int height = 0;
			foreach (Curve curve3 in curves)
			{
				Line line = curve3 as Line;
				XYZ vct = (GeometryUtil.GetEndPoint(line, 1) - GeometryUtil.GetEndPoint(line, 0)).Normalize();
				Autodesk.AutoCAD.Geometry.Vector3d vctCad = GeometryConverter.ToCadVector3d(vct);
				if (vct.IsAlmostEqualTo(XYZ.BasisZ) || vct.IsAlmostEqualTo(XYZ.BasisZ.Negate()))
				{
					nHeight = (int)Math.Round(line.Length * 304.8);
					height++;
				}
				else if (vctCad.IsPerpendicularTo(Autodesk.AutoCAD.Geometry.Vector3d.ZAxis))
				{
					nWidth = (int)Math.Round(line.Length * 304.8);
					widCount++;
				}
			}
			if (height == 2 && widCount == 2)
			{
				return true;
			}
			widCount = 0;
			height = 0;
			foreach (Curve curve4 in curves)
			{
				Line line2 = curve4 as Line;
				XYZ vct2 = (GeometryUtil.GetEndPoint(line2, 1) - GeometryUtil.GetEndPoint(line2, 0)).Normalize();
				if (vct2.IsAlmostEqualTo(XYZ.BasisX) || vct2.IsAlmostEqualTo(XYZ.BasisX.Negate()))
				{
					nHeight = (int)Math.Round(line2.Length * 304.8);
					widCount++;
				}
				else if (vct2.IsAlmostEqualTo(XYZ.BasisY) || vct2.IsAlmostEqualTo(XYZ.BasisY.Negate()))
				{
					nWidth = (int)Math.Round(line2.Length * 304.8);
					height++;
				}
			}
			return height == 2 && widCount == 2;
		}
		/// <summary>
		/// A box needs exactly six faces, each planar and each passing IsRect(PlanarFace). If no
		/// faces are found, the result is false.
		/// </summary>
		public static bool IsRectSolid(Element elem, Options op)
		{
			FaceArray faceArray = GeometryUtil.GetSolidFaces(elem, op);
			if (null == faceArray)
			{
				return false;
			}
			if (faceArray.Size != 6)
			{
				return false;
			}
			foreach (Face face in faceArray)
			{
				PlanarFace planeFace = face as PlanarFace;
				if (null == planeFace)
				{
					return false;
				}
				if (!GeometryUtil.IsRect(planeFace))
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Every curve must be an arc sharing the first arc's centre, radius (within 1e-6) and
		/// normal, so a single arc also passes. The radius is output only on success and is
		/// converted to millimetres.
		/// </summary>
		public static bool IsCircle(CurveArray curves, ref double radius)
		{
			if (curves.Size == 0)
			{
				return false;
			}
			foreach (Curve curve in curves)
			{
				if (!(curve is Arc))
				{
					return false;
				}
			}
			Arc firstArc = curves.get_Item(0) as Arc;
			if (null == firstArc)
			{
				return false;
			}
			for (int idx = 1; idx < curves.Size; idx++)
			{
				Arc arc = curves.get_Item(idx) as Arc;
				if (!arc.Center.IsAlmostEqualTo(firstArc.Center))
				{
					return false;
				}
				if (!MathUtil.IsAlmostEqual(arc.Radius, firstArc.Radius, 1E-06))
				{
					return false;
				}
				if (!arc.Normal.IsAlmostEqualTo(firstArc.Normal))
				{
					return false;
				}
			}
			radius = UnitConverter.CovertFromAPI(firstArc.Radius, "Millimeters");
			return true;
		}
	}
}
