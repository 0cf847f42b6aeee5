// Stand-in for the control library HPWPF (stubs/HPWPF): the preview of the printer, the roll and its items.
// It reads the roll and its children by their property names, as a binding does, and draws them at the
// current zoom; the tool says what a click does.
namespace Com.Hp.Ppsg.Lfp.HpWpf.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    public class NewPreviewControl : FrameworkElement
    {
        public static readonly DependencyProperty RulersUnitsProperty = Register("RulersUnits", typeof(RulerUnit), RulerUnit.Millimeters, null);
        public static readonly DependencyProperty PrinterWidthProperty = Register("PrinterWidth", typeof(double), 0.0, OnLayoutChanged);
        public static readonly DependencyProperty PrinterPlatenWidthProperty = Register("PrinterPlatenWidth", typeof(double), 0.0, null);
        public static readonly DependencyProperty PrinterHeightProperty = Register("PrinterHeight", typeof(double), 0.0, null);
        public static readonly DependencyProperty PrinterCoverHeightProperty = Register("PrinterCoverHeight", typeof(double), 0.0, null);
        public static readonly DependencyProperty PrinterFittedOnPreviewProperty = Register("PrinterFittedOnPreview", typeof(bool), false, OnLayoutChanged);
        public static readonly DependencyProperty RollFittedOnPreviewProperty = Register("RollFittedOnPreview", typeof(bool), false, OnLayoutChanged);
        public static readonly DependencyProperty ScreenFittedOnPreviewProperty = Register("ScreenFittedOnPreview", typeof(bool), false, OnLayoutChanged);
        public static readonly DependencyProperty RollProperty = Register("Roll", typeof(object), null, (d, e) => ((NewPreviewControl)d).Watch());
        public static readonly DependencyProperty ToolProperty = Register("Tool", typeof(PreviewTool), PreviewTool.None, null);
        public static readonly DependencyProperty ZoomStepsProperty = Register("ZoomSteps", typeof(IEnumerable<double>), null, null);
        public static readonly DependencyProperty HideRulerProperty = Register("HideRuler", typeof(bool), false, null);
        public static readonly DependencyProperty ZoomPercentageProperty = DependencyProperty.Register("ZoomPercentage", typeof(double), typeof(NewPreviewControl),
            new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private const double Border = 10;
        private const double RulerHeight = 24;

        private readonly List<INotifyPropertyChanged> m_watchedItems = new List<INotifyPropertyChanged>();
        private INotifyCollectionChanged m_watchedChildren;
        private Vector m_pan;
        private Point? m_panStart;

        public NewPreviewControl()
        {
            ClipToBounds = true;
        }

        public RulerUnit RulersUnits
        {
            get { return (RulerUnit)GetValue(RulersUnitsProperty); }
            set { SetValue(RulersUnitsProperty, value); }
        }

        public double PrinterWidth
        {
            get { return (double)GetValue(PrinterWidthProperty); }
            set { SetValue(PrinterWidthProperty, value); }
        }

        public double PrinterPlatenWidth
        {
            get { return (double)GetValue(PrinterPlatenWidthProperty); }
            set { SetValue(PrinterPlatenWidthProperty, value); }
        }

        public double PrinterHeight
        {
            get { return (double)GetValue(PrinterHeightProperty); }
            set { SetValue(PrinterHeightProperty, value); }
        }

        public double PrinterCoverHeight
        {
            get { return (double)GetValue(PrinterCoverHeightProperty); }
            set { SetValue(PrinterCoverHeightProperty, value); }
        }

        public bool PrinterFittedOnPreview
        {
            get { return (bool)GetValue(PrinterFittedOnPreviewProperty); }
            set { SetValue(PrinterFittedOnPreviewProperty, value); }
        }

        public bool RollFittedOnPreview
        {
            get { return (bool)GetValue(RollFittedOnPreviewProperty); }
            set { SetValue(RollFittedOnPreviewProperty, value); }
        }

        public bool ScreenFittedOnPreview
        {
            get { return (bool)GetValue(ScreenFittedOnPreviewProperty); }
            set { SetValue(ScreenFittedOnPreviewProperty, value); }
        }

        /// <summary>
        /// The roll: an object with Width, Height and Children; each child has X, Y, Width, Height and may have
        /// Name, ImageSource and the cutting line, V-trimmer and cutter flags.
        /// </summary>
        public object Roll
        {
            get { return GetValue(RollProperty); }
            set { SetValue(RollProperty, value); }
        }

        public PreviewTool Tool
        {
            get { return (PreviewTool)GetValue(ToolProperty); }
            set { SetValue(ToolProperty, value); }
        }

        /// <summary>
        /// The zoom percentages that ZoomIn and ZoomOut step through.
        /// </summary>
        public IEnumerable<double> ZoomSteps
        {
            get { return (IEnumerable<double>)GetValue(ZoomStepsProperty); }
            set { SetValue(ZoomStepsProperty, value); }
        }

        public double ZoomPercentage
        {
            get { return (double)GetValue(ZoomPercentageProperty); }
            set { SetValue(ZoomPercentageProperty, value); }
        }

        public bool HideRuler
        {
            get { return (bool)GetValue(HideRulerProperty); }
            set { SetValue(HideRulerProperty, value); }
        }

        private double Zoom
        {
            get { return ZoomPercentage > 0 ? ZoomPercentage / 100.0 : 1.0; }
        }

        /// <summary>
        /// How far the printer reaches past its platen on each side.
        /// </summary>
        private double PrinterOverhang
        {
            get { return Math.Max(0, PrinterWidth - PrinterPlatenWidth) / 2; }
        }

        /// <summary>
        /// Where the roll's top left corner is drawn, in pixels.
        /// </summary>
        private Point Origin
        {
            get { return new Point(Border + PrinterOverhang * Zoom + m_pan.X, (HideRuler ? 0 : RulerHeight) + Border + PrinterHeight * Zoom + m_pan.Y); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Refresh();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.DarkGray, null, new Rect(RenderSize));
            double zoom = Zoom;
            Point origin = Origin;
            drawingContext.PushTransform(new MatrixTransform(zoom, 0, 0, zoom, origin.X, origin.Y));

            var outline = new Pen(Brushes.Black, 1 / zoom);
            double overhang = PrinterOverhang;
            if (PrinterWidth > 0 && PrinterHeight > 0)
            {
                drawingContext.DrawRectangle(Brushes.Gainsboro, outline, new Rect(-overhang, -PrinterHeight, PrinterWidth, PrinterHeight));
                drawingContext.DrawRectangle(Brushes.SlateGray, outline, new Rect(-overhang, -PrinterHeight, PrinterWidth, Math.Min(PrinterCoverHeight, PrinterHeight)));
                double platenHeight = (PrinterHeight - Math.Min(PrinterCoverHeight, PrinterHeight)) / 2;
                drawingContext.DrawRectangle(Brushes.DimGray, null, new Rect(0, -platenHeight, PrinterPlatenWidth, platenHeight));
            }

            double rollWidth = Read<double>(Roll, "Width");
            double rollHeight = Read<double>(Roll, "Height");
            if (rollWidth > 0 && rollHeight > 0)
            {
                drawingContext.DrawRectangle(Brushes.White, outline, new Rect(0, 0, rollWidth, rollHeight));
            }

            foreach (object item in Children())
            {
                DrawItem(drawingContext, item, rollWidth, zoom);
            }

            drawingContext.Pop();
            if (!HideRuler)
            {
                DrawRuler(drawingContext, origin.X, zoom);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point position = e.GetPosition(this);
            switch (Tool)
            {
                case PreviewTool.ZoomIn:
                    ZoomTo((ZoomSteps ?? Enumerable.Empty<double>()).Where(step => step > ZoomPercentage).DefaultIfEmpty().Min(), position);
                    break;
                case PreviewTool.ZoomOut:
                    ZoomTo((ZoomSteps ?? Enumerable.Empty<double>()).Where(step => step < ZoomPercentage).DefaultIfEmpty().Max(), position);
                    break;
                case PreviewTool.Pan:
                    m_panStart = position;
                    CaptureMouse();
                    break;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_panStart.HasValue)
            {
                Point position = e.GetPosition(this);
                m_pan += position - m_panStart.Value;
                m_panStart = position;
                InvalidateVisual();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            m_panStart = null;
            ReleaseMouseCapture();
        }

        private static DependencyProperty Register(string name, Type type, object defaultValue, PropertyChangedCallback changed)
        {
            return DependencyProperty.Register(name, type, typeof(NewPreviewControl),
                new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender, changed));
        }

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NewPreviewControl)d).Refresh();
        }

        private static T Read<T>(object item, string name)
        {
            PropertyDescriptor property = item == null ? null : TypeDescriptor.GetProperties(item)[name];
            object value = property == null ? null : property.GetValue(item);
            return value is T ? (T)value : default(T);
        }

        private IEnumerable<object> Children()
        {
            IEnumerable children = Read<IEnumerable>(Roll, "Children");
            return children == null ? Enumerable.Empty<object>() : children.Cast<object>().ToList();
        }

        /// <summary>
        /// Follows the roll, its children collection and each child, to draw again when any of them changes.
        /// </summary>
        private void Watch()
        {
            foreach (INotifyPropertyChanged item in m_watchedItems)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }

            m_watchedItems.Clear();
            if (m_watchedChildren != null)
            {
                m_watchedChildren.CollectionChanged -= Children_CollectionChanged;
            }

            m_watchedChildren = Read<INotifyCollectionChanged>(Roll, "Children");
            if (m_watchedChildren != null)
            {
                m_watchedChildren.CollectionChanged += Children_CollectionChanged;
            }

            foreach (INotifyPropertyChanged item in new[] { Roll }.Concat(Children()).OfType<INotifyPropertyChanged>())
            {
                item.PropertyChanged += Item_PropertyChanged;
                m_watchedItems.Add(item);
            }

            Refresh();
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Watch();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == Roll && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Children"))
            {
                Watch();
            }
            else
            {
                Refresh();
            }
        }

        /// <summary>
        /// While a fit is set, the zoom fits the printer's (else the roll's, else the whole drawing's) width into the control.
        /// </summary>
        private void Refresh()
        {
            double rollWidth = Read<double>(Roll, "Width");
            double width = PrinterFittedOnPreview ? PrinterWidth
                : RollFittedOnPreview ? rollWidth
                : ScreenFittedOnPreview ? Math.Max(PrinterWidth, rollWidth) : 0;
            double fitted = (ActualWidth - 2 * Border) / width * 100;
            if (width > 0 && fitted > 0 && fitted != ZoomPercentage)
            {
                m_pan = new Vector();
                SetCurrentValue(ZoomPercentageProperty, fitted);
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Ends any fit and zooms to the percentage, keeping the point under the cursor where it was; 0 is no step.
        /// </summary>
        private void ZoomTo(double percentage, Point fixedPoint)
        {
            if (percentage <= 0)
            {
                return;
            }

            SetCurrentValue(PrinterFittedOnPreviewProperty, false);
            SetCurrentValue(RollFittedOnPreviewProperty, false);
            SetCurrentValue(ScreenFittedOnPreviewProperty, false);
            Point origin = Origin;
            double ratio = percentage / 100 / Zoom;
            SetCurrentValue(ZoomPercentageProperty, percentage);
            Point newOrigin = Origin;
            m_pan += new Vector(fixedPoint.X - (fixedPoint.X - origin.X) * ratio - newOrigin.X, fixedPoint.Y - (fixedPoint.Y - origin.Y) * ratio - newOrigin.Y);
            InvalidateVisual();
        }

        private static void DrawItem(DrawingContext drawingContext, object item, double rollWidth, double zoom)
        {
            var box = new Rect(Read<double>(item, "X"), Read<double>(item, "Y"), Math.Max(0, Read<double>(item, "Width")), Math.Max(0, Read<double>(item, "Height")));
            ImageSource image = Read<ImageSource>(item, "ImageSource");
            string name = Read<string>(item, "Name");
            if (image != null)
            {
                drawingContext.DrawImage(image, box);
            }
            else if (name == "Margin")
            {
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(96, 128, 128, 128)), null, box);
            }
            else if (name == "Clipping")
            {
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(96, 255, 0, 0)), null, box);
            }

            DrawCuttingLine(drawingContext, item, "Left", box.TopLeft, box.BottomLeft, zoom);
            DrawCuttingLine(drawingContext, item, "Right", box.TopRight, box.BottomRight, zoom);
            DrawCuttingLine(drawingContext, item, "Top", box.TopLeft, box.TopRight, zoom);
            DrawCuttingLine(drawingContext, item, "Bottom", box.BottomLeft, box.BottomRight, zoom);

            var trimmer = new Pen(Brushes.DarkGreen, 2 / zoom);
            double inset = Read<double>(item, "VTrimmerMargin");
            if (Read<bool>(item, "ShowLeftVTrimmer"))
            {
                drawingContext.DrawLine(trimmer, new Point(box.Left + inset, box.Top), new Point(box.Left + inset, box.Bottom));
            }

            if (Read<bool>(item, "ShowRightVTrimmer"))
            {
                drawingContext.DrawLine(trimmer, new Point(box.Right - inset, box.Top), new Point(box.Right - inset, box.Bottom));
            }

            if (Read<bool>(item, "ShowBottomHorizontalCutter"))
            {
                drawingContext.DrawLine(new Pen(Brushes.DarkGreen, 2 / zoom) { DashStyle = DashStyles.DashDot }, new Point(0, box.Bottom), new Point(Math.Max(rollWidth, box.Right), box.Bottom));
            }
        }

        private static void DrawCuttingLine(DrawingContext drawingContext, object item, string edge, Point from, Point to, double zoom)
        {
            if (Read<bool>(item, "Show" + edge + "CuttingLine"))
            {
                Brush brush = Read<bool>(item, edge + "CuttingLineIsWarning") ? Brushes.OrangeRed : Brushes.RoyalBlue;
                drawingContext.DrawLine(new Pen(brush, 1.5 / zoom) { DashStyle = DashStyles.Dash }, from, to);
            }
        }

        /// <summary>
        /// A ruler along the top from the roll's left edge, in millimetres or inches, with a step that keeps its labels apart.
        /// </summary>
        private void DrawRuler(DrawingContext drawingContext, double originX, double zoom)
        {
            drawingContext.DrawRectangle(Brushes.WhiteSmoke, null, new Rect(0, 0, RenderSize.Width, RulerHeight));
            // The preview's unit is a millimetre at 96 DPI.
            double pixelsPerUnit = (RulersUnits == RulerUnit.Inches ? 25.4 : 1) * 96 / 25.4 * zoom;
            double step = new[] { 1.0, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000 }.FirstOrDefault(s => s * pixelsPerUnit >= 60);
            if (step == 0)
            {
                return;
            }

            var pen = new Pen(Brushes.Black, 1);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            for (int n = (int)Math.Floor(-originX / (step * pixelsPerUnit)); n * step * pixelsPerUnit + originX < RenderSize.Width; n++)
            {
                double x = originX + n * step * pixelsPerUnit;
                drawingContext.DrawLine(pen, new Point(x, RulerHeight / 2), new Point(x, RulerHeight));
                drawingContext.DrawLine(pen, new Point(x + step * pixelsPerUnit / 2, RulerHeight * 3 / 4), new Point(x + step * pixelsPerUnit / 2, RulerHeight));
                var label = new FormattedText((n * step).ToString(CultureInfo.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 10, Brushes.Black, pixelsPerDip);
                drawingContext.DrawText(label, new Point(x + 2, 0));
            }
        }
    }
}
