// Stand-in for the OPC UA client stack: the result of one keep-alive check (Good, or the Bad status of the failure).
using System;

namespace Opc.Ua.Client
{
    public class KeepAliveEventArgs : EventArgs
    {
        internal KeepAliveEventArgs(StatusCode status)
        {
            Status = status;
        }

        public StatusCode Status { get; private set; }
    }
}
