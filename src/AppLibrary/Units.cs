/*
 * Lists two length units: inches and millimeters.
 */
namespace HostPreviewApp.AppLibrary
{
    public enum Units { Inches, Millimeters }
}
