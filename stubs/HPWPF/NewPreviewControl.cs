// Stand-in for the control library HPWPF (stubs/HPWPF): the preview of the printer, the roll and its items.
namespace Com.Hp.Ppsg.Lfp.HpWpf.Controls
{
    using System.Windows;

    public class NewPreviewControl : FrameworkElement
    {
        public static readonly DependencyProperty RulersUnitsProperty = Register("RulersUnits", typeof(RulerUnit), RulerUnit.Millimeters);
        public static readonly DependencyProperty PrinterWidthProperty = Register("PrinterWidth", typeof(double), 0.0);
        public static readonly DependencyProperty PrinterPlatenWidthProperty = Register("PrinterPlatenWidth", typeof(double), 0.0);
        public static readonly DependencyProperty PrinterHeightProperty = Register("PrinterHeight", typeof(double), 0.0);
        public static readonly DependencyProperty PrinterCoverHeightProperty = Register("PrinterCoverHeight", typeof(double), 0.0);
        public static readonly DependencyProperty PrinterFittedOnPreviewProperty = Register("PrinterFittedOnPreview", typeof(bool), false);
        public static readonly DependencyProperty RollFittedOnPreviewProperty = Register("RollFittedOnPreview", typeof(bool), false);
        public static readonly DependencyProperty ScreenFittedOnPreviewProperty = Register("ScreenFittedOnPreview", typeof(bool), false);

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

        private static DependencyProperty Register(string name, System.Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(NewPreviewControl),
                new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender));
        }
    }
}
