/*
 * Tolerance constants and scalar helpers for geometry code: tolerant comparison of doubles,
 * rounding, a length conversion and the direction angle of Revit lines. IsAlmostEqual uses a
 * tolerance relative to its operands, while IsGreater, IsLess and CompareValue use the absolute
 * Eps, and the "or equal" variants combine both.
 */
using System;
using Autodesk.Revit.DB;

namespace RevitGeometryUtil
{
    /// <summary> 
    /// 数学工具类：用于几何运算
    /// </summary> 
    public class MathUtil
    {
        /// <summary>
        /// Absolute tolerance for the comparisons below and the default relative factor of
        /// IsAlmostEqual.
        /// </summary>
        public const double Eps = 1.0E-6;//比较精度
        public const double DoorElevEps = 0.001;//比较精度
        public const double AngleEps = 0.0017453292519943296;//角度精度
        public const double PI = 3.1415926535897931;
        public const double TwoPI = 6.283185307179586;
        public const double LinearScale = 304.8;   // BE换算
        public const double FinishFaceOffset = 0.000000322134409087926557211808264804;
        public const double UpAndDownFaceCompare = 1e-5;

        //英寸转米
        public static double InchConvert2Meter(double argu)
        {
            // Multiplies by 0.3048; for example 10 becomes 3.048.
            return argu * LinearScale / 1000;
        }

        /// <summary> 
        /// 求平均值 
        /// </summary> 
        /// <param name="d1">数值1</param>
        /// <param name="d2">数值2</param>
        public static double Average(double d1, double d2)
        {
            return (d1 + d2) / 2;
        }

        /// <summary> 
        /// 求线直线之间的夹角
        /// </summary> 
        public static double GetTwoLineAngle(Line oSrcLine, Line oDesLine)
        {
            // Null lines give 0. Each line's direction is reduced to an angle in [0, π) that
            // ignores which way it runs, vertical lines giving π/2, and the result is destination
            // minus source. Example: a source along X (0) and a destination through (0,0),(1,1)
            // give π/4; a destination through (0,0),(1,-1) gives 3π/4.
            if (oSrcLine == null || oDesLine == null) return 0;

            XYZ pt1 = oSrcLine.GetEndPoint(0);
            XYZ pt2 = oSrcLine.GetEndPoint(1);
            XYZ pt3 = oDesLine.GetEndPoint(0);
            XYZ pt4 = oDesLine.GetEndPoint(1);

            double dSrcAngle = double.MinValue;
            double dDesAngle = double.MinValue;

            // The vertical test is relative: for X near 1000 it accepts differences up to about
            // 0.002.
            if (IsAlmostEqual(pt1.X, pt2.X, Eps))
            {
                dSrcAngle = Math.PI / 2;
            }
            else
            {
                dSrcAngle = Math.Atan((pt2.Y - pt1.Y) / (pt2.X - pt1.X));
                if (dSrcAngle < 0)
                {
                    dSrcAngle += Math.PI; //修正->真实坐标系向量方程
                }
                if (dSrcAngle > Math.PI)
                {
                    dSrcAngle -= Math.PI;
                }
                //修正->墙体技术平面，在绘制不同平面时，由于数据原因，会出现上下基本平行接近180度夹角情况，但都是朝上绘制的，本应判定为0度
                if (Math.Abs(dSrcAngle - Math.PI) < UpAndDownFaceCompare)
                {
                    // After the shift, only a tiny negative slope lands just below π; it is taken
                    // as 0, like a flat line.
                    dSrcAngle = 0;
                }
            }

            if (IsAlmostEqual(pt3.X, pt4.X, Eps))
            {
                dDesAngle = Math.PI / 2;
            }
            else
            {
                dDesAngle = Math.Atan((pt4.Y - pt3.Y) / (pt4.X - pt3.X));
                if (dDesAngle < 0)
                {
                    dDesAngle += Math.PI;
                }
                if (dDesAngle > Math.PI)
                {
                    dDesAngle -= Math.PI;
                }
                if (Math.Abs(dDesAngle - Math.PI) < UpAndDownFaceCompare)
                {
                    dDesAngle = 0;
                }
            }
            double dAngle = dDesAngle - dSrcAngle;
            return dAngle;
        }

