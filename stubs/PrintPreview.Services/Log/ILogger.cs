// Stand-in for IXVEVO.PrintPreview.Services (stubs/PrintPreview.Services): the logger interface.
namespace IXVEVO.PrintPreview.Services.Log
{
    public interface ILogger
    {
        void WriteInfo(string message);

        void WriteError(string message);
    }
}
