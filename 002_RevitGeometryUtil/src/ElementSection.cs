/*
 * Describes a cross-section by its type, a stored integer width and height, and a Boundary2D for
 * arbitrary shapes. GetSectionWidth and GetSectionHeight choose by SectionType: rectangles and
 * circles use the stored integers, while polygon sections measure the boundary's X or Y extent and
 * round it to an integer.
 */
using System;
using Autodesk.Revit.DB;

namespace RevitGeometryUtil
{
    /// <summary>
    /// 表示一个截面.
    /// </summary>
    public class ElementSection
    {
        /// <summary>
        /// 断面边界.
        /// </summary>
        protected Boundary2D m_boundary = new Boundary2D();

        /// <summary>
        /// 断面类型.
        /// </summary>
        protected SectionType m_type;

        //断面宽度.
        private int m_nWidth;
        
        //断面高度.
        private int m_nHeight;


        public ElementSection Clone()
        {
            return null;
        }

        /// <summary>
        ///获取断面边界域.
        /// </summary>
        public Boundary2D ConstBoundary()
        {
            return this.m_boundary;
        }
        /// <summary>
        /// Both accessors return the section's own Boundary2D instance, so loops added through them
        /// change this section.
        /// </summary>
        public Boundary2D Boundary { get { return this.m_boundary; } }

        /// <summary>
        ///获取当前的断面类型.
        /// </summary>
        public SectionType GetSectionType()
        {
            return this.m_type;
        }

        /// <summary>
        /// 设置当前的断面类型.
        /// </summary>
        public void SetSectionType(SectionType nType)
        {
            this.m_type = nType;
        }

        /// <summary>
        /// 设置断面的宽
        /// </summary>
        public void SetWidth(int nWidth)
        {
            this.m_nWidth = nWidth;
        }

        /// <summary>
        /// 设置当前断面的高
        /// </summary>
        public void SetHeight(int nHeight)
        {
            this.m_nHeight = nHeight;
        }

        /// <summary>
        /// 获取断面的宽
        /// </summary>
        public int GetWidth()
        {
            return this.m_nWidth;
        }

        /// <summary>
        /// 获取断面的高
        /// </summary>
        public int GetHeight()
        {
            return this.m_nHeight;
        }

        /// <summary>
        /// 根据当前的断面类型获取真实的比如矩形断面的宽,圆形断面的直径以及arbitrary断面的宽等.
        /// </summary>
        public int GetSectionWidth()
        {
            // CstRect and CstCircle both use the stored width; any type other than the three
            // listed returns -1.
            switch(GetSectionType())
            {
                case SectionType.CstRect:
                case SectionType.CstCircle:
                    return GetWidth();
                case SectionType.CstPoly:
                    double dMax = 0;
                    double dMin = 0;
                    // Math.Round with zero digits rounds halves to the even neighbour, so an
                    // extent of 2.5 gives 2 and 3.5 gives 4.
                    return (int)Math.Round(m_boundary.GetWidth(dMin, dMax),0);
            }

            return -1;
        }

        /// <summary>
        /// 根据当前的断面类型获取真实的比如矩形断面的宽,圆形断面的直径以及arbitrary断面的宽等.
        /// </summary>
        public int GetSectionHeight()
        {
            switch (GetSectionType())
            {
                case SectionType.CstRect:
                    return GetHeight();
                // A circle's height is its stored width, so both dimensions match.
                case SectionType.CstCircle:
                    return  GetWidth();
                case SectionType.CstPoly:
                    double dMax = 0;
                    double dMin = 0;
                    return (int)Math.Round(m_boundary.GetHeight(dMin, dMax),0);
            }

            return -1;
        }
    }
}
