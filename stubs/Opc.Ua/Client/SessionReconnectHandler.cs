// Stand-in for the OPC UA client stack: retries every period to reconnect a session whose server stopped answering,
// then calls back; the same Session object is reconnected, so its subscriptions go on.
using System;
using System.Threading;

namespace Opc.Ua.Client
{
    public class SessionReconnectHandler : IDisposable
    {
        private readonly object m_lock = new object();
        private Timer m_timer;
        private EventHandler m_callback;
        private int m_period;
        private bool m_disposed;

        public Session Session { get; private set; }

        public void BeginReconnect(Session session, int reconnectPeriod, EventHandler callback)
        {
            lock (m_lock)
            {
                Session = session;
                m_callback = callback;
                m_period = Math.Max(reconnectPeriod, 100);
                m_timer = new Timer(OnReconnect, null, m_period, Timeout.Infinite);
            }
        }

        private void OnReconnect(object state)
        {
            if (m_disposed)
            {
                return;
            }
            if (Session.Reconnect())
            {
                if (!m_disposed && m_callback != null)
                {
                    m_callback(this, EventArgs.Empty);
                }
                return;
            }
            lock (m_lock)
            {
                if (!m_disposed)
                {
                    m_timer.Change(m_period, Timeout.Infinite);
                }
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                m_disposed = true;
                if (m_timer != null)
                {
                    m_timer.Dispose();
                }
            }
        }
    }
}
