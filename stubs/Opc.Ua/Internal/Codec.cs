// Stand-in for the OPC UA client stack: the binary codec of the stand-in wire protocol, shared with the stand-in server.
// A frame is a 4-byte length and a payload. A request payload is a ServiceId byte and its fields; a response payload
// is a uint status, a diagnostic text and the fields. A variant is a BuiltInType byte (0x80 set for a 1-D array,
// followed by the element count) and the encoded value(s).
using System;
using System.IO;
using System.Linq;

namespace Opc.Ua
{
    internal static class Codec
    {
        private const int MaxFrame = 16 * 1024 * 1024;

        /// <summary>
        /// Indices 14 to 16, 19 and 23 onward have no type, so Guid, ByteString, XmlElement,
        /// StatusCode, DataValue, Variant and DiagnosticInfo cannot be encoded here, though the OPC
        /// UA binary encoding supports them.
        /// </summary>
        private static readonly Type[] s_types =
        {
            null, typeof(bool), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(string), typeof(DateTime), null, null,
            null, typeof(NodeId), typeof(ExpandedNodeId), null, typeof(QualifiedName), typeof(LocalizedText), typeof(ExtensionObject)
        };

        /// <summary>
        /// A frame is only a 4-byte length and the payload; OPC UA TCP messages begin with a 3-byte
        /// message type, a chunk type byte and a size that includes that header.
        /// </summary>
        internal static void WriteFrame(Stream stream, byte[] payload)
        {
            stream.Write(BitConverter.GetBytes(payload.Length).Concat(payload).ToArray(), 0, payload.Length + 4);
        }

        internal static byte[] ReadFrame(Stream stream)
        {
            BinaryReader r = new BinaryReader(stream);
            int length = r.ReadInt32();
            byte[] payload = (length >= 0 && length <= MaxFrame) ? r.ReadBytes(length) : null;
            if (payload == null || payload.Length != length)
            {
                throw new IOException("Invalid or cut frame");
            }
            return payload;
        }

        /// <summary>
        /// Strings get a presence flag and BinaryWriter's 7-bit length prefix; the OPC UA binary
        /// encoding writes an Int32 byte count and -1 for null.
        /// </summary>
        internal static void WriteString(BinaryWriter w, string value)
        {
            w.Write(value != null);
            if (value != null)
            {
                w.Write(value);
            }
        }

        internal static string ReadString(BinaryReader r)
        {
            return r.ReadBoolean() ? r.ReadString() : null;
        }

        internal static void WriteBytes(BinaryWriter w, byte[] value)
        {
            w.Write(value == null ? -1 : value.Length);
            if (value != null)
            {
                w.Write(value);
            }
        }

        internal static byte[] ReadBytes(BinaryReader r)
        {
            int length = r.ReadInt32();
            return length < 0 ? null : r.ReadBytes(length);
        }

        /// <summary>
        /// Node ids travel as their text form, while OPC UA binary uses compact numeric, string,
        /// GUID and opaque encodings.
        /// </summary>
        internal static void WriteNodeId(BinaryWriter w, object nodeId)
        {
            WriteString(w, nodeId == null ? null : nodeId.ToString());
        }

        internal static NodeId ReadNodeId(BinaryReader r)
        {
            string text = ReadString(r);
            return text == null ? null : NodeId.Parse(text);
        }

        internal static ExpandedNodeId ReadExpandedNodeId(BinaryReader r)
        {
            string text = ReadString(r);
            return text == null ? null : ExpandedNodeId.Parse(text);
        }

        internal static BuiltInType GetBuiltInType(Type type)
        {
            int index = Array.IndexOf(s_types, type);
            if (index <= 0)
            {
                throw new ServiceResultException(StatusCodes.BadEncodingError, "Cannot encode a value of type " + type);
            }
            return (BuiltInType)index;
        }

