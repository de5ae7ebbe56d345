namespace UcClient
{
	/// <summary>
	/// The buttons of the quick-access bar that open the panels; the bar declares its values.
	/// </summary>
	internal enum QabWindowsButtons
	{
		CallManager,
		Addressbook,
		Chat,
		ChatHistory,
		FunctionKeys,
		Redirections,
		IFmc,
		CallList,
		Voicemails,
		FaxList,
		Conferences
	}
}
