using System.Windows.Forms;

namespace WM3Ctrl;

/// <summary>
/// Message box owned by the given window, so it shows in front of the controller form.
/// </summary>
public static class MessageBoxEx
{
	public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
	{
		return MessageBox.Show(owner, text, caption, buttons, icon);
	}
}
