// Stand-in for IXVEVO.PrintPreview.Services (stubs/PrintPreview.Services): hands out IFile objects.
namespace IXVEVO.PrintPreview.Services.File
{
    public interface IFileManager
    {
        IFile GetIFile(string path, string fileName, bool create);
    }
}
