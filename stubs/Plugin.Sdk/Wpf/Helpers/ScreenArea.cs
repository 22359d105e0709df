// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Wpf.Helpers
{
    /// <summary>A screen's work area in device-independent pixels (a plain type, so no WPF type shows in signatures).</summary>
    public sealed class ScreenArea
    {
        /// <summary>Constructor.</summary>
        public ScreenArea(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        /// <summary>Gets the left edge.</summary>
        public double Left { get; }

        /// <summary>Gets the top edge.</summary>
        public double Top { get; }

        /// <summary>Gets the width.</summary>
        public double Width { get; }

        /// <summary>Gets the height.</summary>
        public double Height { get; }
    }
}