        internal static void WriteVariant(BinaryWriter w, object value)
        {
            // A byte[] goes out as an array of Byte (0x83 and a count), not as a ByteString as in
            // the OPC UA encoding.
            Array array = value as Array;
            if (value == null)
            {
                w.Write((byte)BuiltInType.Null);
            }
            else if (array != null)
            {
                BuiltInType type = GetBuiltInType(value.GetType().GetElementType());
                w.Write((byte)(0x80 | (byte)type));
                w.Write(array.Length);
                foreach (object element in array)
                {
                    WriteScalar(w, type, element);
                }
            }
            else
            {
                BuiltInType type = GetBuiltInType(value.GetType());
                w.Write((byte)type);
                WriteScalar(w, type, value);
            }
        }

        internal static object ReadVariant(BinaryReader r)
        {
            byte tag = r.ReadByte();
            BuiltInType type = (BuiltInType)(tag & 0x7F);
            if (type == BuiltInType.Null)
            {
                return null;
            }
            if ((int)type >= s_types.Length || s_types[(int)type] == null)
            {
                throw new ServiceResultException(StatusCodes.BadDecodingError, "Cannot decode built-in type " + type);
            }
            if ((tag & 0x80) == 0)
            {
                return ReadScalar(r, type);
            }
            Array array = Array.CreateInstance(s_types[(int)type], r.ReadInt32());
            for (int i = 0; i < array.Length; i++)
            {
                array.SetValue(ReadScalar(r, type), i);
            }
            return array;
        }

        private static void WriteScalar(BinaryWriter w, BuiltInType type, object value)
        {
            if (type > BuiltInType.String && type != BuiltInType.DateTime)
            {
                // Reference types other than string carry a presence flag.
                w.Write(value != null);
                if (value == null)
                {
                    return;
                }
            }
            switch (type)
            {
                case BuiltInType.Boolean: w.Write((bool)value); break;
                case BuiltInType.SByte: w.Write((sbyte)value); break;
                case BuiltInType.Byte: w.Write((byte)value); break;
                case BuiltInType.Int16: w.Write((short)value); break;
                case BuiltInType.UInt16: w.Write((ushort)value); break;
                case BuiltInType.Int32: w.Write((int)value); break;
                case BuiltInType.UInt32: w.Write((uint)value); break;
                case BuiltInType.Int64: w.Write((long)value); break;
                case BuiltInType.UInt64: w.Write((ulong)value); break;
                case BuiltInType.Float: w.Write((float)value); break;
                case BuiltInType.Double: w.Write((double)value); break;
                case BuiltInType.String: WriteString(w, (string)value); break;
                // DateTime.ToBinary keeps the Kind bits and counts from year one; OPC UA writes
                // UTC 100-nanosecond ticks of Windows file time.
                case BuiltInType.DateTime: w.Write(((DateTime)value).ToBinary()); break;
                case BuiltInType.NodeId:
                case BuiltInType.ExpandedNodeId: WriteNodeId(w, value); break;
                case BuiltInType.QualifiedName:
                    w.Write(((QualifiedName)value).NamespaceIndex);
                    WriteString(w, ((QualifiedName)value).Name);
                    break;
                case BuiltInType.LocalizedText:
                    WriteString(w, ((LocalizedText)value).Locale);
                    WriteString(w, ((LocalizedText)value).Text);
                    break;
                default:
                    ExtensionObject eo = (ExtensionObject)value;
                    WriteNodeId(w, eo.TypeId);
                    w.Write((byte)eo.Encoding);
                    // A body that is not byte[] is written as null (-1), so XML or object bodies
                    // the library would encode are lost.
                    WriteBytes(w, eo.Body as byte[]);
                    break;
            }
        }

