// Stand-in for the OPC UA client stack: a session with a server over the stand-in TCP protocol (read, write,
// browse, keep-alive checks and the subscriptions sampled on this side).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Opc.Ua.Client
{
    public class Session
    {
        private readonly object m_keepAliveLock = new object();
        private readonly List<Subscription> m_subscriptions = new List<Subscription>();
        private readonly ApplicationConfiguration m_configuration;
        private readonly ConfiguredEndpoint m_endpoint;
        private readonly string m_sessionName;
        private readonly UserIdentity m_identity;
        private UaChannel m_channel;
        private Timer m_keepAliveTimer;
        private int m_keepAliveInterval = 5000;
        private bool m_closed;

        private Session(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, string sessionName, UserIdentity identity)
        {
            m_configuration = configuration;
            m_endpoint = endpoint;
            m_sessionName = sessionName;
            m_identity = identity;
            DefaultSubscription = new Subscription(null);
        }

        public event KeepAliveEventHandler KeepAlive;

        public bool Connected
        {
            get
            {
                UaChannel channel = m_channel;
                return !m_closed && channel != null && channel.IsOpen;
            }
        }

        public int KeepAliveInterval
        {
            get
            {
                return m_keepAliveInterval;
            }
            set
            {
                m_keepAliveInterval = Math.Max(value, 100);
                Timer timer = m_keepAliveTimer;
                if (timer != null)
                {
                    timer.Change(m_keepAliveInterval, m_keepAliveInterval);
                }
            }
        }

        /// <summary>
        /// The session itself serves as the type tree: the stand-in knows the namespace-0 data types only.
        /// </summary>
        public object TypeTree
        {
            get { return this; }
        }

        public Subscription DefaultSubscription { get; private set; }

        /// <summary>
        /// Unlike the stack, updateBeforeConnect, checkDomain, sessionTimeout and preferredLocales
        /// are ignored here; the session only opens the connection and starts the keep-alive timer.
        /// </summary>
        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect, bool checkDomain, string sessionName, uint sessionTimeout, UserIdentity identity, IList<string> preferredLocales)
        {
            return Task.Run(() =>
            {
                Session session = new Session(configuration, endpoint, sessionName, identity);
                try
                {
                    session.m_channel = session.Open();
                }
                catch (Exception e)
                {
                    throw new ServiceResultException(e, StatusCodes.BadCommunicationError);
                }
                session.m_keepAliveTimer = new Timer(session.OnKeepAlive, null, session.m_keepAliveInterval, session.m_keepAliveInterval);
                Utils.Trace("Session '" + sessionName + "' created on " + endpoint.Description.EndpointUrl);
                return session;
            });
        }

        /// <summary>
        /// The requestHeader and maxAge arguments are ignored, and the diagnostic infos and
        /// response header always come back empty, whereas the stack sends these on to the server
        /// and returns what it answers.
        /// </summary>
        public ResponseHeader Read(object requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            DataValueCollection values = new DataValueCollection();
            Call(ServiceId.Read, w =>
            {
                w.Write((int)timestampsToReturn);
                w.Write(nodesToRead.Count);
                foreach (ReadValueId item in nodesToRead)
                {
                    Codec.WriteNodeId(w, item.NodeId);
                    w.Write(item.AttributeId);
                    Codec.WriteString(w, item.IndexRange);
                }
            }, r => values.Add(Codec.ReadDataValue(r)));
            results = values;
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        public ResponseHeader Write(object requestHeader, WriteValueCollection nodesToWrite, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            StatusCodeCollection codes = new StatusCodeCollection();
            Call(ServiceId.Write, w =>
            {
                w.Write(nodesToWrite.Count);
                foreach (WriteValue item in nodesToWrite)
                {
                    Codec.WriteNodeId(w, item.NodeId);
                    w.Write(item.AttributeId);
                    Codec.WriteString(w, item.IndexRange);
                    Codec.WriteDataValue(w, item.Value ?? new DataValue());
                }
            }, r => codes.Add(r.ReadUInt32()));
            results = codes;
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        /// <summary>
        /// Unlike the stack, the view and each item's ResultMask are never sent to the server.
        /// </summary>
        public ResponseHeader Browse(object requestHeader, object view, uint requestedMaxReferencesPerNode, BrowseDescriptionCollection nodesToBrowse, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            BrowseResultCollection found = new BrowseResultCollection();
            Call(ServiceId.Browse, w =>
            {
                w.Write(requestedMaxReferencesPerNode);
                w.Write(nodesToBrowse.Count);
                foreach (BrowseDescription item in nodesToBrowse)
                {
                    Codec.WriteNodeId(w, item.NodeId);
                    w.Write((int)item.BrowseDirection);
                    Codec.WriteNodeId(w, item.ReferenceTypeId);
                    w.Write(item.IncludeSubtypes);
                    w.Write(item.NodeClassMask);
                }
            }, r => found.Add(Codec.ReadBrowseResult(r)));
            results = found;
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        public ResponseHeader BrowseNext(object requestHeader, bool releaseContinuationPoints, ByteStringCollection continuationPoints, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            BrowseResultCollection found = new BrowseResultCollection();
            Call(ServiceId.BrowseNext, w =>
            {
                w.Write(releaseContinuationPoints);
                w.Write(continuationPoints.Count);
                continuationPoints.ForEach(point => Codec.WriteBytes(w, point));
            }, r => found.Add(Codec.ReadBrowseResult(r)));
            results = found;
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        public bool AddSubscription(Subscription subscription)
        {
            lock (m_subscriptions)
            {
                if (m_subscriptions.Contains(subscription))
                {
                    return false;
                }
                subscription.Session = this;
                m_subscriptions.Add(subscription);
                return true;
            }
        }

        /// <summary>
        /// The stack deletes the subscription on the server when it is removed; here only its local
        /// publishing timer stops and the link to the session is cleared, and its items stay marked
        /// as created.
        /// </summary>
        public bool RemoveSubscription(Subscription subscription)
        {
            lock (m_subscriptions)
            {
                subscription.Stop();
                subscription.Session = null;
                return m_subscriptions.Remove(subscription);
            }
        }

        public void Close()
        {
            m_closed = true;
            Timer timer = m_keepAliveTimer;
            if (timer != null)
            {
                timer.Dispose();
            }
            lock (m_subscriptions)
            {
                foreach (Subscription subscription in m_subscriptions)
                {
                    subscription.Stop();
                }
            }
            UaChannel channel = m_channel;
            if (channel != null)
            {
                try
                {
                    channel.Call(ServiceId.CloseSession, null, null);
                }
                catch (ServiceResultException)
                {
                }
                channel.Dispose();
            }
            Utils.Trace("Session '" + m_sessionName + "' closed");
        }

        /// <summary>
        /// Opens a new connection and session to the same endpoint; the subscriptions go on over it.
        /// </summary>
        internal bool Reconnect()
        {
            try
            {
                if (m_closed)
                {
                    return false;
                }
                UaChannel channel = Open();
                UaChannel old = m_channel;
                m_channel = channel;
                if (old != null)
                {
                    old.Dispose();
                }
                Utils.Trace("Session '" + m_sessionName + "' reconnected");
                return true;
            }
            catch (Exception e)
            {
                Utils.Trace("Session '" + m_sessionName + "' reconnect failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Connects and creates the session; on a secure endpoint the server certificate must be trusted.
        /// </summary>
        private UaChannel Open()
        {
            EndpointDescription description = m_endpoint.Description;
            UaChannel channel = UaChannel.Connect(description.EndpointUrl, m_endpoint.Configuration.OperationTimeout);
            try
            {
                byte[] serverCertificate = null;
                channel.Call(ServiceId.CreateSession, w =>
                {
                    Codec.WriteString(w, m_sessionName);
                    w.Write(description.Secure);
                    Codec.WriteString(w, m_identity == null ? null : m_identity.UserName ?? string.Empty);
                    Codec.WriteString(w, m_identity == null ? null : m_identity.Password ?? string.Empty);
                }, r => serverCertificate = Codec.ReadBytes(r));
                if (description.Secure)
                {
                    m_configuration.CertificateValidator.Validate(serverCertificate);
                }
                return channel;
            }
            catch
            {
                channel.Dispose();
                throw;
            }
        }

        private UaChannel Channel()
        {
            UaChannel channel = m_channel;
            if (m_closed || channel == null)
            {
                throw new ServiceResultException(StatusCodes.BadNotConnected, "The session is closed");
            }
            return channel;
        }

        /// <summary>
        /// Sends a request whose response is a count and that many results.
        /// </summary>
        private void Call(ServiceId service, Action<BinaryWriter> writeRequest, Action<BinaryReader> readResult)
        {
            Channel().Call(service, writeRequest, r =>
            {
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    readResult(r);
                }
            });
        }

        private void OnKeepAlive(object state)
        {
            if (!Monitor.TryEnter(m_keepAliveLock))
            {
                return;
            }
            try
            {
                if (m_closed)
                {
                    return;
                }
                StatusCode status = StatusCodes.Good;
                try
                {
                    Channel().Call(ServiceId.KeepAlive, null, null);
                }
                catch (ServiceResultException e)
                {
                    status = e.StatusCode;
                    Utils.Trace("Keep-alive failed: " + e.Message);
                }
                KeepAliveEventHandler handler = KeepAlive;
                if (handler != null && !m_closed)
                {
                    handler(this, new KeepAliveEventArgs(status));
                }
            }
            catch (Exception e)
            {
                Utils.Trace("Keep-alive handler failed: " + e.Message);
            }
            finally
            {
                Monitor.Exit(m_keepAliveLock);
            }
        }
    }
}
