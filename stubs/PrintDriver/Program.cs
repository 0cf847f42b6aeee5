// Stand-in for the printer driver that starts HostPreviewApp for one print job.
// PrintDriver JOBFILE [path of HostPreviewApp.exe]
// It serves the pipe PrintPreviewPipe, starts the app, waits for its GIVEME, then sends each KEY:VALUE
// line of the job file as one frame of 2048 bytes (the text in Encoding.Default, NULs after it), and
// END at the end. It ends with the app's exit code: 0 is Print, 1 is Cancel.
namespace PrintDriver
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;

    public static class Program
    {
        private const int BufferSize = 2048;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: PrintDriver JOBFILE [path of HostPreviewApp.exe]");
                return 2;
            }

            string jobFile = Path.GetFullPath(args[0]);
            string app = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostPreviewApp.exe");

            using (var pipe = new NamedPipeServerStream("PrintPreviewPipe", PipeDirection.InOut))
            using (Process preview = Process.Start(new ProcessStartInfo(app) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(app) }))
            {
                pipe.WaitForConnection();
                WaitForGiveMe(pipe);

                foreach (string line in File.ReadAllLines(jobFile))
                {
                    int colon = line.IndexOf(':');
                    if (colon <= 0)
                    {
                        continue;
                    }

                    string key = line.Substring(0, colon);
                    string value = line.Substring(colon + 1);
                    if (key == "TEMPFILE" && value.Length > 0 && !Path.IsPathRooted(value))
                    {
                        value = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(jobFile), value));
                    }

                    SendFrame(pipe, key + ":" + value);
                }

                SendFrame(pipe, "END");

                preview.WaitForExit();
                int exitCode = preview.ExitCode;
                Console.WriteLine(exitCode == 0 ? "Print" : exitCode == 1 ? "Cancel" : "Exit code " + exitCode);
                return exitCode;
            }
        }

        private static void WaitForGiveMe(Stream pipe)
        {
            var received = new StringBuilder();
            var buffer = new byte[64];
            while (received.ToString().IndexOf("GIVEME", StringComparison.Ordinal) < 0)
            {
                int read = pipe.Read(buffer, 0, buffer.Length);
                if (read == 0)
                {
                    throw new IOException("The preview closed the pipe before it asked for the job.");
                }

                received.Append(Encoding.UTF8.GetString(buffer, 0, read));
            }
        }

        /// <summary>
        /// One frame a read: the preview takes the text up to the first two NULs.
        /// </summary>
        private static void SendFrame(NamedPipeServerStream pipe, string text)
        {
            var frame = new byte[BufferSize];
            byte[] bytes = Encoding.Default.GetBytes(text);
            Array.Copy(bytes, frame, Math.Min(bytes.Length, BufferSize - 2));
            pipe.Write(frame, 0, frame.Length);
            pipe.Flush();
            pipe.WaitForPipeDrain();
        }
    }
}
