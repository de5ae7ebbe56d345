using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace UcClient
{
	/// <summary>
	/// The scrolling list of the chat bubbles of one session, oldest on top.
	/// </summary>
	public class ChatMessageFlowLayoutPanel : FlowLayoutPanel
	{
		public ChatMessageFlowLayoutPanel()
		{
			FlowDirection = FlowDirection.TopDown;
			WrapContents = false;
			AutoScroll = true;
			DoubleBuffered = true;
		}

		internal IEnumerable<VisualChatMessage> Messages
		{
			get
			{
				foreach (Control control in Controls)
				{
					if (control is VisualChatMessage message)
					{
						yield return message;
					}
				}
			}
		}

		/// <summary>
		/// Copies the selected text of all bubbles; text from more than one message part gets
		/// time and author. Without a selection the message of the given bubble is copied.
		/// </summary>
		internal void CopySelectedTextToClipboard(VisualChatMessage source)
		{
			int partsWithSelection = 0;
			foreach (VisualChatMessage message in Messages)
			{
				partsWithSelection += message.GetCountOfMessagePartsWithSelection();
			}

			if (partsWithSelection == 0)
			{
				PutText(source?.CopyFullMessageToString());
				return;
			}

			List<string> lines = new List<string>();
			foreach (VisualChatMessage message in Messages)
			{
				string text = message.CopySelectedMessageTextToString(partsWithSelection > 1);
				if (!string.IsNullOrEmpty(text))
				{
					lines.Add(text);
				}
			}
			PutText(string.Join(Environment.NewLine, lines));
		}

		/// <summary>Copies every message with time and author.</summary>
		internal void CopyAllMessagesToClipboard()
		{
			List<string> lines = new List<string>();
			foreach (VisualChatMessage message in Messages)
			{
				string text = message.CopyFullMessageToString();
				if (!string.IsNullOrEmpty(text))
				{
					lines.Add(text);
				}
			}
			PutText(string.Join(Environment.NewLine, lines));
		}

		static void PutText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			KeyboardHelper.PutClipboardText(text);
		}
	}
}
