/*
 * Runs CommonHelper's helpers for page files, images, printer rolls and preview page lists against
 * real files in a TempFolder and a local PrinterServer. The field initializer maps a fresh
 * TestLogger into the static ServiceLocator. xUnit builds a new instance for each test, so every
 * test starts with an empty error list, and error paths are checked by counting that list. The
 * collection attribute groups this class with the others that share the locator, so xUnit does not
 * run them in parallel.
 */
namespace HostPreviewApp.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using Com.Hp.Ipg.Lfp.HostIO;
    using HostPreviewApp.AppLibrary;
    using HostPreviewApp.VM;
    using Xunit;

    [Collection("ServiceLocator")]
    public class CommonHelperTests
    {
        private readonly TestLogger m_logger = TestLogger.Install();

        [Fact]
        public void PageNumberIsReadFromTheFileName()
        {
            // The expected numbers show that the page is the part just before the last underscore.
            // job_name_0_0 gives 0, not a part of the name itself, and a part that is not a number
            // gives -1.
            Assert.Equal(12, CommonHelper.GetNumPage("salida_12_0.jpg", ".jpg"));
            Assert.Equal(0, CommonHelper.GetNumPage("job_name_0_0.tif", ".tif"));
            Assert.Equal(-1, CommonHelper.GetNumPage("salida_x_0.jpg", ".jpg"));
        }

        [Fact]
        public void NewestMatchingFileIsFound()
        {
            using (var folder = new TempFolder())
            {
                // An empty folder is expected to give null rather than throw.
                Assert.Null(CommonHelper.GetRecentFileName(folder.Path, "*.SPL"));

                folder.Touch("old.SPL", new DateTime(2020, 1, 1));
                string newest = folder.Touch("new.SPL", new DateTime(2021, 1, 1));
                // The .tmp file is the newest of all but does not match the pattern. So the answer
                // must be new.SPL, not simply the newest file in the folder.
                folder.Touch("newer.tmp", new DateTime(2022, 1, 1));

                Assert.Equal(newest, CommonHelper.GetRecentFileName(folder.Path, "*.SPL"));
            }
        }

        /// <summary>
        /// The page is 20 by 30 with black in columns 5 to 9 and rows 10 to 19. At 0 degrees rows 0
        /// to 9 and 20 to 29 go, leaving 20 by 10 with black at (5, 0). At 90 degrees columns 0 to
        /// 4 and 10 to 19 go, leaving 5 by 30 with black at (0, 10).
        /// </summary>
        [Theory]
        [InlineData(0, 20, 10, 5, 0)]
        [InlineData(90, 5, 30, 0, 10)]
        public void BlankTopAndBottomAreCropped(int rotation, int expectedWidth, int expectedHeight, int contentX, int contentY)
        {
            using (var folder = new TempFolder())
            {
                string page = Path.Combine(folder.Path, "page_1_0.tif");
                using (var bitmap = new Bitmap(20, 30))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    // Content in rows 10 to 19 and columns 5 to 9: at 90 degrees the page's top runs along x.
                    graphics.FillRectangle(Brushes.Black, 5, 10, 5, 10);
                    bitmap.Save(page, ImageFormat.Tiff);
                }

                // The helper is expected to rewrite the image at the same path, since the result
                // is read back from it.
                CommonHelper.CropImagesWithRemoveTopBottomBlankAreas(page, rotation);

                // A Bitmap built from a file holds that file open until disposed, so it is
                // disposed before TempFolder deletes the folder.
                using (var cropped = new Bitmap(page))
                {
                    Assert.Equal(new Size(expectedWidth, expectedHeight), cropped.Size);
                    Assert.Equal(Color.Black.ToArgb(), cropped.GetPixel(contentX, contentY).ToArgb());
                }
            }
        }

        [Fact]
        public void WhitePageIsKeptWhole()
        {
            using (var folder = new TempFolder())
            {
                string page = Path.Combine(folder.Path, "page_1_0.tif");
                using (var bitmap = new Bitmap(20, 30))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    bitmap.Save(page, ImageFormat.Tiff);
                }

                CommonHelper.CropImagesWithRemoveTopBottomBlankAreas(page, 0);

                using (var cropped = new Bitmap(page))
                {
                    // With no content row there is nothing to crop to, and the page is expected to
                    // keep its full size rather than shrink to nothing.
                    Assert.Equal(new Size(20, 30), cropped.Size);
                }
            }
        }

        [Fact]
        public void UnreadableImageIsLeftAndLogged()
        {
            using (var folder = new TempFolder())
            {
                // Touch writes the file's name as text, so this .tif is not an image. The test
                // expects that text left untouched and exactly one error logged.
                string page = folder.Touch("page_1_0.tif", DateTime.Now);

                CommonHelper.CropImagesWithRemoveTopBottomBlankAreas(page, 0);

                Assert.Equal("page_1_0.tif", File.ReadAllText(page));
                Assert.Single(m_logger.Errors);
            }
        }

        [Fact]
        public void WidestLoadedRollIsFound()
        {
            // The server answers only the path named after the protocol, with one width a line.
            // The largest of the three is expected.
            var answers = new Dictionary<string, string> { { "LEDMCapPrinter", "609600\n1117600\n914400\n" } };
            using (var printer = new PrinterServer(answers))
            {
                MediaPathStatus widest = CommonHelper.GetMediaLoadedWithMaximumWidth(printer.Address, "LEDMCapPrinter");

                Assert.Equal(1117600, widest.MediaWidth);
            }
        }

        [Fact]
        public void NoRollWithoutHostProtocolOrAnswer()
        {
            var answers = new Dictionary<string, string> { { "LEDMCapPrinter", "609600\n" } };
            using (var printer = new PrinterServer(answers))
            {
                Assert.Null(CommonHelper.GetMediaLoadedWithMaximumWidth(null, "LEDMCapPrinter"));
                Assert.Null(CommonHelper.GetMediaLoadedWithMaximumWidth(printer.Address, string.Empty));
                // A null address and an empty protocol are each expected to log one error. The
                // next two calls are checked only for null: one asks for a path the server answers
                // with 404, the other a port nobody listens on.
                Assert.Equal(2, m_logger.Errors.Count);

                Assert.Null(CommonHelper.GetMediaLoadedWithMaximumWidth(printer.Address, "SNMPCapPrinter"));
                Assert.Null(CommonHelper.GetMediaLoadedWithMaximumWidth("127.0.0.1:" + PrinterServer.FreePort(), "LEDMCapPrinter"));
            }
        }

        [Theory]
        // The printer makes the copies: every file is a page.
        [InlineData(new[] { 0, 1, 2 }, 0, false, true, false, 2, 0, eDriverType.V4, new[] { 0, 1, 2 }, "1")]
        // Uncollated copies in the file: the first copy of each page.
        [InlineData(new[] { 0, 1, 2, 3 }, 0, true, false, false, 1, 2, eDriverType.V4, new[] { 0, 2 }, "2")]
        // Collated copies in the file: the pages of the first copy.
        [InlineData(new[] { 0, 1, 2, 3 }, 0, true, false, true, 1, 2, eDriverType.V4, new[] { 0, 1 }, "2")]
        // Ghostscript numbers from 1 and, for a V3 driver, starts at the copy count.
        [InlineData(new[] { 1, 2, 3, 4 }, 1, true, false, true, 2, 2, eDriverType.V3, new[] { 2, 4 }, "2")]
        public void PagesAreListedInPreviewOrder(int[] files, int initialNumPage, bool excludeCopies, bool copiesDoneByPrinter, bool collate,
                                                 int numberOfCopies, int numberOfPages, eDriverType driverType, int[] expected, string expectedCopies)
        {
            using (var folder = new TempFolder())
            {
                // Files are written from the highest number down, so the ascending order that is
                // expected can't come from the order of writing.
                foreach (int file in files.Reverse())
                {
                    folder.Touch("salida_" + file + "_0.jpg", DateTime.Now);
                }

                PreviewVM prev = NewPreview();
                prev.CopiesDoneByPrinter = copiesDoneByPrinter;
                prev.CollateBool = collate;
                // PageCopies starts at 1 so the assertion shows whether the helper changed it. The
                // printer-copies case expects it left at 1, and the other cases expect 2.
                prev.PageCopies = "1";

                // The ninth argument is true only for the V3 driver, which here means only the
                // last case.
                CommonHelper.UpdateImagesList(prev, folder.Path, ".jpg", initialNumPage, excludeCopies, numberOfCopies, numberOfPages, driverType == eDriverType.V3, driverType);

                Assert.Equal(expected.Select(n => Path.Combine(folder.Path, "salida_" + n + "_0.jpg")), prev.Images);
                Assert.Equal(expectedCopies, prev.PageCopies);
            }
        }

        [Fact]
        public void PageCountThatDoesNotDivideTheFilesListsNothing()
        {
            using (var folder = new TempFolder())
            {
                for (int file = 0; file < 3; file++)
                {
                    folder.Touch("salida_" + file + "_0.jpg", DateTime.Now);
                }

                PreviewVM prev = NewPreview();

                // Three files with two pages a copy don't split evenly, so the list is expected to
                // stay empty and one error to be logged.
                CommonHelper.UpdateImagesList(prev, folder.Path, ".jpg", 0, false, 1, 2, false, eDriverType.V4);

                Assert.Empty(prev.Images);
                Assert.Single(m_logger.Errors);
            }
        }

        /// <summary>
        /// GetUninitializedObject runs no constructor and no field initializer, so every field
        /// starts at null, zero or false. Images is the only field set here, so callers must set
        /// anything else the method under test reads.
        /// </summary>
        internal static PreviewVM NewPreview()
        {
            // PreviewVM's constructor builds a PreviewItemVM, which holds a BitmapSource that Mono can't load.
            var prev = (PreviewVM)FormatterServices.GetUninitializedObject(typeof(PreviewVM));
            prev.Images = new List<string>();
            return prev;
        }
    }
}
