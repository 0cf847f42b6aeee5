// Stand-in for the HPGL2 / PCL3 renderer analyzerShell.exe: it renders nothing, and writes one blank
// page of the thumbnail's size, NAME_0_0.tif, into the output folder.
// analyzerShell --thumbnail=WxH --thumbnail-format=TIFF --output-dir=DIR FILE
namespace AnalyzerShell
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    public static class Program
    {
        public static int Main(string[] args)
        {
            int width = 1500;
            int height = 1500;
            string outputDir = ".";
            string file = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("--thumbnail=", StringComparison.Ordinal))
                {
                    string[] size = arg.Substring("--thumbnail=".Length).Split('x');
                    width = int.Parse(size[0]);
                    height = int.Parse(size[1]);
                }
                else if (arg.StartsWith("--output-dir=", StringComparison.Ordinal))
                {
                    outputDir = arg.Substring("--output-dir=".Length);
                }
                else if (!arg.StartsWith("--", StringComparison.Ordinal))
                {
                    file = arg;
                }
            }

            if (file == null || !File.Exists(file))
            {
                Console.Error.WriteLine("analyzerShell: no such file: " + file);
                return 2;
            }

            using (var page = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(page))
                {
                    graphics.Clear(Color.White);
                }

                page.Save(Path.Combine(outputDir, Path.GetFileNameWithoutExtension(file) + "_0_0.tif"), ImageFormat.Tiff);
            }

            return 0;
        }
    }
}
