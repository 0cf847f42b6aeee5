// Stand-in for IXVEVO.PrintPreview.Services (stubs/PrintPreview.Services): writes the log through an IFile.
namespace IXVEVO.PrintPreview.Services.Log
{
    using System;
    using System.Globalization;
    using IXVEVO.PrintPreview.Services.File;

    /// <summary>
    /// Appends one line a call: the time, the level and the message.
    /// </summary>
    public class FileLogger : ILogger
    {
        private readonly IFile m_file;
        private readonly object m_lock = new object();

        public FileLogger(IFile file, LogConfiguration configuration)
        {
            m_file = file;
        }

        public void WriteInfo(string message)
        {
            Write("INFO", message);
        }

        public void WriteError(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine);
            lock (m_lock)
            {
                m_file.Append(line);
            }
        }
    }
}
