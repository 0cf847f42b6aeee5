namespace HostPreviewApp.AppLibrary.FileHelper
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using IXVEVO.PrintPreview.Services.File;
    using System.Text;

    public class DesktopFile : IFile
    {
        private readonly string m_filePath;

        public DesktopFile(string path, string fileName)
        {
            this.m_filePath = Path.Combine(path, fileName);
        }

        public void Append(string line)
        {
            // FileMode.Append creates the file if it is missing. No newline is added, so callers
            // must include their own line breaks.
            using (var fileStream = new FileStream(this.m_filePath, FileMode.Append, FileAccess.Write))
            {
                var content = Encoding.UTF8.GetBytes(line);
                fileStream.Write(content, 0, content.Length);
                fileStream.Flush();
            }
        }

        /// <returns>A list of every line inside of the file located at the IFile's path</returns>
        public IList<string> ReadAllLines()
        {
            // A line break ends the last line and starts no new one.
            var lines = this.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList<string>();
            if (lines[lines.Count - 1].Length == 0)
            {
                lines.RemoveAt(lines.Count - 1);
            }
            return lines;
        }

        /// <returns>A string containing the content of the file located at the IFile's path</returns>
        public string ReadToEnd()
        {
            using (var fileStream = new FileStream(this.m_filePath, FileMode.Open, FileAccess.Read))
            {
                var fileByteContent = new byte[fileStream.Length];
                // A single Read call is assumed to fill the whole buffer. Files are also limited
                // to int-sized lengths.
                fileStream.Read(fileByteContent, 0, (int)fileStream.Length);
                return Encoding.UTF8.GetString(fileByteContent);
            }
        }
    }
}
