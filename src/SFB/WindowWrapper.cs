/*
 * Wraps a native window handle in IWin32Window so Windows Forms calls can take it as owner.
 */
using System.Windows.Forms;

namespace SFB 
{
    public class WindowWrapper : IWin32Window 
    {
        public WindowWrapper(System.IntPtr handle) { _hwnd = handle; }
        public System.IntPtr Handle
        {
            get { return _hwnd; }
        }
 
        private System.IntPtr _hwnd;
    }
}
