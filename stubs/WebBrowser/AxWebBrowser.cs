// Stand-in for the Internet Explorer ActiveX browser control (AxSHDocVw.AxWebBrowser), which does not
// exist here. It holds only the members the assay code calls: Navigate reads a local page at once,
// Document gives that page with its body, the control shows the body's text, and ExecWB's Save As
// writes the page to a file the user picks; print and print preview do nothing.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using mshtml;
using SHDocVw;

namespace AxSHDocVw
{
	/// <summary>
	/// A read-only text box that shows the text of the page it was navigated to.
	/// </summary>
	public class AxWebBrowser : TextBox, ISupportInitialize
	{
		private HTMLDocumentClass document;
		private string location = "";

		public AxWebBrowser()
		{
			Multiline = true;
			ReadOnly = true;
			ScrollBars = ScrollBars.Vertical;
			BackColor = SystemColors.Window;
		}

		/// <summary>
		/// The control's saved state; kept but not used.
		/// </summary>
		public AxHost.State OcxState { get; set; }

		/// <summary>
		/// The page shown, an HTMLDocumentClass, or null before the first navigation.
		/// </summary>
		public object Document
		{
			get { return document; }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>
		/// Loads the local file URL names (a path or a file: URL) and shows it. A file that
		/// cannot be read gives a page that says so.
		/// </summary>
		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			location = URL.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(URL).LocalPath : URL;
			string html;
			try
			{
				html = File.ReadAllText(location);
			}
			catch (Exception ex)
			{
				html = "<html><body>The page could not be loaded: " + WebUtility.HtmlEncode(ex.Message) + "</body></html>";
			}
			document = new HTMLDocumentClass(html);
			document.Changed += new EventHandler(OnDocumentChanged);
			ShowBody();
		}

		/// <summary>
		/// Save As asks for a file and writes the page there; print and print preview do nothing.
		/// </summary>
		public void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
		{
			if (cmdID != OLECMDID.OLECMDID_SAVEAS || document == null)
			{
				return;
			}
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "HTML files (*.html;*.htm)|*.html;*.htm|All files (*.*)|*.*";
			dialog.FileName = Path.GetFileName(location.Replace('\\', '/'));
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				File.WriteAllText(dialog.FileName, document.Html);
			}
		}

		private void OnDocumentChanged(object sender, EventArgs e)
		{
			ShowBody();
		}

		// Shows the body as text: scripts and styles dropped, blocks and rows on lines of their
		// own, cells separated by tabs, other tags removed and entities decoded.
		private void ShowBody()
		{
			string s = Regex.Replace(document.body.innerHTML, @"<(script|style)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			s = Regex.Replace(s, @"\s+", " ");
			s = Regex.Replace(s, @"<br\s*/?>|</?(p|div|tr|table|h\d|li|ul|ol)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			s = Regex.Replace(s, @"</t[dh]\s*>", "\t", RegexOptions.IgnoreCase);
			s = WebUtility.HtmlDecode(Regex.Replace(s, @"<[^>]*>", ""));
			s = Regex.Replace(s, @" *\n[ \n]*", "\n").Trim();
			Text = s.Replace("\n", "\r\n");
		}
	}
}
