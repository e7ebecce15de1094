/*
 * Shows a dialog that lists the OPC UA application's rejected and trusted peer certificates and
 * lets the user move one rejected certificate into the trusted store. The constructor localizes
 * the status labels and then fills the list from both stores. Each row keeps its certificate in
 * the item Tag. Selecting a row enables the trust button only when its status column holds the
 * rejected label. Trusting writes the certificate into the trusted store's certs folder, deletes
 * the rejected file and reloads the list.
 */
using System.IO;
using System.Linq;
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;

namespace CwOpcUaEndpoint
{
    public class Certificates : Form
    {
        #region Private Fields
        private ApplicationConfiguration configuration;
        private string sRejected = "Untrusted";
        private string sTrusted = "Trusted";
        private string sOwnCert = "Own Certificate";
        private int Language;

        /// <summary>
        /// Returns the cz text only when Language equals 1029; any other value, including 0, yields
        /// the en text.
        /// </summary>
        string LanguageText(string en, string cz)
        {
            if (Language == 1029)
                return cz;
            else
                return en;
        }


        #endregion






        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;




        private ListView listCertificates;
        private ColumnHeader colOrg;
        private ColumnHeader colName;
        private System.Windows.Forms.Button buttonTrust;
        private System.Windows.Forms.Button buttonClose;



        private System.Windows.Forms.ColumnHeader colStatus;

        public Certificates(
            ApplicationConfiguration _configuration, int _Language
            )
        {
            Language = _Language;
            InitializeComponent();

            this.configuration = _configuration;

            // These labels must be set before LoadCertificates runs, because rows store them and
            // the trust checks compare against these exact strings.
            sOwnCert = LanguageText("Own Certificate", "Vlastní");
            sTrusted = LanguageText("Trusted", "Důvěryhodný");
            sRejected = LanguageText("Untrusted", "Odmítnutý");


            listCertificates.AutoResizeColumns(ColumnHeaderAutoResizeStyle.None);



            // Result blocks the UI thread until enumeration finishes; rejected certificates are
            // added before trusted ones, so they appear first.
            LoadCertificates(configuration.SecurityConfiguration.RejectedCertificateStore.OpenStore().Enumerate().Result, sRejected);

            LoadCertificates(configuration.SecurityConfiguration.TrustedPeerCertificates.GetCertificates().Result, sTrusted);



            // The button stays disabled until listCertificates_SelectedIndexChanged sees a single
            // rejected row.
            buttonTrust.Enabled = false;
        }



        /// <summary>
        /// Adds one row per certificate with the columns status, CN and O. For example, subject
        /// "CN=Server, O=Plant" splits on commas into "CN=Server" and " O=Plant", which become {
        /// Status, "Server", "Plant" }. A part that does not split into exactly two pieces on '='
        /// is skipped, leaving a single-space placeholder.
        /// </summary>
        private void LoadCertificates(X509Certificate2Collection coll, string Status)
        {
            foreach (X509Certificate2 cert in coll)
            {
                var split = cert.Subject.Split(',');

                string[] sitem = { Status, " ", " " };
                foreach (var item in split)
                {
                    var ssplit = item.Split('=');

                    if (ssplit.Count() == 2)
                    {
                        ssplit[0] = ssplit[0].Trim();
                        if (ssplit[0] == "CN") sitem[1] = ssplit[1].Trim();
                        if (ssplit[0] == "O") sitem[2] = ssplit[1].Trim();
                    }
                }

                // The application's own certificate gets its own label, so the trust button can
                // never be enabled for it.
                if (configuration.SecurityConfiguration.ApplicationCertificate.Certificate.Equals(cert))
                    sitem[0] = sOwnCert;

                var lv = new ListViewItem(sitem);

                // buttonTrust_Click reads the certificate back from the Tag to export it.
                lv.Tag = cert;
                listCertificates.Items.Add(lv);
            }
        }


