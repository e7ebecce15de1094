using System;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// The [server] section of a parameter file, shown in the property grid for the server node.
    /// The defaults are the values SavePar leaves out of the file.
    /// </summary>
    public class ServerSettings
    {
        /// <summary>
        /// Server URL, e.g. "opc.tcp://localhost:48400"; empty when unset.
        /// </summary>
        public string _ServerURL { get; set; } = "";

        string userName;
        string password;

        /// <summary>
        /// User name; null when unset (anonymous identity). Clearing it in the grid unsets it.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = (value == "") ? null : value; }
        }

        /// <summary>
        /// Password; null when unset. Clearing it in the grid unsets it.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = (value == "") ? null : value; }
        }

        public bool ServerDebug { get; set; } = false;

        public bool Security { get; set; } = true;

        public bool IgnoreConnectError { get; set; } = false;

        public bool IgnoreItemError { get; set; } = false;

        public bool ServerSupportWriteArrayRanges { get; set; } = true;

        public bool ServerSupportReadArrayRanges { get; set; } = true;

        /// <summary>
        /// Keep-alive interval in milliseconds.
        /// </summary>
        public UInt32 KeepAliveInterval { get; set; } = 10000;
    }
}
