using System;

namespace UcClient
{
	/// <summary>
	/// One message of a chat bubble that holds several messages of the same author in a row,
	/// with the label that shows it once the bubble has built it.
	/// </summary>
	public class CombinedMessagePart
	{
		public CombinedMessagePart(string chatMessage, DateTime timestamp, bool isErrorMessage)
		{
			ChatMessage = chatMessage;
			Timestamp = timestamp;
			ShortTimeString = timestamp.ToShortTimeString();
			IsErrorMessage = isErrorMessage;
		}

		public string ChatMessage { get; }

		public DateTime Timestamp { get; }

		public string ShortTimeString { get; }

		public bool IsErrorMessage { get; }

		internal VisualHyperlinkLabelControl TextBoxMessage { get; set; }
	}
}
