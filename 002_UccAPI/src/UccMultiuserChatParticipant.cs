/*
 * Holds one multiuser chat participant as a jabber id and a display name, both settable and
 * serialized as data members.
 */
namespace UccAPI
{
	using System.ComponentModel.DataAnnotations;
	using System.Runtime.Serialization;

	/// <summary>
	/// The Name argument fixes the serialized contract name to the class name.
	/// </summary>
	[DataContract(Name = "UccMultiuserChatParticipant")]
	public class UccMultiuserChatParticipant
	{
		///
		/// <summary>
		/// Constuructor 
		/// </summary>
		//---------------------------------------------------------------------
		public UccMultiuserChatParticipant(string jabberId, string name)
		{
			JabberId = jabberId;
			Name = name;
		}

		#region Properties
		//---------------------------------------------------------------------
		[DataMember]
		public string JabberId { get; set; }

		//---------------------------------------------------------------------
		[DataMember]
		public string Name { get; set; }
		#endregion Properties
	}
}
