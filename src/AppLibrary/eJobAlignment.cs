/*
 * Job alignments are numbered from 1, so the default value 0 matches none of them.
 */
namespace HostPreviewApp.AppLibrary
{
    public enum eJobAlignment
    {
        Left = 1,
        Center = 2,
        Right = 3
    }
}
