// Stand-in for a device's OPC UA server: index ranges ("i" or "i:j", i < j) on one-dimensional arrays.
using System;
using System.Globalization;
using Opc.Ua;

namespace OpcUaServer
{
    internal static class IndexRange
    {
        internal static bool TryParse(string text, out int first, out int last)
        {
            string[] parts = text.Split(':');
            first = last = -1;
            NumberStyles style = NumberStyles.None;
            if (parts.Length > 2 || !int.TryParse(parts[0], style, CultureInfo.InvariantCulture, out first))
            {
                return false;
            }
            last = first;
            return parts.Length == 1 || (int.TryParse(parts[1], style, CultureInfo.InvariantCulture, out last) && last > first);
        }

        /// <summary>
        /// The elements first..last of an array (cut at its end), or a Bad status.
        /// </summary>
        internal static uint Read(object value, string range, out object result)
        {
            int first, last;
            result = null;
            Array array = value as Array;
            if (!TryParse(range, out first, out last))
            {
                return StatusCodes.BadIndexRangeInvalid;
            }
            if (array == null || first >= array.Length)
            {
                return StatusCodes.BadIndexRangeNoData;
            }
            last = Math.Min(last, array.Length - 1);
            Array part = Array.CreateInstance(array.GetType().GetElementType(), last - first + 1);
            Array.Copy(array, first, part, 0, part.Length);
            result = part;
            return StatusCodes.Good;
        }

        /// <summary>
        /// A copy of the array with the elements first..last replaced by the written array, or a Bad status.
        /// </summary>
        internal static uint Write(object current, string range, object value, out object result)
        {
            int first, last;
            result = null;
            Array array = current as Array;
            Array part = value as Array;
            if (!TryParse(range, out first, out last) || array == null)
            {
                return StatusCodes.BadIndexRangeInvalid;
            }
            if (part == null || part.GetType() != array.GetType())
            {
                return StatusCodes.BadTypeMismatch;
            }
            if (last >= array.Length)
            {
                return StatusCodes.BadIndexRangeNoData;
            }
            if (part.Length != last - first + 1)
            {
                return StatusCodes.BadIndexRangeInvalid;
            }
            Array copy = (Array)array.Clone();
            Array.Copy(part, 0, copy, first, part.Length);
            result = copy;
            return StatusCodes.Good;
        }
    }
}
