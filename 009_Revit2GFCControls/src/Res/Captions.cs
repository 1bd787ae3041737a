namespace Revit2GFCControls.Res
{
    /// <summary>
    /// The texts the part's windows share.
    /// </summary>
    public static class Captions
    {
        public const string OK = "确定";
        public const string Cancel = "取消";
        public const string Prompt = "提示";
    }
}
