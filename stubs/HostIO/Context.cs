// Stand-in for Com.Hp.Ipg.Lfp.HostIO (stubs/HostIO): a connection to one printer for one protocol.
// The printer answers http://ADDRESS/PROTOCOL with the loaded roll widths in micrometres, one a line.
namespace Com.Hp.Ipg.Lfp.HostIO
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;

    public class Context
    {
        private readonly Address m_address;
        private readonly string m_protocolType;
        private int m_timeoutMilliseconds = 100000;
        private string m_answer;

        public Context(Address address, string protocolType)
        {
            m_address = address;
            m_protocolType = protocolType;
        }

        /// <summary>
        /// Bounds each request, in microseconds.
        /// </summary>
        public void SetTimeout(long microseconds)
        {
            m_timeoutMilliseconds = (int)Math.Max(1, microseconds / 1000);
        }

        /// <summary>
        /// True where the printer answers for this protocol; GetPrinterMediaStatus reads that answer.
        /// </summary>
        public bool Validate()
        {
            m_answer = Request();
            return m_answer != null;
        }

        public List<MediaPathStatus> GetPrinterMediaStatus()
        {
            string answer = m_answer ?? Request();
            if (answer == null)
            {
                return null;
            }

            var medias = new List<MediaPathStatus>();
            foreach (string line in answer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int width;
                if (int.TryParse(line.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out width))
                {
                    medias.Add(new MediaPathStatus { MediaWidth = width });
                }
            }

            Log.Instance.Write(string.Format(CultureInfo.InvariantCulture, "{0} loaded media read from {1}.", medias.Count, m_address.Name));
            return medias;
        }

        private string Request()
        {
            string uri = "http://" + m_address.Name + "/" + m_protocolType;
            Log.Instance.Write("Asking " + uri);
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Timeout = m_timeoutMilliseconds;
                request.ReadWriteTimeout = m_timeoutMilliseconds;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception exception)
            {
                Log.Instance.Write("No answer from " + uri + ": " + exception.Message);
                return null;
            }
        }
    }
}
