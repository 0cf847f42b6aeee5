namespace HostPreviewApp.Tests
{
    using System.Collections.Generic;
    using IXVEVO.PrintPreview.Services;
    using IXVEVO.PrintPreview.Services.Log;

    /// <summary>
    /// Keeps the errors the code logs, so that a test can see an error path taken.
    /// </summary>
    public class TestLogger : ILogger
    {
        public List<string> Errors { get; } = new List<string>();

        public static TestLogger Install()
        {
            var logger = new TestLogger();
            ServiceLocator.Map<ILogger>(logger);
            return logger;
        }

        public void WriteInfo(string message)
        {
        }

        public void WriteError(string message)
        {
            Errors.Add(message);
        }
    }
}
