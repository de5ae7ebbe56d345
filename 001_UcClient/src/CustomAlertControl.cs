using System.ComponentModel;
using System.Drawing;
using DevExpress.XtraBars.Alerter;

namespace UcClient
{
	/// <summary>
	/// The pop-up that tells of a new chat message (a click on it opens the chat) or of an incoming
	/// call (its buttons accept or reject it).
	/// </summary>
	public class CustomAlertControl : AlertControl
	{
		public CustomAlertControl(IContainer container) : base(container)
		{
		}
	}

	/// <summary>
	/// What a chat pop-up shows, with the back colour of the panel it belongs to.
	/// </summary>
	public class MyAlertInfo : AlertInfo
	{
		public MyAlertInfo(string caption, string text, string hotTrackedText, Image image, object tag, Color backColor)
			: base(caption, text, hotTrackedText, image, tag)
		{
			BackColor = backColor;
		}

		public Color BackColor { get; }
	}
}
