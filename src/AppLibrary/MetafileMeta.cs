/*
 * Reads a metafile's size and its header's horizontal and vertical DPI, and turns them into a
 * BoundingBox scaled by DPI so that metafiles with different DPI can be compared.
 */
using System;
using System.Drawing.Imaging;

namespace HostPreviewApp.AppLibrary
{
    /// <summary>
    /// Wrapper class for accessing metafile bounding box and dpi
    /// </summary>
    public class MetafileMeta
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public float DpiX { get; private set; }
        public float DpiY { get; private set; }

        public MetafileMeta(Metafile file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            Width = file.Width;
            Height = file.Height;

            MetafileHeader metafileHeader = file.GetMetafileHeader();

            DpiX = metafileHeader.DpiX;
            DpiY = metafileHeader.DpiY;
        }

        /// <summary>
        /// Each side is divided by its own DPI, multiplied by scale and by 100, e.g. a width of 960
        /// at 96 DPI with scale 1 gives 1000, and scale 2 gives 2000.
        /// </summary>
        public BoundingBox GetBoundingBoxWithDpiCorrection(uint scale=1)
        {
            // the value "100" is arbitrary

            float loadWidth = (((float)Width * scale)/ (float)DpiX) * 100;
            float loadHeight = (((float)Height * scale)/ (float)DpiY) * 100;

            return new BoundingBox(loadWidth, loadHeight);
        }
    }
}
