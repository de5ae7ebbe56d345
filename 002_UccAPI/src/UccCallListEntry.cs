using System;
using System.Collections.Generic;
using System.Drawing;
using de.cyteren.integration.uci.java.v30;
using de.cyteren.integration.uci.java.v30.ipbx;
using java.util;
using String = System.String;
using de.cyteren.integration.uci.java.v30.types;
using System.Linq;
using System.Data.SQLite;
using java.sql;
using ikvm.extensions;
using DateTime = System.DateTime;
using Environment = System.Environment;

namespace UccAPI
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Descritbes a phone call.
	/// </summary>
	/// <seealso cref="UccCallingManager.GetCallList(DateTime,DateTime,UccCdrCallDirection,int)"/>
	[DataContract( Name="UccCallListEntry" )]
	public class UccCallListEntry
	{
		static Bitmap m_emptyBitmap = new Bitmap(1,1);

		/// <summary>
		/// Builds the entry from a call list record, resolving the group name through
		/// groupNameDictionary, which is keyed by group ID.
		/// </summary>
		internal UccCallListEntry(CallListEntry entry, Dictionary< String , String > groupNameDictionary)
		{
			// Any exception in here stops the copying, and every property not yet set keeps its
			// default value.
			try
			{
				Id = entry.getId();
				GroupId = entry.getGroupId();

				GroupName = string.Empty;
				IsGroupCall = entry.isGroupCall();
				VoicemailId = entry.getVoicemailId();


				if( string.IsNullOrEmpty( GroupId ) == false )
				{
					var groupName = String.Empty;
					// If the ID is missing, TryGetValue sets groupName to null, so GroupName ends
					// up null rather than empty.
					groupNameDictionary.TryGetValue( GroupId , out groupName);
					GroupName = groupName;
				}


				try
				{
					// The cast relies on the Java enum's ordinal order matching UccCdrCallResult
					// member by member. A null or failing result falls back to CdrMissed.
					CallResult = (UccCdrCallResult)entry.getResult().ordinal();
				}
				catch( Exception )
				{
					CallResult = UccCdrCallResult.CdrMissed;
				}

				try
				{
					// The cast relies on the same ordinal order as UccCdrCallDirection. A null or
					// failing direction falls back to CdrInbound.
					CallDirection = (UccCdrCallDirection)entry.getDirection().ordinal();
				}
				catch( Exception )
				{
					CallDirection = UccCdrCallDirection.CdrInbound;
				}


				CallDescription = entry.getCallDescription();
				// A missing number is taken as empty before trimming.
				CalledNumber = ( entry.getCalledNumber() ?? String.Empty ).Trim();
				CallerNumber = ( entry.getCallerNumber() ?? String.Empty ).Trim();

				Name = CallDescription;


				// We don't have much more information at hand here... try to
				// guess and fill it the save way.
				switch( CallDirection )
				{
				case UccCdrCallDirection.CdrInbound:
					Inbound = true;
					OwnNumber = CalledNumber;
					PhoneNumber = CallerNumber;
					break;
				case UccCdrCallDirection.CdrOutbound:
				// Every direction other than inbound is mapped the outbound way: the caller is our
				// own number and the callee is the peer.
				default:
					Inbound = false;
					OwnNumber = CallerNumber;
					PhoneNumber = CalledNumber;
					break;
				}


				if( String.IsNullOrEmpty( Name ) )
				{
					HasName = false;
				}
				else if( Name == "---" )
				{
					HasName = false;
				}
				else
				{
					HasName = true;
				}


				StartTime = UccUtils.ConvertUciTimestampWithAdjustment(entry.getStartTime());				
				// Timestamp always holds the same value as StartTime.
				Timestamp = StartTime;


				var seconds = entry.getDuration();

				// A negative duration is clamped to zero, so FormattedDuration never shows a
				// negative span.
				if( seconds < 0 )
				{
					seconds = 0;
				}

				// The duration is taken as delivered in seconds, e.g. 95 becomes 00:01:35, and is
				// not computed from timestamps.
				Duration = TimeSpan.FromSeconds( seconds );
				FormattedDuration = UccUtils.TimespanToString( Duration );
			}
			catch( Exception )
			{
			}
		}


		public override string ToString()
		{
			return String.Format( "{0}, {1}, CDR ID: {2} Peer number: {3}, Peer name: {4}, Own number: {5}, Group: {6}/{7}, Voicemail ID: {8}, Description: {9}, Timestamp: {10}, Duration: {11}" , CallDirection , CallResult , Id , PhoneNumber , Name , OwnNumber , GroupId , GroupName , VoicemailId , CallDescription , Timestamp , Duration );
		}


		/// <summary>
		/// Unique call ID.
		/// </summary>
		[DataMember]
		public String Id { get; set; }


		/// <summary>
		/// If the call is a group call that was received on behalf of a certain
		/// group, this is the group ID.
		/// </summary>
		[DataMember]
		public String GroupId { get; set; }


		/// <summary>
		/// Same as <c>GroupId</c>, but as name.
		/// </summary>
		[DataMember]
		public String GroupName { get; set; }


		[DataMember]
		public String VoicemailId { get; set; }


		/// <summary>
		/// Peer name.
		/// </summary>
		[DataMember]
		public String Name { get; set; }


		/// <summary>
		/// True if the phone number has associated information (e.g. a name)
		/// available.
		/// </summary>
		[DataMember]
		public Boolean HasName { get; set; }


		/// <summary>
		/// Peer number. If we received the call, this is the caller number, if
		/// we did this, this is the callee.
		/// </summary>
		[DataMember]
		public String PhoneNumber { get; set; }


		[DataMember]
		public string OwnNumber { get; set; }


		[DataMember]
		public String CallerNumber { get; set; }


		[DataMember]
		public String CalledNumber { get; set; }


		[DataMember]
		public String CallDescription { get; set; }


		/// <summary>
		/// Time the call started; always the time the call was created.
		/// </summary>
		[DataMember]
		public DateTime StartTime { get; set; }


		/// <summary>
		/// Timestamp of the entry; the start time of the call.
		/// </summary>
		[DataMember]
		public DateTime Timestamp { get; set; }


		/// <summary>
		/// Number of seconds of the phone call. Provided by CyteRen.
		/// DO NOT CALCULATE explicitly because of timezone fallacies.
		/// </summary>
		[DataMember]
		public TimeSpan Duration { get; set; }


		/// <summary>
		/// Amount of <c>Duration</c> as string.
		/// </summary>
		[DataMember]
		public String FormattedDuration { get; set; }


		/// <summary>
		/// Inbound (true) or outbound (false) call, taken from the call direction.
		/// </summary>
		[DataMember]
		public Boolean Inbound { get; set; }


		[DataMember]
		public Boolean IsGroupCall { get; set; }


		/// <summary>
		/// Call direction for the call.
		/// </summary>
		[DataMember]
		public UccCdrCallDirection CallDirection { get; set; }


		/// <summary>
		/// Call result; this parameter shows what happened to the call.
		/// </summary>
		[DataMember]
		public UccCdrCallResult CallResult { get; set; }

	}
}
