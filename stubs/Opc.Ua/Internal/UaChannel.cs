// Stand-in for the OPC UA client stack: the client end of a TCP connection to an opc.tcp://host:port server.
// Every transport failure surfaces as a ServiceResultException with a Bad status code.
using System;
using System.IO;
using System.Net.Sockets;

namespace Opc.Ua
{
    internal class UaChannel : IDisposable
    {
        private readonly object m_lock = new object();
        private TcpClient m_client;
        private NetworkStream m_stream;

        private UaChannel()
        {
        }

        internal bool IsOpen
        {
            get { return m_client != null; }
        }

        internal static UaChannel Connect(string url, int timeout)
        {
            TcpClient client = new TcpClient(AddressFamily.InterNetwork);
            try
            {
                Uri uri = new Uri(url);
                if (uri.Scheme != "opc.tcp")
                {
                    throw new ArgumentException("Not an opc.tcp URL: " + url);
                }
                client.Connect(uri.Host, uri.Port > 0 ? uri.Port : 4840);
                client.NoDelay = true;
                client.ReceiveTimeout = timeout > 0 ? timeout : 15000;
                client.SendTimeout = client.ReceiveTimeout;
                return new UaChannel { m_client = client, m_stream = client.GetStream() };
            }
            catch (Exception e)
            {
                client.Close();
                throw new ServiceResultException(StatusCodes.BadNotConnected, "Cannot connect to " + url + ": " + e.Message);
            }
        }

        /// <summary>
        /// Sends one request and hands the response fields to readResponse; a Bad response status
        /// and any decoding failure are thrown as ServiceResultException.
        /// </summary>
        internal void Call(ServiceId service, Action<BinaryWriter> writeRequest, Action<BinaryReader> readResponse)
        {
            MemoryStream request = new MemoryStream();
            BinaryWriter w = new BinaryWriter(request);
            w.Write((byte)service);
            if (writeRequest != null)
            {
                writeRequest(w);
            }
            byte[] response;
            lock (m_lock)
            {
                if (m_client == null)
                {
                    throw new ServiceResultException(StatusCodes.BadNotConnected, "Not connected to the server");
                }
                try
                {
                    Codec.WriteFrame(m_stream, request.ToArray());
                    response = Codec.ReadFrame(m_stream);
                }
                catch (Exception e)
                {
                    Dispose();
                    throw new ServiceResultException(StatusCodes.BadConnectionClosed, "The connection to the server was lost: " + e.Message);
                }
            }
            BinaryReader r = new BinaryReader(new MemoryStream(response));
            try
            {
                uint status = r.ReadUInt32();
                string text = Codec.ReadString(r);
                if (StatusCode.IsBad(status))
                {
                    throw new ServiceResultException(status, text);
                }
                if (readResponse != null)
                {
                    readResponse(r);
                }
            }
            catch (Exception e) when (!(e is ServiceResultException))
            {
                throw new ServiceResultException(e, StatusCodes.BadDecodingError);
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                if (m_client != null)
                {
                    m_client.Close();
                    m_client = null;
                    m_stream = null;
                }
            }
        }
    }
}
