/*
 * Holds shared static settings: unit conversions, buffer and bitmap size limits, working
 * directories, and default paper and printer values. Every field is public and not readonly, so
 * any caller can change it while the program runs.
 */
namespace HostPreviewApp.AppLibrary
{
    using System.IO;
    using System.Reflection;
    using System.Windows;
    
    public static class CONSTANTS
    {
        public static double SCALE_FACTOR = 3.7795275590551;
        public static double WASTE_MARGIN = 10;
        public static int  BUFFER_SIZE = 2048;

        //Number of milimeters in an inch
        public static double MM_TO_INCHES = 25.4;

        public static int MAX_BITMAP_SIZE = 1000;
        public static string DIRECTORY_NAME = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static string DIRECTORY_TEMP = Path.GetTempPath();
        public static string DIRECTORY_SPL = "C:\\Windows\\system32\\spool\\PRINTERS";
        /// <summary>
        /// Static fields are initialized in text order, so DIRECTORY_TEMP must stay above this
        /// line. Path.GetTempPath ends with a separator, which gives a path ending in Temp\Copies\.
        /// </summary>
        public static string DIRECTORY_COPIES = DIRECTORY_TEMP + "Copies" + "\\";

        // Default values for configuration to any printer
        public static double DEFAULT_MARGIN = 3; //mm
        public static double DEFAULT_PAPER_WIDTH = 210; //milimeters
        public static double DEFAULT_PAPER_LENGHT = 297; //milimters
        public static string DEFAULT_SCALE_STR = "100%"; // scale of the files.

        // Printer's configuration values
        public static int DEFAULT_RESOLUTION = 600; // dpi (device's resolution)
        public static int DEFAULT_NUMBER_OF_COPIES = 1;
        public static int DEFAULT_PRINTER_WIDTH_INCHES = 60;
        public static long DEFAULT_TIMEOUT_TRINITY = 1500000;
    }
}
