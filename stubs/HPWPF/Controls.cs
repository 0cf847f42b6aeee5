// Stand-in for the control library HPWPF (stubs/HPWPF): the window, the toggle button and the enums the app uses.
namespace Com.Hp.Ppsg.Lfp.HpWpf.Controls
{
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class CustomWindow : Window
    {
    }

    public class LockableToggleButton : ToggleButton
    {
    }

    public enum RulerUnit
    {
        Millimeters,
        Inches
    }

    /// <summary>
    /// What a click on the preview does.
    /// </summary>
    public enum PreviewTool
    {
        None,
        Pan,
        ZoomIn,
        ZoomOut
    }
}
