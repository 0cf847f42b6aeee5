/*
 * Holds one roll size entry as four settable properties.
 */
namespace HostPreviewApp.AppLibrary
{
    public class RollSizes
    {
        public string Text { get; set; }
        public int Id { get; set; }
        public double Value { get; set; }
        public int Inches { get; set; }
    }
    
}
