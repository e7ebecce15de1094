// Stand-in for a device's OPC UA server: serves one client connection (its session and browse continuation points).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Opc.Ua;

namespace OpcUaServer
{
    internal class ServerSession
    {
        private const int MaxContinuationPoints = 10;
        private readonly TcpClient m_client;
        private readonly AddressSpace m_addressSpace;
        private readonly byte[] m_certificate;
        private readonly string m_endpointUrl;
        private readonly Dictionary<int, Tuple<uint, List<ReferenceDescription>>> m_continuationPoints = new Dictionary<int, Tuple<uint, List<ReferenceDescription>>>();
        private int m_lastContinuationPoint;
        private string m_sessionName;

        internal ServerSession(TcpClient client, AddressSpace addressSpace, byte[] certificate, string endpointUrl)
        {
            m_client = client;
            m_addressSpace = addressSpace;
            m_certificate = certificate;
            m_endpointUrl = endpointUrl;
        }

        internal void Run()
        {
            try
            {
                using (m_client)
                {
                    NetworkStream stream = m_client.GetStream();
                    while (true)
                    {
                        Codec.WriteFrame(stream, Handle(Codec.ReadFrame(stream)));
                    }
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private byte[] Handle(byte[] request)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(request));
            MemoryStream body = new MemoryStream();
            ServiceResultException error = null;
            try
            {
                Dispatch((ServiceId)r.ReadByte(), r, new BinaryWriter(body));
            }
            catch (Exception e)
            {
                error = new ServiceResultException(e, StatusCodes.BadDecodingError);
                body.SetLength(0);
            }
            MemoryStream response = new MemoryStream();
            BinaryWriter w = new BinaryWriter(response);
            w.Write(error == null ? StatusCodes.Good : error.StatusCode);
            Codec.WriteString(w, error == null ? null : error.Message);
            body.WriteTo(response);
            return response.ToArray();
        }

        private void Dispatch(ServiceId service, BinaryReader r, BinaryWriter w)
        {
            if (service == ServiceId.GetEndpoints)
            {
                Codec.ReadString(r);
                // OPC UA endpoints name a security policy and mode; here one flag stands for both,
                // and the secure endpoint only adds the certificate.
                w.Write(2);
                foreach (bool secure in new[] { false, true })
                {
                    Codec.WriteString(w, m_endpointUrl);
                    w.Write(secure);
                    Codec.WriteBytes(w, secure ? m_certificate : null);
                }
                return;
            }
            // One call here stands for both CreateSession and ActivateSession of OPC UA, so the
            // session is usable at once.
            if (service == ServiceId.CreateSession)
            {
                // Any identity is accepted: anonymous (no user name) or a user name and password.
                m_sessionName = Codec.ReadString(r) ?? string.Empty;
                Codec.WriteBytes(w, m_certificate);
                return;
            }
            if (m_sessionName == null)
            {
                throw new ServiceResultException(StatusCodes.BadSessionIdInvalid, "No session has been created on this connection");
            }
            switch (service)
            {
                case ServiceId.CloseSession:
                    m_sessionName = null;
                    m_continuationPoints.Clear();
                    break;
                case ServiceId.KeepAlive:
                    break;
                case ServiceId.Read:
                    int timestampsToReturn = r.ReadInt32();
                    int reads = r.ReadInt32();
                    w.Write(reads);
                    for (int i = 0; i < reads; i++)
                    {
                        NodeId nodeId = Codec.ReadNodeId(r);
                        uint attributeId = r.ReadUInt32();
                        Codec.WriteDataValue(w, m_addressSpace.Read(nodeId, attributeId, Codec.ReadString(r), timestampsToReturn));
                    }
                    break;
                case ServiceId.Write:
                    int writes = r.ReadInt32();
                    w.Write(writes);
                    for (int i = 0; i < writes; i++)
                    {
                        NodeId nodeId = Codec.ReadNodeId(r);
                        uint attributeId = r.ReadUInt32();
                        string indexRange = Codec.ReadString(r);
                        w.Write(m_addressSpace.Write(nodeId, attributeId, indexRange, Codec.ReadDataValue(r).Value));
                    }
                    break;
                case ServiceId.Browse:
                    uint maxReferences = r.ReadUInt32();
                    int browses = r.ReadInt32();
                    w.Write(browses);
                    for (int i = 0; i < browses; i++)
                    {
                        BrowseDescription description = new BrowseDescription();
                        description.NodeId = Codec.ReadNodeId(r);
                        description.BrowseDirection = (BrowseDirection)r.ReadInt32();
                        description.ReferenceTypeId = Codec.ReadNodeId(r);
                        description.IncludeSubtypes = r.ReadBoolean();
                        description.NodeClassMask = r.ReadUInt32();
                        Codec.WriteBrowseResult(w, Browse(description, maxReferences));
                    }
                    break;
                case ServiceId.BrowseNext:
                    bool release = r.ReadBoolean();
                    int points = r.ReadInt32();
                    w.Write(points);
                    for (int i = 0; i < points; i++)
                    {
                        Codec.WriteBrowseResult(w, BrowseNext(Codec.ReadBytes(r), release));
                    }
                    break;
                default:
                    throw new ServiceResultException(StatusCodes.BadServiceUnsupported, "Unknown service " + service);
            }
        }

        private BrowseResult Browse(BrowseDescription description, uint maxReferences)
        {
            BrowseResult result = new BrowseResult();
            List<ReferenceDescription> found = m_addressSpace.Browse(description);
            if (found == null)
            {
                result.StatusCode = StatusCodes.BadNodeIdUnknown;
                return result;
            }
            if (maxReferences > 0 && found.Count > maxReferences)
            {
                if (m_continuationPoints.Count >= MaxContinuationPoints)
                {
                    result.StatusCode = StatusCodes.BadNoContinuationPoints;
                    return result;
                }
                m_lastContinuationPoint++;
                m_continuationPoints[m_lastContinuationPoint] = Tuple.Create(maxReferences, found);
                return BrowseNext(BitConverter.GetBytes(m_lastContinuationPoint), false);
            }
            result.References.AddRange(found);
            return result;
        }

        /// <summary>
        /// Hands out the next maxReferences references of a continuation point, which is released
        /// when none remain (or when asked to).
        /// </summary>
        private BrowseResult BrowseNext(byte[] continuationPoint, bool release)
        {
            BrowseResult result = new BrowseResult();
            int key = (continuationPoint != null && continuationPoint.Length == 4) ? BitConverter.ToInt32(continuationPoint, 0) : 0;
            Tuple<uint, List<ReferenceDescription>> point;
            if (!m_continuationPoints.TryGetValue(key, out point))
            {
                result.StatusCode = StatusCodes.BadContinuationPointInvalid;
                return result;
            }
            if (!release)
            {
                int count = (int)Math.Min(point.Item1, (uint)point.Item2.Count);
                result.References.AddRange(point.Item2.GetRange(0, count));
                point.Item2.RemoveRange(0, count);
            }
            if (release || point.Item2.Count == 0)
            {
                m_continuationPoints.Remove(key);
            }
            else
            {
                result.ContinuationPoint = continuationPoint;
            }
            return result;
        }
    }
}
