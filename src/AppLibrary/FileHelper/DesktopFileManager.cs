/*
 * Resolves a directory and file name to an IFile, first creating the directory and an empty file
 * when create is true. If the file is missing and create is false, it only logs an error and still
 * returns a DesktopFile, so later reads on that file fail.
 */
namespace HostPreviewApp.AppLibrary.FileHelper
{
    using IXVEVO.PrintPreview.Services;
    using IXVEVO.PrintPreview.Services.File;
    using System.IO;
    using IXVEVO.PrintPreview.Services.Log;

    public class DesktopFileManager : IFileManager
    {
        public IFile GetIFile(string path, string fileName, bool create)
        {
            var filePath = Path.Combine(path, fileName);
            if (!File.Exists(filePath))
            {
                if (create)
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    if (!File.Exists(filePath))
                    {
                        // The using block disposes the stream at once, which leaves an empty file
                        // on disk.
                        using (new FileStream(filePath, FileMode.Create)) { };
                    }
                }
                else
                {
                    ServiceLocator.GetService<ILogger>().WriteError("Error in creating the file: " + fileName);
                }
            }

            return new DesktopFile(path, fileName);
        }
    }
}
