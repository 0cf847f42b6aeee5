/*
 * Lists five print file formats as enum values.
 */
namespace HostPreviewApp.AppLibrary
{
    public enum FileFormat { HPGL2, XPS, PS, PDF, PCL3 }
}
