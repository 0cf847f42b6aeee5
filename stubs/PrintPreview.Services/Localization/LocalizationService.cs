// Stand-in for IXVEVO.PrintPreview.Services (stubs/PrintPreview.Services): an English table; other cultures fall back to it.
namespace IXVEVO.PrintPreview.Services.Localization
{
    using System.Collections.Generic;
    using System.Globalization;

    public class LocalizationService : ILocalizationService
    {
        private static readonly Dictionary<string, Dictionary<string, string>> s_tables = new Dictionary<string, Dictionary<string, string>>
        {
            {
                "en", new Dictionary<string, string>
                {
                    { "STR_FILE_NOT_EXISTS_MESSAGE", "The file {0} does not exist." },
                    { "STR_MM_LITERAL", "mm" },
                    { "STR_INCHES", "inches" },
                    { "STR_MARGINS", "margins" },
                    { "STR_PAGENUM_TITLE", "Page" },
                    { "STR_MESSAGE_ERROR_IN_GOYASHELL", "The file could not be rendered for the preview." },
                    { "STR_PRINT_PREVIEW", "Print Preview" },
                    { "STR_HIDEDETAILS_EXPANDER", "Hide details" },
                    { "STR_SHOWDETAILS_EXPANDER", "Show details" },
                    { "MarginsLayout.ClipContentByMargins", "Clip contents by margins" },
                    { "MediaSource.NotAvailable", "Not available" },
                    { "MediaSource.Auto", "Automatic" },
                    { "MediaSource.Roll1", "Roll 1" },
                    { "MediaSource.Roll2", "Roll 2" },
                    { "MediaSource.Roll3", "Roll 3" },
                    { "MediaSource.Roll4", "Roll 4" },
                    { "MediaSource.Roll5", "Roll 5" },
                    { "MediaSource.Roll6", "Roll 6" },
                    { "RGB.PrinterEmulation", "Printer emulation" },
                    { "RGB.ColorMatchRgb", "ColorMatch RGB" },
                    { "RGB.sRGB_HP", "sRGB (printer)" },
                    { "RGB.AdobeRGB_HP", "Adobe RGB (printer)" },
                    { "COLORMODE.GrayAndBlack", "Grayscale" },
                    { "COLORMODE.FullSetInk", "Grayscale with all inks" },
                    { "COLORMODE.BlackAndWhite", "Pure black and white" }
                }
            }
        };

        private static Dictionary<string, string> s_table = s_tables["en"];

        /// <summary>
        /// Chooses the table of the culture's language; a language with no table reads English.
        /// </summary>
        public static void Configure(string cultureName)
        {
            string language = string.IsNullOrEmpty(cultureName) ? "en" : new CultureInfo(cultureName).TwoLetterISOLanguageName;
            Dictionary<string, string> table;
            s_table = s_tables.TryGetValue(language, out table) ? table : s_tables["en"];
        }

        public string LocalizeString(string key)
        {
            string text;
            return s_table.TryGetValue(key, out text) ? text : key;
        }

        public string LocalizeOptionName(string option, string value)
        {
            string text;
            return s_table.TryGetValue(option + "." + value, out text) ? text : value;
        }
    }
}
