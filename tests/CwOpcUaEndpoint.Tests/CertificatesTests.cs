using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CW_WCF;
using Xunit;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// The certificate manager: a server certificate refused on a secure connection is listed as
    /// untrusted, Trust moves it into the trusted store, and the secure connection then succeeds.
    /// </summary>
    public class CertificatesTests
    {
        /// <summary>
        /// The endpoint service's backend, as Program.Main makes it; it stays alive on Disconnect.
        /// </summary>
        static CwOpc NewEndpoint(TemporaryStores stores)
        {
            // The Endpoint type is looked up by name in the assembly that holds Config, built with
            // the stores' configuration and used through its CwOpc base.
            var endpoint = (CwOpc)Activator.CreateInstance(typeof(Config).Assembly.GetType("CwOpcUaEndpoint.Endpoint"), stores.Configuration);
            endpoint.SetParameter(600, 1);
            return endpoint;
        }

        static ListViewItem Row(Certificates form, string status)
        {
            // Gives null when no row has that status in its first column, which the check that the
            // Untrusted row is gone relies on.
            return Private.Get<ListView>(form, "listCertificates").Items.Cast<ListViewItem>().FirstOrDefault(r => r.SubItems[0].Text == status);
        }

        [Fact]
        public void TrustMovesTheRefusedServerCertificateAndTheSecureConnectionSucceeds()
        {
            using (var server = new ServerProcess())
            using (var stores = new TemporaryStores())
            {
                CwOpc endpoint = NewEndpoint(stores);
                StringBuilder error;
                // The server's self-signed certificate is not trusted yet, so Connect fails with
                // that message and leaves exactly one file in the rejected folder.
                Assert.False(endpoint.Connect(server.Url, true, "", "", out error));
                Assert.Contains("The certificate is not trusted", error.ToString());
                Assert.Single(stores.Files("rejected"));

                UiThread.Instance.Run(() =>
                {
                    using (var form = new Certificates(stores.Configuration, 1033))
                    {
                        form.Show();
                        ListViewItem untrusted = Row(form, "Untrusted");
                        Assert.Equal("OpcUaServer", untrusted.SubItems[1].Text);
                        Assert.Equal("Stand-in", untrusted.SubItems[2].Text);
                        Assert.Equal("CwOpcUaEndpoint", Row(form, "Own Certificate").SubItems[1].Text);
                        // Trust stays disabled until an Untrusted row is selected.
                        Assert.False(Private.Get<Button>(form, "buttonTrust").Enabled);

                        untrusted.Selected = true;
                        Assert.True(Private.Get<Button>(form, "buttonTrust").Enabled);
                        Private.Get<Button>(form, "buttonTrust").PerformClick();

                        Assert.Null(Row(form, "Untrusted"));
                        Assert.Equal("OpcUaServer", Row(form, "Trusted").SubItems[1].Text);
                    }
                });
                Assert.Empty(stores.Files("rejected"));
                // The trusted folder already holds one file without any Trust, as the other test
                // shows, so the moved certificate makes two.
                Assert.Equal(2, stores.Files("trusted").Length);

                // The error text is the failure message, so a refused second connection shows why.
                Assert.True(endpoint.Connect(server.Url, true, "", "", out error), error.ToString());
                endpoint.Disconnect();
            }
        }

        [Fact]
        public void TrustMovesNoRowThatIsNotUntrusted()
        {
            using (var server = new ServerProcess())
            using (var stores = new TemporaryStores())
            {
                StringBuilder error;
                // The result is ignored: only the rejected certificate it leaves behind matters
                // here.
                NewEndpoint(stores).Connect(server.Url, true, "", "", out error);

                UiThread.Instance.Run(() =>
                {
                    using (var form = new Certificates(stores.Configuration, 1033))
                    {
                        form.Show();
                        Row(form, "Own Certificate").Selected = true;
                        Assert.False(Private.Get<Button>(form, "buttonTrust").Enabled);
                        // The handler is called directly, past the disabled button, to show that
                        // it also moves nothing while the own certificate is selected.
                        Private.Call(form, "buttonTrust_Click", form, EventArgs.Empty);
                        Assert.NotNull(Row(form, "Untrusted"));
                    }
                });
                Assert.Single(stores.Files("rejected"));
                Assert.Single(stores.Files("trusted"));
            }
        }
    }
}
