// Stand-in for IXVEVO.PrintPreview.Services (stubs/PrintPreview.Services): a file the services read and write.
namespace IXVEVO.PrintPreview.Services.File
{
    using System.Collections.Generic;

    public interface IFile
    {
        void Append(string line);

        IList<string> ReadAllLines();

        string ReadToEnd();
    }
}
