/*
 * Color modes are numbered from Invalid = 0 up to MAX = 5.
 */
namespace HostPreviewApp.AppLibrary
{
    public enum eColorMode
    {
        Invalid = 0,
        Color,
        GrayAndBlack,
        FullSetInk,
        BlackAndWhite,
        MAX
    };
}
