namespace HostPreviewApp.AppLibrary
{
    public enum eRgb
    {
        /// <summary>
        /// None starts at 1, not 0, so a default-initialised eRgb field holds 0, which matches no
        /// named value.
        /// </summary>
        None = 1,
        sRGB = 2,
        AdobeRGB = 3,
        PrinterEmulation = 4,
        AppleRGB = 5,
        ColorMatchRgb = 6,
        sRGB_HP = 7,
        AdobeRGB_HP = 8
    }

    /// <summary>
    /// table for setting 16 bit binding
    /// </summary>
    public enum ePrintQuality
    {
        /// <summary>
        /// None is 0, so an unset ePrintQuality field reads as None rather than a real quality.
        /// </summary>
        None,
        Fast,
        Normal,
        Best
    }

    public enum eOrientation
    {
        None,
        Portrait,
        Landscape
    }
    /// <remarks>
    ///     handle this at the last printing stage       
    /// </remarks>
    public enum eRotation
    {
        //also default at OL2k
        eRollNoRotation = 0,
        /// <summary>
        /// Values are explicit and fixed from 0 to 6; keep them if they are stored or passed on as
        /// numbers.
        /// </summary>
        eRollRotationAvoidClipping =1,
        eRollRotationAutorotate =2,
        eRollRotationby90=3,
        eRollRotationby180 =4,
        eRollRotationShortEdge =5,
        eRollRotationby270 = 6
    }


    public enum eMediaSource
    {
        /// <summary>
        /// NotAvailable is -1 so that Auto stays 0 and the trays and rolls keep their fixed
        /// numbers.
        /// </summary>
        NotAvailable = -1,
        Auto = 0,
        Manual = 1,
        Tray = 2,
        Roll = 3,
        /// <summary>
        /// Roll1 to Roll6 follow Roll in one unbroken run from 4 to 9.
        /// </summary>
        Roll1 = 4,
        Roll2 = 5,
        Roll3 = 6,
        Roll4 = 7,
        Roll5 = 8,
        Roll6 = 9
    }

public enum eMarginsLayout
{
    /// <summary>
    /// This layout does not take part in the layout algorithm in PrintMgr
    /// </summary>
    None,
    Standard,
    Oversize,
    /// <summary>
    /// ClipContent and Expanded: content will still be bigger than the margins but will be clipped at the margin limits.
    /// </summary>
    ClipContentByMargins,
    Borderless
}

public enum eMirror
{
    None,
    HorizontalMirror,
    VerticalMirror
}
}
