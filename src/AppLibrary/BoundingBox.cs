/*
 * Holds a width and height and makes new boxes from them, either by scaling both sides or by
 * fitting the box inside a maximum size while keeping its aspect ratio.
 */
using System;

namespace HostPreviewApp.AppLibrary
{
    /// <summary>
    /// Wrapper class for bounding box of metafile/scene
    /// </summary>
    public class BoundingBox
    {
        public float Width { get; private set; }
        public float Height { get; private set; }

        public BoundingBox(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public BoundingBox Scale(float scale)
        {
            return new BoundingBox(Width * scale, Height * scale);
        }

        public BoundingBox Calculate(float maxWidth, float maxHeight)
        {
            float originalRatio = Width / Height;
            float maxRatio = maxWidth / maxHeight;

            // Exact float comparison: when the two ratios match, the maximum size is returned as
            // is, e.g. 400x200 into 200x100 gives 200x100.
            if (originalRatio == maxRatio)
            {
                return new BoundingBox(maxWidth, maxHeight);
            }

            // clip width to max width
            if (maxRatio == 1)
            {
                // With a square limit, the longer side is scaled to maxWidth, e.g. 200x100 into
                // 100x100 scales by 0.5 to 100x50.
                float scale = maxWidth / Math.Max(Width, Height);
                return new BoundingBox(Width * scale, Height * scale);
            }

            // clip height to max height
            if (originalRatio == 1)
            {
                // A square source takes the smaller limit on both sides, e.g. 50x50 into 200x100
                // scales by 2 to 100x100.
                float scale = Math.Min(maxWidth, maxHeight) / Width;
                return new BoundingBox(Width * scale, Height * scale);
            }

            // Width is tried first; e.g. 400x300 into 200x100 gives a height of 150, which is too
            // tall, so the height fit gives about 133.3x100.
            float maximizedWithMaxWidth = maxWidth / Width * Height;
            if (maximizedWithMaxWidth <= maxHeight)
            {
                return new BoundingBox(maxWidth, maximizedWithMaxWidth);
            }

            return new BoundingBox(maxHeight / Height * Width, maxHeight);
        }
    }
}
