// Stand-in for Com.Hp.Ipg.Lfp.HostIO (stubs/HostIO): one loaded roll.
namespace Com.Hp.Ipg.Lfp.HostIO
{
    public class MediaPathStatus
    {
        /// <summary>
        /// The roll's width in micrometres.
        /// </summary>
        public int MediaWidth { get; set; }
    }
}
