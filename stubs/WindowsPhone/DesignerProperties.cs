// Stand-in for the Windows Phone platform: the phone is no design tool.
namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}
