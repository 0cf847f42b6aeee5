// Stand-in for Com.Hp.Ipg.Lfp.HostIO (stubs/HostIO): where the printer is.
namespace Com.Hp.Ipg.Lfp.HostIO
{
    public enum AddressType
    {
        TCP,
        INVALID
    }

    public class Address
    {
        /// <summary>
        /// Host name or IP address, with an optional ":port".
        /// </summary>
        public string Name { get; set; }

        public AddressType Type { get; set; }
    }
}
