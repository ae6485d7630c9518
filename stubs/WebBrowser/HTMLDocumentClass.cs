// Stand-in for the Internet Explorer HTML document interop (mshtml), which does not exist here. It
// holds only what the assay code uses: a document whose body's innerHTML can be read and replaced.
using System;

namespace mshtml
{
	/// <summary>
	/// An element of a page; only its inner HTML is used.
	/// </summary>
	public interface IHTMLElement
	{
		string innerHTML { get; set; }
	}

	/// <summary>
	/// A loaded page, split around its body: the text up to and including the body's start tag,
	/// the body's content and the rest.
	/// </summary>
	public class HTMLDocumentClass
	{
		private string head;
		private string tail;
		private BodyElement bodyElement;

		/// <summary>
		/// Raised when the body's content is replaced.
		/// </summary>
		public event EventHandler Changed;

		public HTMLDocumentClass(string html)
		{
			string lower = html.ToLowerInvariant();
			int open = lower.IndexOf("<body");
			int openEnd = open < 0 ? -1 : lower.IndexOf('>', open);
			if (openEnd < 0)
			{
				head = "<html><body>";
				tail = "</body></html>";
				bodyElement = new BodyElement(this, html);
				return;
			}
			int close = lower.IndexOf("</body", openEnd);
			if (close < 0)
			{
				close = html.Length;
			}
			head = html.Substring(0, openEnd + 1);
			tail = html.Substring(close);
			bodyElement = new BodyElement(this, html.Substring(openEnd + 1, close - openEnd - 1));
		}

		public IHTMLElement body
		{
			get { return bodyElement; }
		}

		/// <summary>
		/// The whole page as it stands now.
		/// </summary>
		public string Html
		{
			get { return head + bodyElement.innerHTML + tail; }
		}

		private class BodyElement : IHTMLElement
		{
			private HTMLDocumentClass document;
			private string html;

			public BodyElement(HTMLDocumentClass document, string html)
			{
				this.document = document;
				this.html = html;
			}

			public string innerHTML
			{
				get { return html; }
				set
				{
					html = value ?? "";
					if (document.Changed != null)
					{
						document.Changed(document, EventArgs.Empty);
					}
				}
			}
		}
	}
}
