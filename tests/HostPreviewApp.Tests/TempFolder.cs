/*
 * Gives each test its own folder under the system temp path, named by a new GUID, and deletes it
 * with everything in it on Dispose.
 */
namespace HostPreviewApp.Tests
{
    using System;
    using System.IO;

    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string Touch(string name, DateTime lastWrite)
        {
            string file = System.IO.Path.Combine(Path, name);
            // The file's name is written as its content so tests can tell files apart by what they
            // hold.
            File.WriteAllText(file, name);
            File.SetLastWriteTime(file, lastWrite);
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
