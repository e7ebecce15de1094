/*
 * Builds a fixed-size modal dialog entirely in code, starting from the given URL and security
 * flag. The OK button's Click handler copies the entered values into URL and Sec, and the button's
 * DialogResult then closes the form. Closing any other way leaves both properties unset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// Asks for the server URL and whether to connect with security. After ShowDialog, URL is null
    /// when cancelled and otherwise the text entered; Sec is the check box state, null when
    /// cancelled.
    /// </summary>
    public class ServerURL : Form
    {
        TextBox textURL;
        CheckBox checkSecurity;

        public string URL { get; private set; }

        public bool? Sec { get; private set; }

        public ServerURL(string url, bool security)
        {
            Text = "Server URL";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // With a width of 420, the text box spans x 12 to 408, and the two 75-wide buttons at
            // x 252 and 333 end at 327 and 408, so the buttons line up with the text box's right
            // edge.
            ClientSize = new Size(420, 110);

            Label label = new Label();
            label.Text = "OPC UA server URL:";
            label.AutoSize = true;
            label.Location = new Point(12, 12);

            textURL = new TextBox();
            // A null URL shows an empty box.
            textURL.Text = url ?? "";
            textURL.Location = new Point(12, 32);
            textURL.Size = new Size(396, 20);
            textURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            checkSecurity = new CheckBox();
            checkSecurity.Text = "Security";
            checkSecurity.Checked = security;
            checkSecurity.AutoSize = true;
            checkSecurity.Location = new Point(12, 62);

            Button buttonOK = new Button();
            buttonOK.Text = "OK";
            // The Click handler runs before the DialogResult closes the form, so ShowDialog
            // returns OK with URL and Sec already filled in.
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(252, 76);
            buttonOK.Size = new Size(75, 23);
            buttonOK.Click += ButtonOK_Click;

            Button buttonCancel = new Button();
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(333, 76);
            buttonCancel.Size = new Size(75, 23);

            Controls.Add(label);
            Controls.Add(textURL);
            Controls.Add(checkSecurity);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            // Enter clicks OK through the button, so the values are copied as well; Escape cancels
            // and copies nothing.
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // The text is taken as typed, without trimming or checks, so OK with an empty box
            // returns an empty string rather than null.
            URL = textURL.Text;
            Sec = checkSecurity.Checked;
        }
    }
}
