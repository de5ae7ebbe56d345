/*
 * Copies a call's state, field by field, out of the internal call object into get-only properties
 * when it is built, so whoever receives it reads the values of that moment. The constructor is
 * internal, so only code in this assembly builds these, each time from a UccCallInternal. Every
 * property has only a getter and is set once in the constructor. A property added here must also
 * be assigned there, or it keeps its type's default: null, false, 0 or DateTime.MinValue.
 */
using System;

namespace UccAPI
{
    /// <summary>
    /// A snapshot of one call, handed to the client with the call events. Later changes of the
    /// call come as new snapshots; this one never changes.
    /// </summary>
    public class UccCall
    {
        /// <summary>
        /// Reads each value from call once and keeps no reference to call itself, so later changes
        /// to the internal object do not reach this snapshot. Every copied value is a string, bool,
        /// int, enum or DateTime, so nothing shared and changeable is carried over.
        /// </summary>
        internal UccCall(UccCallInternal call)
        {
            UciCallId = call.UciCallId;
            CallState = call.CallState;
            FriendlyCallState = call.FriendlyCallState;
            IsCaller = call.IsCaller;
            OwnNumber = call.OwnNumber;
            OwnNumberCanonical = call.OwnNumberCanonical;
            OwnNumberTapi = call.OwnNumberTapi;
            OwnName = call.OwnName;
            PeerNumber = call.PeerNumber;
            // The peer number comes in several forms side by side. This class only copies them and
            // derives none of them, so their contents depend entirely on UccCallInternal.
            PeerNumberWithoutPublicAccessPrefix = call.PeerNumberWithoutPublicAccessPrefix;
            PeerNumberWithoutOwnCountryCode = call.PeerNumberWithoutOwnCountryCode;
            PeerNumberCanonical = call.PeerNumberCanonical;
            PeerNumberTapi = call.PeerNumberTapi;
            PeerName = call.PeerName;
            HasPeerName = call.HasPeerName;
            PeerJabberId = call.PeerJabberId;
            AvatarHash = call.AvatarHash;
            ResolvedPeerImagePath = call.ResolvedPeerImagePath;
            AssertedIdentity = call.AssertedIdentity;
            ForwardType = call.ForwardType;
            ForwarderNumber = call.ForwarderNumber;
            ForwarderNumberTapi = call.ForwarderNumberTapi;
            ForwarderNumberCanonical = call.ForwarderNumberCanonical;
            ForwarderName = call.ForwarderName;
            // ConnectedTimestamp and WasConnected are copied separately, so whether they agree
            // depends on UccCallInternal.
            ConnectedTimestamp = call.ConnectedTimestamp;
            WasConnected = call.WasConnected;
            GroupId = call.GroupId;
            IsGroupCall = call.IsGroupCall;
            ConferenceRoomId = call.ConferenceRoomId;
            IsConferenceAdmin = call.IsConferenceAdmin;
            IsOrWasConferenceCall = call.IsOrWasConferenceCall;
            IsConsultationCall = call.IsConsultationCall;
            // ReferenceCallForConsultation is a string copied as it stands, not a link to another
            // snapshot.
            ReferenceCallForConsultation = call.ReferenceCallForConsultation;
            IsRecorded = call.IsRecorded;
            IsRecorder = call.IsRecorder;
            IsRecordOwner = call.IsRecordOwner;
            IsCcbsCall = call.IsCcbsCall;
            IsBusyAndCcbsPossible = call.IsBusyAndCcbsPossible;
            CcbsCallState = call.CcbsCallState;
            CallReason = call.CallReason;
            AsteriskCause = call.AsteriskCause;
            HasLocalSipPhoneCall = call.HasLocalSipPhoneCall;
            LocalSipCallId = call.LocalSipCallId;
            IsSipCallMuted = call.IsSipCallMuted;
            CanAcceptSwitchPhone = call.CanAcceptSwitchPhone;
            DoorlineCamUrl = call.DoorlineCamUrl;
            DoorlineDtmfCode = call.DoorlineDtmfCode;
            DoorlineImageProviderId = call.DoorlineImageProviderId;
            IsReceivingVideo = call.IsReceivingVideo;
            IsTransmittingVideo = call.IsTransmittingVideo;
            HWndPeerVideo = call.HWndPeerVideo;
            PeerVideoWidth = call.PeerVideoWidth;
            PeerVideoHeight = call.PeerVideoHeight;
            VideoCaptureDevice = call.VideoCaptureDevice;
        }

        /// <summary>
        /// Interpolation turns a null value into an empty text. An id "42", peer number "100" and
        /// name "Anna" give "42 &lt;state&gt; peer 100 (Anna)". With no peer name the text ends in
        /// "()".
        /// </summary>
        public override string ToString()
        {
            return $"{UciCallId} {CallState} peer {PeerNumber} ({PeerName})";
        }

        /// <summary>
        /// UciCallId is the first part of ToString's text.
        /// </summary>
        public string UciCallId { get; }
        public UccCallState CallState { get; }
        public string FriendlyCallState { get; }
        public bool IsCaller { get; }
        public string OwnNumber { get; }
        public string OwnNumberCanonical { get; }
        public string OwnNumberTapi { get; }
        public string OwnName { get; }
        public string PeerNumber { get; }
        public string PeerNumberWithoutPublicAccessPrefix { get; }
        public string PeerNumberWithoutOwnCountryCode { get; }
        public string PeerNumberCanonical { get; }
        public string PeerNumberTapi { get; }
        public string PeerName { get; }
        public bool HasPeerName { get; }
        public string PeerJabberId { get; }
        public string AvatarHash { get; }
        public string ResolvedPeerImagePath { get; }
        public string AssertedIdentity { get; }
        public UccForwardType ForwardType { get; }
        public string ForwarderNumber { get; }
        public string ForwarderNumberTapi { get; }
        public string ForwarderNumberCanonical { get; }
        public string ForwarderName { get; }
        public DateTime ConnectedTimestamp { get; }
        public bool WasConnected { get; }
        public string GroupId { get; }
        public bool IsGroupCall { get; }
        public string ConferenceRoomId { get; }
        public bool IsConferenceAdmin { get; }
        public bool IsOrWasConferenceCall { get; }
        public bool IsConsultationCall { get; }
        public string ReferenceCallForConsultation { get; }
        public bool IsRecorded { get; }
        public bool IsRecorder { get; }
        public bool IsRecordOwner { get; }
        public bool IsCcbsCall { get; }
        public bool IsBusyAndCcbsPossible { get; }
        public UccCcbsCallState CcbsCallState { get; }
        public int CallReason { get; }
        public int AsteriskCause { get; }
        public bool HasLocalSipPhoneCall { get; }
        public string LocalSipCallId { get; }
        public bool IsSipCallMuted { get; }
        public bool CanAcceptSwitchPhone { get; }
        public string DoorlineCamUrl { get; }
        public string DoorlineDtmfCode { get; }
        public int DoorlineImageProviderId { get; }
        public bool IsReceivingVideo { get; }
        public bool IsTransmittingVideo { get; }
        public int HWndPeerVideo { get; }
        public int PeerVideoWidth { get; }
        public int PeerVideoHeight { get; }
        public int VideoCaptureDevice { get; }
    }
}