        private static object ReadScalar(BinaryReader r, BuiltInType type)
        {
            if (type > BuiltInType.String && type != BuiltInType.DateTime && !r.ReadBoolean())
            {
                return null;
            }
            switch (type)
            {
                case BuiltInType.Boolean: return r.ReadBoolean();
                case BuiltInType.SByte: return r.ReadSByte();
                case BuiltInType.Byte: return r.ReadByte();
                case BuiltInType.Int16: return r.ReadInt16();
                case BuiltInType.UInt16: return r.ReadUInt16();
                case BuiltInType.Int32: return r.ReadInt32();
                case BuiltInType.UInt32: return r.ReadUInt32();
                case BuiltInType.Int64: return r.ReadInt64();
                case BuiltInType.UInt64: return r.ReadUInt64();
                case BuiltInType.Float: return r.ReadSingle();
                case BuiltInType.Double: return r.ReadDouble();
                case BuiltInType.String: return ReadString(r);
                case BuiltInType.DateTime: return DateTime.FromBinary(r.ReadInt64());
                case BuiltInType.NodeId: return ReadNodeId(r);
                case BuiltInType.ExpandedNodeId: return ReadExpandedNodeId(r);
                case BuiltInType.QualifiedName: return new QualifiedName(r.ReadUInt16(), ReadString(r));
                case BuiltInType.LocalizedText: return new LocalizedText(ReadString(r), ReadString(r));
                default:
                    ExpandedNodeId typeId = ReadExpandedNodeId(r);
                    ExtensionObjectEncoding encoding = (ExtensionObjectEncoding)r.ReadByte();
                    return new ExtensionObject(typeId, encoding, ReadBytes(r));
            }
        }

        /// <summary>
        /// Every field is always written, timestamps again via ToBinary; an OPC UA DataValue begins
        /// with a mask byte saying which fields are present.
        /// </summary>
        internal static void WriteDataValue(BinaryWriter w, DataValue value)
        {
            WriteVariant(w, value.Value);
            w.Write(value.StatusCode.Code);
            w.Write(value.ServerTimestamp.ToBinary());
            w.Write(value.SourceTimestamp.ToBinary());
        }

        internal static DataValue ReadDataValue(BinaryReader r)
        {
            DataValue value = new DataValue();
            value.Value = ReadVariant(r);
            value.StatusCode = r.ReadUInt32();
            value.ServerTimestamp = DateTime.FromBinary(r.ReadInt64());
            value.SourceTimestamp = DateTime.FromBinary(r.ReadInt64());
            return value;
        }

        internal static void WriteBrowseResult(BinaryWriter w, BrowseResult result)
        {
            w.Write(result.StatusCode.Code);
            WriteBytes(w, result.ContinuationPoint);
            w.Write(result.References.Count);
            foreach (ReferenceDescription reference in result.References)
            {
                WriteNodeId(w, reference.ReferenceTypeId);
                w.Write(reference.IsForward);
                WriteNodeId(w, reference.NodeId);
                WriteScalar(w, BuiltInType.QualifiedName, reference.BrowseName);
                WriteScalar(w, BuiltInType.LocalizedText, reference.DisplayName);
                w.Write((int)reference.NodeClass);
                WriteNodeId(w, reference.TypeDefinition);
            }
        }

        internal static BrowseResult ReadBrowseResult(BinaryReader r)
        {
            BrowseResult result = new BrowseResult();
            result.StatusCode = r.ReadUInt32();
            result.ContinuationPoint = ReadBytes(r);
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                ReferenceDescription reference = new ReferenceDescription();
                reference.ReferenceTypeId = ReadNodeId(r);
                reference.IsForward = r.ReadBoolean();
                reference.NodeId = ReadExpandedNodeId(r);
                reference.BrowseName = (QualifiedName)ReadScalar(r, BuiltInType.QualifiedName);
                reference.DisplayName = (LocalizedText)ReadScalar(r, BuiltInType.LocalizedText);
                reference.NodeClass = (NodeClass)r.ReadInt32();
                reference.TypeDefinition = ReadExpandedNodeId(r);
                result.References.Add(reference);
            }
            return result;
        }

        /// <summary>
        /// The encoded form of a value and its status, used to tell whether a sampled value changed.
        /// </summary>
        internal static byte[] Encode(object value, StatusCode status)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            WriteVariant(w, value);
            w.Write(status.Code);
            return stream.ToArray();
        }
    }
}
