/*
 * Driver types, with Undefined as the default zero value.
 */
namespace HostPreviewApp.AppLibrary
{
    public enum eDriverType
    {
        Undefined,
        V3,
        V4
    }
}
