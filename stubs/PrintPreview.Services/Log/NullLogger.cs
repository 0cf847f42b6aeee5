// Stand-in for IXVEVO.PrintPreview.Services (stubs/PrintPreview.Services): a logger that drops every message.
namespace IXVEVO.PrintPreview.Services.Log
{
    public class NullLogger : ILogger
    {
        public void WriteInfo(string message)
        {
        }

        public void WriteError(string message)
        {
        }
    }
}
