// Stand-in for the COM interop of Internet Explorer's WebBrowser ActiveX control, which Mono
// cannot host: a read-only text box that shows the file it is sent to, and saves it on Save As.
// Only what frmMain calls.
using System.IO;
using System.Windows.Forms;

namespace SHDocVw
{
	public enum OLECMDID
	{
		OLECMDID_SAVEAS = 4
	}

	public enum OLECMDEXECOPT
	{
		OLECMDEXECOPT_DODEFAULT = 0
	}
}

namespace AxSHDocVw
{
	public class AxWebBrowser : TextBox
	{
		public ContainerControl ContainingControl;

		public AxWebBrowser()
		{
			Multiline = true;
			ReadOnly = true;
			ScrollBars = ScrollBars.Both;
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void Navigate(string url, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			Text = File.ReadAllText(url);
		}

		public void ExecWB(SHDocVw.OLECMDID cmdID, SHDocVw.OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
		{
			if (cmdID == SHDocVw.OLECMDID.OLECMDID_SAVEAS)
			{
				SaveFileDialog fileDialog = new SaveFileDialog();
				if (fileDialog.ShowDialog() == DialogResult.OK)
				{
					File.WriteAllText(fileDialog.FileName, Text);
				}
				fileDialog.Dispose();
			}
		}
	}
}
