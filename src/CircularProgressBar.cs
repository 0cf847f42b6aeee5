namespace HostPreviewApp
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// A busy indicator: an arc that turns until the control is hidden.
    /// </summary>
    public class CircularProgressBar : FrameworkElement
    {
        private const double Diameter = 48;

        public CircularProgressBar()
        {
            Width = Diameter;
            Height = Diameter;
            var rotation = new RotateTransform(0, Diameter / 2, Diameter / 2);
            RenderTransform = rotation;
            rotation.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever });
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            const double radius = Diameter / 2 - 4;
            var center = new Point(Diameter / 2, Diameter / 2);
            var figure = new PathFigure { StartPoint = new Point(center.X, center.Y - radius) };
            figure.Segments.Add(new ArcSegment(new Point(center.X + radius, center.Y), new Size(radius, radius), 0, false, SweepDirection.Clockwise, true));
            var arc = new PathGeometry();
            arc.Figures.Add(figure);
            drawingContext.DrawEllipse(null, new Pen(Brushes.LightGray, 6), center, radius, radius);
            drawingContext.DrawGeometry(null, new Pen(Brushes.SteelBlue, 6), arc);
        }
    }
}
