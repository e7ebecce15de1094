using System.Drawing;
using System.Windows.Forms;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// A small borderless "Please wait…" window shown while connecting. The caller sets Location
    /// before Show.
    /// </summary>
    public class WaitDialog : Form
    {
        public WaitDialog()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(200, 60);

            Label label = new Label();
            label.Text = "Please wait…";
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.BorderStyle = BorderStyle.FixedSingle;
            label.Dock = DockStyle.Fill;
            Controls.Add(label);
        }
    }
}
