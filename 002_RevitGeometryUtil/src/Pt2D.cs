/*
 * Mutable 2D point or vector with length, in-place normalization and in-place rotation.
 */
using System;

namespace RevitGeometryUtil
{
    public class Pt2D
    {
        private double x = 0.0;
        private double y = 0.0;
        public Pt2D()
        {
        }
        public Pt2D(double dX, double dY)
        {
            x = dX;
            y = dY;
        }
        //成员属性X
        public double X
        {
            get { return x; }
            set { x = value; }
        }

        //成员属性Y
        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public double Length()
        {
            return Math.Sqrt(x * x + y * y);
        }

        public void NormalSelf()
        {
            double dist = Length();
            // A length within Eps yields (0,0) instead of a division.
            if (MathUtil.IsAlmostZero(dist))
            {
                x = y = 0;
            }
            else
            {
                x /= dist;
                y /= dist;
            }
        }


        //顺时针旋转
        public void RotateSelf(double angel)  //弧度
        {
            double sinval = Math.Sin(angel);
            double cosval = Math.Cos(angel);

            // The old x is held in a so y uses the unrotated value. Example: (1,0) rotated by π/2
            // becomes (0,1).
            double a = x * cosval - y * sinval;
            y = x * sinval + y * cosval;
            x = a;
        }
    }
}
