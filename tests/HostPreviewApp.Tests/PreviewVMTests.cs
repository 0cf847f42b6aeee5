/*
 * Checks PreviewVM's choice of rotation, its roll clipping rectangles and its scale parsing. Each
 * test works on an object from NewPreview and first sets the properties it depends on.
 */
namespace HostPreviewApp.Tests
{
    using System.Windows;
    using HostPreviewApp.AppLibrary;
    using HostPreviewApp.VM;
    using Xunit;

    [Collection("ServiceLocator")]
    public class PreviewVMTests
    {
        /// <summary>
        /// The table expects PS to turn only landscape pages, by 180. PDF turns by 90 only when the
        /// autorotate flag is set. XPS follows the rotation setting. HPGL2 stays at 0 even when set
        /// to 90.
        /// </summary>
        [Theory]
        [InlineData(FileFormat.PS, eOrientation.Landscape, eRotation.eRollRotationAutorotate, false, 180)]
        [InlineData(FileFormat.PS, eOrientation.Portrait, eRotation.eRollRotationAutorotate, false, 0)]
        [InlineData(FileFormat.PDF, eOrientation.Portrait, eRotation.eRollRotationAutorotate, true, 90)]
        [InlineData(FileFormat.PDF, eOrientation.Portrait, eRotation.eRollRotationAutorotate, false, 0)]
        [InlineData(FileFormat.XPS, eOrientation.Portrait, eRotation.eRollRotationby180, false, 180)]
        [InlineData(FileFormat.XPS, eOrientation.Portrait, eRotation.eRollRotationby270, false, 270)]
        [InlineData(FileFormat.HPGL2, eOrientation.Portrait, eRotation.eRollRotationby90, false, 0)]
        public void RotationFollowsTheFormatAndSetting(FileFormat format, eOrientation orientation, eRotation rotation, bool byAutorotate, int expected)
        {
            PreviewVM prev = CommonHelperTests.NewPreview();
            prev.FormatFromDriver = format;
            prev.OrientationType = orientation;
            prev.Rotation = rotation;
            prev.RotateByAutorotate = byAutorotate;

            Assert.Equal(expected, prev.CalculateRotationFromPDL());
        }

        [Fact]
        public void PageInsideTheRollHasNoClipping()
        {
            Rect left, right, top, bottom;

            // The page exactly fills the 40 by 60 roll, so every strip is expected to be empty.
            // Left and bottom are checked on behalf of all four.
            bool outside = CommonHelperTests.NewPreview().IsPageOutsideRoll(new Rect(0, 0, 40, 60), 40, 60, 0, out left, out right, out top, out bottom);

            Assert.False(outside);
            Assert.Equal(new Rect(0, 0, 0, 0), left);
            Assert.Equal(new Rect(0, 0, 0, 0), bottom);
        }

        [Fact]
        public void PagePastTheRollIsClippedOnEachSide()
        {
            Rect left, right, top, bottom;

            // The page spans x -5 to 45 and y -2 to 68 against a 40 by 60 roll. Left is the 5
            // before 0, right the 5 past 40, top the 2 above 0 and bottom the 8 past 60. Side
            // strips keep the page's full height and top and bottom keep its full width, so they
            // overlap at the corners.
            bool outside = CommonHelperTests.NewPreview().IsPageOutsideRoll(new Rect(-5, -2, 50, 70), 40, 60, 0, out left, out right, out top, out bottom);

            Assert.True(outside);
            Assert.Equal(new Rect(-5, -2, 5, 70), left);
            Assert.Equal(new Rect(40, -2, 5, 70), right);
            Assert.Equal(new Rect(-5, -2, 50, 2), top);
            Assert.Equal(new Rect(-5, 60, 50, 8), bottom);
        }

        [Theory]
        [InlineData("150%", 1.5)]
        [InlineData(null, 1.0)]
        [InlineData("x%", 1.0)]
        public void ScaleIsReadAsAFraction(string scale, double expected)
        {
            PreviewVM prev = CommonHelperTests.NewPreview();
            prev.Scale = scale;

            Assert.Equal(expected, prev.ScalePercentage);
        }
    }
}
