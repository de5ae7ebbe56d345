namespace UcClient
{
	/// <summary>
	/// The panels the main window can show, one dock panel each.
	/// </summary>
	public enum WidgetTypes
	{
		WidgetCallManager,
		WidgetAddressbook,
		WidgetFunctionKeys,
		WidgetChatManager,
		WidgetChatHistory,
		WidgetRedirections,
		WidgetIFmc,
		WidgetCallList,
		WidgetVoicemailList,
		WidgetFaxList,
		WidgetConferences
	}

	/// <summary>
	/// A panel widget of the main window; it says which panel it is.
	/// </summary>
	public interface InterfaceWidget
	{
		WidgetTypes WidgetType { get; }
	}
}
