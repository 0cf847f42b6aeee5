// Stand-in for the GhostscriptSharp wrapper (stubs/GhostscriptSharp): what a conversion renders.
namespace GhostscriptSharp.Settings
{
    using System.Drawing;

    public enum GhostscriptDevices
    {
        jpeg
    }

    public class GhostscriptPages
    {
        /// <summary>
        /// Every page; otherwise the first page only.
        /// </summary>
        public bool AllPages { get; set; }
    }

    public class GhostscriptPageSize
    {
        /// <summary>
        /// The page size in millimetres; each page is fitted to it. Empty keeps the document's own.
        /// </summary>
        public Size Manual { get; set; }
    }
}

namespace GhostscriptSharp
{
    using System.Drawing;
    using GhostscriptSharp.Settings;

    public class GhostscriptSettings
    {
        public GhostscriptSettings()
        {
            Page = new GhostscriptPages();
            Size = new GhostscriptPageSize();
        }

        public GhostscriptPages Page { get; set; }

        public GhostscriptPageSize Size { get; set; }

        public GhostscriptDevices Device { get; set; }

        /// <summary>
        /// Dots per inch across and down.
        /// </summary>
        public Size Resolution { get; set; }
    }
}
