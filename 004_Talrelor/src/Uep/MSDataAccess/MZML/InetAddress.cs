using System.Net;
using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// A host name with the address it resolved to.
    /// </summary>
    [DataContract]
    public class InetAddress
    {
        [DataMember]
        private string hostName;

        [DataMember]
        private string address;

        /// <summary>
        /// Resolves a host name or address text; an empty name means the loopback address. An
        /// unknown host throws.
        /// </summary>
        public static InetAddress GetByName(string host)
        {
            IPAddress ip = string.IsNullOrEmpty(host) ? IPAddress.Loopback : Dns.GetHostAddresses(host)[0];
            return new InetAddress { hostName = string.IsNullOrEmpty(host) ? "localhost" : host, address = ip.ToString() };
        }
    }
}