        private void buttonTrust_Click(object sender, EventArgs e)
        {
            // trust
            if (listCertificates.SelectedItems.Count == 1)
            {
                // This repeats the enable rule, so a click without a single rejected row does
                // nothing.
                if (listCertificates.SelectedItems[0].SubItems[0].Text == sRejected)
                {
                    try
                    {
                        X509Certificate2 cert = (X509Certificate2)listCertificates.SelectedItems[0].Tag;

                        DirectoryCertificateStore store = new DirectoryCertificateStore();
                        store.Open(configuration.SecurityConfiguration.RejectedCertificateStore.StorePath);

                        // The trusted copy reuses the file name of the rejected copy.
                        string filepath = store.GetPublicKeyFilePath(cert.Thumbprint);
                        var tspath = configuration.SecurityConfiguration.TrustedPeerCertificates.StorePath;
                        string fn = System.IO.Path.GetFileName(filepath);
                        var dir = System.IO.Path.Combine(tspath, "certs");
                        string dest1 = System.IO.Path.Combine(dir, fn);
                        // The configured path can contain the %CommonApplicationData% token, which
                        // File methods do not expand, so it is replaced with the real folder.
                        dest1 = dest1.Replace("%CommonApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

                        // Only the public certificate is written. The write comes before the
                        // delete, so a failed write throws and leaves the rejected file in place.
                        File.WriteAllBytes(dest1, cert.Export(X509ContentType.Cert));
                        File.Delete(filepath);

                        // Both stores are reread so that the moved certificate now shows the
                        // trusted status.
                        listCertificates.Items.Clear();

                        LoadCertificates(configuration.SecurityConfiguration.RejectedCertificateStore.OpenStore().Enumerate().Result, sRejected);
                        LoadCertificates(configuration.SecurityConfiguration.TrustedPeerCertificates.GetCertificates().Result, sTrusted);
                    }
                    catch
                    {
                        
                    }
                }
            }
        }






        private void listCertificates_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This is the same rule that buttonTrust_Click checks again before it acts.
            buttonTrust.Enabled = listCertificates.SelectedItems.Count == 1 && listCertificates.SelectedItems[0].SubItems[0].Text == sRejected;
        }




        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Certificates));
            this.listCertificates = new System.Windows.Forms.ListView();
            this.colStatus = new System.Windows.Forms.ColumnHeader();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colOrg = new System.Windows.Forms.ColumnHeader();
            this.buttonTrust = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listCertificates
            // 
            resources.ApplyResources(this.listCertificates, "listCertificates");
            this.listCertificates.AutoArrange = false;
            this.listCertificates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colStatus,
            this.colName,
            this.colOrg});
            this.listCertificates.FullRowSelect = true;
            this.listCertificates.GridLines = true;
            this.listCertificates.HideSelection = false;
            this.listCertificates.MultiSelect = false;
            this.listCertificates.Name = "listCertificates";
            this.listCertificates.UseCompatibleStateImageBehavior = false;
            this.listCertificates.View = System.Windows.Forms.View.Details;
            this.listCertificates.SelectedIndexChanged += new System.EventHandler(this.listCertificates_SelectedIndexChanged);
            // 
            // colStatus
            // 
            resources.ApplyResources(this.colStatus, "colStatus");
            // 
            // colName
            // 
            resources.ApplyResources(this.colName, "colName");
            // 
            // colOrg
            // 
            resources.ApplyResources(this.colOrg, "colOrg");
            // 
            // buttonTrust
            // 
            resources.ApplyResources(this.buttonTrust, "buttonTrust");
            this.buttonTrust.Name = "buttonTrust";
            this.buttonTrust.UseVisualStyleBackColor = true;
            this.buttonTrust.Click += new System.EventHandler(this.buttonTrust_Click);
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // Certificates
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.listCertificates);
            this.Controls.Add(this.buttonTrust);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Certificates";
            this.ShowIcon = false;
            this.ResumeLayout(false);

        }


        #endregion

    }
}
