namespace RevitGeometryUtil
{
    /// <summary> 
    /// 截面类构件 
    /// </summary> 
    public class TransformSection : ElementSection
    {
        private HorAlignType hat;//水平定位
        private VertAlignType vat;//竖直定位
        private double otherOffset;//垂直方向偏移值
        private double angle;//旋转角（弧度）

        /// <summary>
        /// Copies only the shape data of the current section type: rectangles get width, height
        /// and boundary, circles only width, polygons only boundary. The boundary is assigned, not
        /// rebuilt. Angle and both alignments are always copied.
        /// </summary>
        public TransformSection Clone()
        {
            TransformSection cloned = new TransformSection();
            cloned.SetSectionType(GetSectionType());
            switch (cloned.GetSectionType())
            {
                case SectionType.CstRect:
                    cloned.SetWidth(GetWidth());
                    cloned.SetHeight(GetHeight());
                    cloned.m_boundary = m_boundary;
                    break;
                case SectionType.CstCircle:
                    cloned.SetWidth(GetWidth());
                    break;
                case SectionType.CstPoly:
                    cloned.m_boundary = m_boundary;
                    break;
            }
            cloned.SetAngle(angle);
            cloned.SetHorAlignType(hat);
            cloned.SetVertAlignType(vat);
            // The offset is copied only for VAtOther. Otherwise the clone keeps its initial value.
            if (cloned.GetVertAlignType() == VertAlignType.VAtOther) cloned.SetOtherOffset(otherOffset);
            return cloned;
        }

        /// <summary> 
        /// 设置水平定位方式 
        /// </summary> 
        /// <param name="at">水平定位方式</param>
        public void SetHorAlignType(HorAlignType at)
        {
            hat = at;
        }

        /// <summary> 
        /// 设置垂直定位方式 
        /// </summary>
        /// <param name="at">垂直定位方式</param>
        public void SetVertAlignType(VertAlignType at)
        {
            vat = at;
        }

        /// <summary> 
        /// 设置旋转角（弧度） 
        /// </summary> 
        /// <param name="dAngle">旋转角（弧度）</param>
        public void SetAngle(double dAngle)
        {
            // Stored as given, in radians, with no range check.
            angle = dAngle;
        }

        /// <summary> 
        /// 设置垂直方向的偏移量 
        /// </summary> 
        /// <param name="dOffset">垂直方向的偏移量</param>
        public void SetOtherOffset(double dOffset)
        {
            otherOffset = dOffset;
        }

        /// <summary> 
        /// 获取旋转角（弧度） 
        /// </summary> 
        /// <returns>旋转角（弧度）</returns>
        public double GetAngle()
        {
            return (angle);
        }

        /// <summary> 
        /// 获取垂直方向的偏移量 
        /// </summary> 
        /// <returns>垂直方向的偏移量</returns>
        public double GetOtherOffset()
        {
            return (otherOffset);
        }

        /// <summary> 
        /// 获取水平定位方式 
        /// </summary> 
        /// <returns>水平定位方式</returns>
        public HorAlignType GetHorAlignType()
        {
            return (hat);
        }

        /// <summary> 
        /// 获取垂直定位方式 
        /// </summary> 
        /// <returns>垂直定位方式</returns>
        public VertAlignType GetVertAlignType()
        {
            return (vat);
        }
    }//TransformSection class end
}
