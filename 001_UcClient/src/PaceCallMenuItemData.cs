namespace UcClient
{
	/// <summary>
	/// What a menu item to call a number from a chosen phone carries.
	/// </summary>
	internal class PaceCallMenuItemData
	{
		internal PaceCallMenuItemData(string phoneNumber, string phoneId)
		{
			PhoneNumber = phoneNumber;
			PhoneId = phoneId;
		}

		internal string PhoneNumber { get; }

		internal string PhoneId { get; }
	}
}
