// Stand-in for the OPC UA client stack: a value with its status and timestamps.
using System;

namespace Opc.Ua
{
    public class DataValue
    {
        public object Value { get; set; }

        public StatusCode StatusCode { get; set; }

        public DateTime ServerTimestamp { get; set; }

        public DateTime SourceTimestamp { get; set; }

        public T GetValue<T>(T defaultValue)
        {
            if (StatusCode.IsBad(StatusCode) || !(Value is T))
            {
                return defaultValue;
            }
            return (T)Value;
        }
    }
}
