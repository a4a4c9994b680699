using System.Windows.Forms;

namespace BrivaTec.Widgets.MsgBox
{
    /// <summary>
    /// Shows a message to the user and returns the button chosen.
    /// </summary>
    public interface IMessageBox
    {
        DialogResult Show(string text, string caption);
    }
}
