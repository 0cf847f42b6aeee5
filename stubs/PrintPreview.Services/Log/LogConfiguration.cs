// Stand-in for IXVEVO.PrintPreview.Services (stubs/PrintPreview.Services): the file logger's settings; the app sets none.
namespace IXVEVO.PrintPreview.Services.Log
{
    public class LogConfiguration
    {
    }
}