        /// <summary> 
        /// 求线的旋转角（返回的是弧度）
        /// </summary> 
        public static double GetLineRotationAngle(Line oLine)
        {
            // Same reduction as GetTwoLineAngle without the near-π adjustment, so a tiny negative
            // slope returns just under π.
            if (oLine == null) return 0;

            XYZ pt1 = oLine.GetEndPoint(0);
            XYZ pt2 = oLine.GetEndPoint(1);

            double dAngle = double.MinValue;

            if (IsAlmostEqual(pt1.X, pt2.X, Eps))
            {
                dAngle = Math.PI / 2;
            }
            else
            {
                dAngle = Math.Atan((pt2.Y - pt1.Y) / (pt2.X - pt1.X));
                if (dAngle < 0)
                {
                    dAngle += Math.PI; //修正->真实坐标系向量方程
                }
                if (dAngle > Math.PI)
                {
                    dAngle -= Math.PI;
                }
            }
            return dAngle;
        }

        /// <summary> 
        /// 两个数是否几乎相等 
        /// </summary> 
        /// <param name="d1">数值1</param>
        /// <param name="d2">数值2</param>
        /// <param name="dEps">精度</param>
        public static bool IsAlmostEqual(double d1, double d2, double dEps = 1E-6)
        {
            // Example: 1000 and 1000.001 are equal (limit 0.002), but 0 and 0.00001 are not: their
            // sum is too large for the shortcut and the relative limit is 1e-11.
            double dlen = Math.Abs(d1) + Math.Abs(d2);
            if (dlen < dEps) //特殊情况接近与0
            {
                return true;
            }
            return Math.Abs(d1 - d2) <= dlen * dEps;
        }

        /// <summary> 
        /// 数值是否几乎为0 
        /// </summary> 
        /// <param name="dd">数值</param>
        public static bool IsAlmostZero(double dd)
        {
            return Math.Abs(dd) <= Eps;
        }

        /// <summary> 
        /// 第一个数是否大于第二个数 
        /// </summary> 
        /// <param name="d1">数值1</param>
        /// <param name="d2">数值2</param>
        public static bool IsGreater(double d1, double d2)
        {
            return (d1 - d2) > Eps;
        }

        /// <summary> 
        /// 第一个数是否大于等于第二个数 
        /// </summary> 
        /// <param name="d1">数值1</param>
        /// <param name="d2">数值2</param>
        public static bool IsGraterAndEqual(double d1, double d2)
        {
            // The equality part is relative, so IsGraterAndEqual(1000, 1000.001) is true although
            // d1 is smaller by more than Eps.
            return (IsGreater(d1, d2) || IsAlmostEqual(d1, d2, Eps));
        }

        /// <summary> 
        /// 第一个数是否小于第二个数 
        /// </summary> 
        /// <param name="d1">数值1</param>
        /// <param name="d2">数值2</param>
        public static bool IsLess(double d1, double d2)
        {
            return (d2 - d1) > Eps;
        }

        /// <summary> 
        /// 第一个数是否小于等于第二个数 
        /// </summary> 
        /// <param name="d1">数值1</param>
        /// <param name="d2">数值2</param>
        public static bool IsLessAndEqual(double d1, double d2)
        {
            return (IsLess(d1, d2) || IsAlmostEqual(d1, d2, Eps));
        }

        /// <summary> 
        /// 比较 
        /// </summary> 
        /// <param name="a">数值1</param>
        /// <param name="b">数值2</param>
        public static int CompareValue(double a, double b)
        {
            // Differences under Eps return 0: CompareValue(1, 1.0000005) is 0 and CompareValue(1,
            // 1.00001) is -1.
            if (a < b)
            {
                if ((b - a) < Eps) return 0;
                else return -1;
            }
            else
            {
                if ((a - b) < Eps) return 0;
                else return 1;
            }
        }

        /// <summary> 
        /// 取3位精度的值
        /// </summary> 
        public static double GetLessPrecisionValue(double value)
        {
            // Math.Round's default rounds ties to even; 1.23456 becomes 1.235.
            return System.Math.Round(value, 3);  //3位精度
        }

        public static double GetPrecisionValue(double value)
        {
            return System.Math.Round(value, 8);
        }

    }//MathUtil class end
}
