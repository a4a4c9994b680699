/*
 * Shows a standard MessageBox tied to an owner window and returns the button chosen, moving the
 * call to the invoker's thread when the caller is on another thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrivaTec.Widgets.MsgBox
{
    /// <summary>
    /// A MessageBox owned by the owner window, shown on the invoker's thread.
    /// </summary>
    public class WinFormMessageBox : IMessageBox
    {
        private IWin32Window _owner;
        private ISynchronizeInvoke _invoker;

        public WinFormMessageBox(IWin32Window owner, ISynchronizeInvoke invoker)
        {
            _owner = owner;
            _invoker = invoker;
        }

        public DialogResult Show(string text, string caption)
        {
            Func<DialogResult> show = () => MessageBox.Show(_owner, text, caption);
            // With no invoker, or when already on its thread, the box opens on the calling thread.
            // Invoke blocks until the box closes and passes its DialogResult back.
            if (_invoker != null && _invoker.InvokeRequired)
            {
                return (DialogResult)_invoker.Invoke(show, null);
            }
            return show();
        }
    }
}
