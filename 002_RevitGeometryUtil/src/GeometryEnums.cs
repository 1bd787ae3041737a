namespace RevitGeometryUtil
{
    /// <summary>
    /// 截面类型. CstNone (0) is what a default-constructed ElementSection holds: no type set.
    /// </summary>
    public enum SectionType
    {
        CstNone = 0,
        CstRect,
        CstCircle,
        CstPoly,
        CstOther
    }

    /// <summary>
    /// 水平定位方式
    /// </summary>
    public enum HorAlignType
    {
        HAtLeft,
        HAtCenter,
        HAtRight
    }

    /// <summary>
    /// 竖直定位方式; only VAtOther carries an offset (TransformSection.Clone).
    /// </summary>
    public enum VertAlignType
    {
        VAtTop,
        VAtCenter,
        VAtBottom,
        VAtOther
    }

    /// <summary>
    /// 族的实体创建方式
    /// </summary>
    public enum SolidType
    {
        OtherType,
        BlendType,
        ExtrusionType,
        SweepType,
        SweptBlendType,
        RevolutionType
    }

    /// <summary>
    /// Result of JudgeBox3D(tag, base): tag inside base, tag contains base, apart, or overlapping.
    /// </summary>
    public enum IntersectionType
    {
        Inside,
        Contains,
        Outside,
        Intersect
    }
}
