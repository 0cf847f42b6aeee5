// Stand-in for Com.Hp.Ipg.Lfp.HostIO (stubs/HostIO): the library's log, which the app may listen to.
namespace Com.Hp.Ipg.Lfp.HostIO
{
    using System;

    public class LogEntry : EventArgs
    {
        public LogEntry(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class Log
    {
        private static readonly Log s_instance = new Log();

        public static Log Instance
        {
            get { return s_instance; }
        }

        public event EventHandler<LogEntry> Logged;

        internal void Write(string message)
        {
            EventHandler<LogEntry> handler = Logged;
            if (handler != null)
            {
                handler(this, new LogEntry(message));
            }
        }
    }
}
