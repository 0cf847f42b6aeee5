/*
 * Checks DesktopFileManager's IFile on disk in two cases: a file created in a folder the test
 * never made, and a missing file asked for without create.
 */
namespace HostPreviewApp.Tests
{
    using System.IO;
    using HostPreviewApp.AppLibrary.FileHelper;
    using IXVEVO.PrintPreview.Services.File;
    using Xunit;

    [Collection("ServiceLocator")]
    public class DesktopFileTests
    {
        [Fact]
        public void CreatedFileIsAppendedAndRead()
        {
            using (var folder = new TempFolder())
            {
                string logs = Path.Combine(folder.Path, "Logs");
                // The test never creates Logs, so passing create as true is expected to make the
                // folder as well as the file.
                IFile file = new DesktopFileManager().GetIFile(logs, "1.txt", true);

                Assert.Equal(string.Empty, file.ReadToEnd());
                file.Append("first\n");
                file.Append("second\n");

                Assert.Equal("first\nsecond\n", File.ReadAllText(Path.Combine(logs, "1.txt")));
                // ReadAllLines is expected to drop the line breaks that Append wrote.
                Assert.Equal(new[] { "first", "second" }, file.ReadAllLines());
            }
        }

        [Fact]
        public void MissingFileIsNotCreatedWhenNotAsked()
        {
            TestLogger logger = TestLogger.Install();
            using (var folder = new TempFolder())
            {
                IFile file = new DesktopFileManager().GetIFile(folder.Path, "missing.txt", false);

                Assert.Single(logger.Errors);
                // The manager still returns an IFile after logging the error, and it is reading
                // that file that throws.
                Assert.Throws<FileNotFoundException>(() => file.ReadToEnd());
            }
        }
    }
}
