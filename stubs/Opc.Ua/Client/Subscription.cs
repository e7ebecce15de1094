// Stand-in for the OPC UA client stack: a subscription. The stand-in samples on the client side: every
// PublishingInterval it reads the values of its created Reporting items and notifies those that changed.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Opc.Ua.Client
{
    public class Subscription
    {
        private readonly object m_publishLock = new object();
        private readonly List<MonitoredItem> m_items = new List<MonitoredItem>();
        private Timer m_timer;

        public Subscription(Subscription template)
        {
            PublishingEnabled = true;
            PublishingInterval = 1000;
            KeepAliveCount = 10;
            LifetimeCount = 1000;
            DefaultItem = new MonitoredItem(null);
            if (template != null)
            {
                PublishingEnabled = template.PublishingEnabled;
                PublishingInterval = template.PublishingInterval;
                KeepAliveCount = template.KeepAliveCount;
                LifetimeCount = template.LifetimeCount;
                MaxNotificationsPerPublish = template.MaxNotificationsPerPublish;
                Priority = template.Priority;
                DefaultItem = new MonitoredItem(template.DefaultItem);
            }
        }

        public bool PublishingEnabled { get; set; }

        public int PublishingInterval { get; set; }

        public uint KeepAliveCount { get; set; }

        public uint LifetimeCount { get; set; }

        public uint MaxNotificationsPerPublish { get; set; }

        public byte Priority { get; set; }

        public MonitoredItem DefaultItem { get; set; }

        internal Session Session { get; set; }

        public void AddItem(MonitoredItem monitoredItem)
        {
            lock (m_items)
            {
                if (!m_items.Contains(monitoredItem))
                {
                    m_items.Add(monitoredItem);
                }
            }
        }

        /// <summary>
        /// Starts the publishing timer and creates the items added so far.
        /// </summary>
        public void Create()
        {
            // Unlike the stack, which refuses to create a subscription that already exists, a
            // second call here marks every item created again and restarts the timer, with a floor
            // of 50 ms.
            if (Session == null || !Session.Connected)
            {
                throw new ServiceResultException(StatusCodes.BadNotConnected, "The subscription has no connected session");
            }
            ApplyChanges();
            Stop();
            int interval = Math.Max(PublishingInterval, 50);
            m_timer = new Timer(OnPublish, null, interval, interval);
        }

        /// <summary>
        /// Creates the items added since the last call; only created items are sampled.
        /// </summary>
        public void ApplyChanges()
        {
            lock (m_items)
            {
                foreach (MonitoredItem item in m_items)
                {
                    item.Created = true;
                }
            }
        }

        /// <summary>
        /// The silent argument is ignored and nothing is sent to a server, whereas the stack
        /// deletes the subscription on the server.
        /// </summary>
        public void Delete(bool silent)
        {
            Stop();
            lock (m_items)
            {
                foreach (MonitoredItem item in m_items)
                {
                    item.Created = false;
                    item.LastSample = null;
                }
            }
        }

        internal void Stop()
        {
            Timer timer = m_timer;
            m_timer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        private void OnPublish(object state)
        {
            if (!Monitor.TryEnter(m_publishLock))
            {
                return;
            }
            try
            {
                Session session = Session;
                if (!PublishingEnabled || session == null || !session.Connected)
                {
                    return;
                }
                List<MonitoredItem> items;
                lock (m_items)
                {
                    items = m_items.FindAll(i => i.Created && i.MonitoringMode == MonitoringMode.Reporting);
                }
                if (items.Count == 0)
                {
                    return;
                }
                ReadValueIdCollection nodesToRead = new ReadValueIdCollection();
                foreach (MonitoredItem item in items)
                {
                    nodesToRead.Add(new ReadValueId { NodeId = item.StartNodeId, AttributeId = item.AttributeId });
                }
                DataValueCollection values;
                DiagnosticInfoCollection diagnosticInfos;
                session.Read(null, 0, TimestampsToReturn.Both, nodesToRead, out values, out diagnosticInfos);
                for (int i = 0; i < items.Count && i < values.Count && m_timer != null; i++)
                {
                    items[i].Sample(values[i]);
                }
            }
            catch (Exception e)
            {
                Utils.Trace("Publishing failed: " + e.Message);
            }
            finally
            {
                Monitor.Exit(m_publishLock);
            }
        }
    }
}
