// Stand-in for the NetworkConfiguration of the older LXI web library, which can't be had here:
// it reads this machine's host name.
using System.Net;

namespace Agilent.Cdf.Api.SystemManagement
{
    /// <summary>
    /// The network configuration of this machine.
    /// </summary>
    public class NetworkConfiguration
    {
        /// <summary>
        /// Gets the host name read by <see cref="Retrieve"/>.
        /// </summary>
        public string HostName { get; private set; }

        /// <summary>
        /// Reads the network configuration of this machine.
        /// </summary>
        /// <returns><c>true</c> when it was read.</returns>
        public bool Retrieve()
        {
            this.HostName = Dns.GetHostName();
            return true;
        }
    }
}
