using System.Windows.Forms;

namespace CwOpcUaEndpoint
{
    /// <summary>
    /// A TreeView that ignores double clicks, so a double click on a check box can not toggle it
    /// past the BeforeCheck handler.
    /// </summary>
    public class TreeViewDisDclick : TreeView
    {
        const int WM_LBUTTONDBLCLK = 0x203;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDBLCLK)
            {
                m.Result = System.IntPtr.Zero;
                return;
            }
            base.WndProc(ref m);
        }
    }
}
