/*
 * Table-driven checks of BoundingBox fitting, PreviewHelper's color and matrix helpers, and the
 * WeakEventHandler and RelayCommand types, each with small known inputs.
 */
namespace HostPreviewApp.Tests
{
    using System;
    using System.Windows.Media;
    using HostPreviewApp.AppLibrary;
    using Xunit;

    [Collection("ServiceLocator")]
    public class ToolboxTests
    {
        /// <summary>
        /// The expected boxes scale by the smaller of the two ratios. Fitting 400 by 300 into 200
        /// by 100 uses 100/300, giving 133.33 by 100. Fitting 400 by 100 uses 200/400, giving 200
        /// by 50.
        /// </summary>
        [Theory]
        [InlineData(400f, 300f, 200f, 100f, 133.33f, 100f)]
        [InlineData(400f, 100f, 200f, 100f, 200f, 50f)]
        [InlineData(400f, 200f, 200f, 100f, 200f, 100f)]
        [InlineData(400f, 300f, 100f, 100f, 100f, 75f)]
        [InlineData(100f, 100f, 200f, 50f, 50f, 50f)]
        public void BoundingBoxFitsInsideKeepingItsRatio(float width, float height, float maxWidth, float maxHeight, float expectedWidth, float expectedHeight)
        {
            BoundingBox fitted = new BoundingBox(width, height).Calculate(maxWidth, maxHeight);

            // Compared to two decimal places, because 133.33 is a rounded expectation.
            Assert.Equal(expectedWidth, fitted.Width, 2);
            Assert.Equal(expectedHeight, fitted.Height, 2);
        }

        /// <summary>
        /// Gray mode turns white into FEFEFE. Black and white keeps only pure white and sends
        /// FEFEFE to black. Color mode leaves the value alone unless the blueprint flag is set,
        /// which turns white into C2DEFA.
        /// </summary>
        [Theory]
        [InlineData(0xFFFFFF, eColorMode.GrayAndBlack, false, 0xFEFEFE)]
        [InlineData(0x0000FF, eColorMode.FullSetInk, false, 0x121212)]
        [InlineData(0xFFFFFF, eColorMode.BlackAndWhite, false, 0xFFFFFF)]
        [InlineData(0xFEFEFE, eColorMode.BlackAndWhite, false, 0x000000)]
        [InlineData(0x123456, eColorMode.Color, false, 0x123456)]
        [InlineData(0xFFFFFF, eColorMode.Color, true, 0xC2DEFA)]
        public void ColorIsTransformedToTheColorMode(int color, eColorMode mode, bool isBlueprint, int expected)
        {
            // Maps a logger so the helper has one, whichever test last set the shared locator.
            TestLogger.Install();

            Tuple<int, eColorMode> result = PreviewHelper.TransformColorToColorMode(color, (int)mode, isBlueprint, false);

            Assert.Equal(expected, result.Item1);
            Assert.Equal(mode, result.Item2);
        }

        [Fact]
        public void UndefinedColorModeKeepsTheColorAndLogs()
        {
            TestLogger logger = TestLogger.Install();

            // A mode number the helper does not handle is expected to keep the color, report Color
            // and log one error.
            Tuple<int, eColorMode> result = PreviewHelper.TransformColorToColorMode(0x123456, 42, false, false);

            Assert.Equal(0x123456, result.Item1);
            Assert.Equal(eColorMode.Color, result.Item2);
            Assert.Single(logger.Errors);
        }

        [Fact]
        public void MatrixKeepsItsLargerDiagonalAndOffsets()
        {
            // Matrix takes M11, M12, M21, M22 and then the offsets. In the first matrix the
            // diagonal 0.999 outweighs 0.03, so the off-diagonal is zeroed. In the second, 1 and
            // -1 outweigh 0.03, so the diagonal is zeroed and a clean quarter turn is left. The
            // offsets 5 and 7 stay as they are.
            Matrix nearlyIdentity = PreviewHelper.MakeMatrixOrthogonal(new Matrix(0.999, 0.03, -0.03, 0.999, 5, 7));
            Matrix nearlyQuarterTurn = PreviewHelper.MakeMatrixOrthogonal(new Matrix(0.03, 1, -1, 0.03, 5, 7));

            Assert.Equal(new Matrix(0.999, 0, 0, 0.999, 5, 7), nearlyIdentity);
            Assert.Equal(new Matrix(0, 1, -1, 0, 5, 7), nearlyQuarterTurn);
            Assert.True(PreviewHelper.IsOrthogonal(nearlyQuarterTurn));
        }

        [Fact]
        public void WeakEventReachesItsHandlerUntilRemoved()
        {
            var weakEvent = new WeakEventHandler<EventArgs>();
            var listener = new Listener();
            weakEvent.WeakHandler += listener.OnEvent;

            weakEvent.Invoke(this, EventArgs.Empty);
            weakEvent.WeakHandler -= listener.OnEvent;
            // After removal the second Invoke is expected to reach no handler, so Calls stays at
            // 1, and the sender reaches the handler unchanged.
            weakEvent.Invoke(this, EventArgs.Empty);

            Assert.Equal(1, listener.Calls);
            Assert.Same(this, listener.LastSender);
        }

        [Fact]
        public void RelayCommandRunsItsActionWhenAllowed()
        {
            object received = null;
            // Built without a predicate, this command is expected to allow execution; the second
            // command's predicate always refuses.
            var always = new RelayCommand(p => received = p);
            var never = new RelayCommand(p => { }, p => false);

            always.Execute("Next");

            Assert.Equal("Next", received);
            Assert.True(always.CanExecute(null));
            Assert.False(never.CanExecute(null));
        }

        private class Listener
        {
            public int Calls { get; private set; }

            public object LastSender { get; private set; }

            public void OnEvent(object sender, EventArgs e)
            {
                Calls++;
                LastSender = sender;
            }
        }
    }
}
