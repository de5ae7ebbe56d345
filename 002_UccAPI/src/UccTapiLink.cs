/*
 * Connects local telephony-API peers to the server connection. The base class hands over each
 * parsed request, and OnCommandReceived maps its command element to one server-connection call.
 * The Send methods build XML event strings and broadcast them to every connected peer, each event
 * carrying the Windows user name. Enum values are turned into fixed text names before they are
 * written. Every handler catches and logs its own exceptions, so a bad request or a failed event
 * never reaches the socket loop.
 */
using System;
using System.Net.Sockets;
using System.Security;
using System.Xml;
using NLog;

namespace UccAPI
{
  public class UccTapiLink : UccTcpLink
  {
    private readonly UccServerConnection m_serverConnection;

    private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

    // Note: Current TAPI's peer name is derived from current user name
    private readonly string m_windowsUserName = Environment.UserName;

    /// <summary>
    /// The server connection receives every command and supplies the connection state reported in
    /// events.
    /// </summary>
    internal UccTapiLink(UccServerConnection serverConnection)
    {
      m_serverConnection = serverConnection;
    }

    #region UccTcpLink

    /// <summary>
    /// A peer gets the current connection state right after connecting, before it sends any
    /// request.
    /// </summary>
    protected override void OnPeerConnected()
    {
      SendConnectionStateEvent();
    }

    /// <summary>
    /// The base class calls this one request at a time, in arrival order. The element name selects
    /// the action, and unknown names are ignored. A missing attribute makes the attribute indexer
    /// return null, so reading Value throws and the command is logged and dropped without a reply.
    /// </summary>
    protected override void OnCommandReceived(XmlNode commandNode)
    {
      if (commandNode?.Attributes == null) return;

      try
      {
        var commandName = commandNode.Name;

        switch (commandName)
        {
          case "placeCall":
          {
            // The requested call id from the peer is forwarded unchanged, together with a source
            // tag marking the number as coming from the telephony API.
            var number = commandNode.Attributes["number"].Value;
            var requestedUciCallId = commandNode.Attributes["requestedUciCallId"].Value;

            m_serverConnection.PhoneClient.PlaceCallEx(number, string.Empty, UccPhoneNumberSource.IsFromTapi, true, requestedUciCallId);
            break;
          }
          case "acceptCall":
          {
            var uciCallId = commandNode.Attributes["uciCallId"].Value;

            m_serverConnection.AcceptCall(uciCallId);
            break;
          }
          case "holdCall":
          {
            var uciCallId = commandNode.Attributes["uciCallId"].Value;

            m_serverConnection.Hold(uciCallId);
            break;
          }
          case "resumeCall":
          {
            var uciCallId = commandNode.Attributes["uciCallId"].Value;

            m_serverConnection.Resume(uciCallId, string.Empty);
            break;
          }
          case "transferCall":
          {
            var uciCallId = commandNode.Attributes["uciCallId"].Value;
            // NOTE: uciCallOnHoldId is not used in older versions, but required to resume/unhold the call on hold when required 
            var uciCallOnHoldId = commandNode.Attributes["uciCallOnHoldId"].Value;
          
            // Both ids are read as required attributes, so a request without uciCallOnHoldId fails
            // before Transfer is called.
            m_serverConnection.Transfer(uciCallId, uciCallOnHoldId);
            break;
          }
          case "forwardCall":
          {
            var uciCallId = commandNode.Attributes["uciCallId"].Value;
            var number = commandNode.Attributes["number"].Value;

            m_serverConnection.Forward(uciCallId, number);
            break;
          }
          case "placeConsultationCall":
          {
            var uciCallId = commandNode.Attributes["uciCallId"].Value;
            var number = commandNode.Attributes["number"].Value;
            
            m_serverConnection.PlaceConsultationCallEx(number, uciCallId, UccPhoneNumberSource.IsFromTapi);
            break;
          }
          case "playDtmf":
          {
            var uciCallId = commandNode.Attributes["uciCallId"].Value;
            var digits = commandNode.Attributes["digits"].Value;

            m_serverConnection.PlayDtmf(uciCallId, digits);
            break;
          }
          case "hangupCall":
          {
            var uciCallId = commandNode.Attributes["uciCallId"].Value;

            m_serverConnection.HangupCall(uciCallId);
            break;
          }
          case "KeepAlive":
          {
            // KeepAlive is answered by echoing its id in a KeepAlive event, which goes to all
            // connected peers, not only the one that asked.
            var id = commandNode.Attributes["id"].Value;
            var xmlString = $"<event><KeepAlive id='{id}'/></event>";

            SendXmlStringToPeers(xmlString);
            break;
          }
        }
      }
      catch(Exception e)
      {
        m_logger.ErrorException("", e);
      }
    }

    #endregion

    #region Send event messages

    /// <summary>
    /// Reports two flags, each True only in the logged-in state. Booleans format as "True" or
    /// "False", for example uciConnected='True' sipConnected='False'.
    /// </summary>
    internal void SendConnectionStateEvent()
    {
      try
      {
        var uciConnected = m_serverConnection.ConnectionState() == UccServerConnectionState.ConnectionStateLoggedIn;
        var sipConnected = m_serverConnection.SipConnectionState() == UccSipConnectionState.SipConnectionStateLoggedIn;

        var xmlString = $"<event><ConnectionState uciConnected='{uciConnected}' sipConnected='{sipConnected}' windowsUser='{m_windowsUserName}' /></event>";

        SendXmlStringToPeers(xmlString);
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }
    }

    /// <summary>
    /// Gives the fixed name written into events; any state not listed yields "unknown", and
    /// XmlForwardType below works the same way.
    /// </summary>
    private string XmlCallState(UccCallState callState)
    {
      switch (callState)
      {
        case UccCallState.CallStateNone:
          return "None";
        case UccCallState.CallStateIncoming:
          return "Incoming";
        case UccCallState.CallStateOutgoing:
          return "Outgoing";
        case UccCallState.CallStateRinging:
          return "Ringing";
        case UccCallState.CallStateRingback:
          return "Ringback";
        case UccCallState.CallStateConnected:
          return "Connected";
        case UccCallState.CallStateParked:
          return "Parked";
        case UccCallState.CallStateConferenceActive:
          return "ConferenceActive";
        case UccCallState.CallStateLoginLogout:
          return "LoginLogout";
        case UccCallState.CallStateMusicOnHoldTest:
          return "MusicOnHoldTest";
        case UccCallState.CallStateVoicemailLinked:
          return "VoicemailLinked";
        case UccCallState.CallStateVoicemailMain:
          return "VoicemailMain";
        case UccCallState.CallStateConsult:
          return "Consult";
        case UccCallState.CallStateConferenceConsult:
          return "ConferenceConsult";
        case UccCallState.CallStateConferenceInactive:
          return "ConferenceInactive";
        case UccCallState.CallStateCCBS:
          return "CCBS";
        case UccCallState.CallStateHangup:
          return "Hangup";
      }

      return "unknown";
    }

    private string XmlForwardType(UccForwardType forwardType)
    {
      switch (forwardType)
      {
        case UccForwardType.NONE:
          return "NONE";
        case UccForwardType.CFI:
          return "CFI";
        case UccForwardType.CFU:
          return "CFU";
        case UccForwardType.CFB:
          return "CFB";
        case UccForwardType.CFNR:
          return "CFNR";
        case UccForwardType.PICKUP:
          return "PICKUP";
        case UccForwardType.BLINDTRANSFER:
          return "BLINDTRANSFER";
        case UccForwardType.TRANSFER:
          return "TRANSFER";
        case UccForwardType.BL_BACK:
          return "BL_BACK";
      }

      return "unknown";
    }

    /// <summary>
    /// Builds one CallState element with Self, Peer and Forwarder children, each on its own line,
    /// and broadcasts it. The ids and flags on the root element are taken straight from the call
    /// object.
    /// </summary>
    internal void SendCallStateEvent(UccCall uccCall)
    {
      try
      {
        // Names and numbers are XML-escaped before they are inserted as attribute values.
        var xmlString = $"<event><CallState uciCallId='{uccCall.UciCallId}' callState='{XmlCallState(uccCall.CallState)}' isCaller='{uccCall.IsCaller}' windowsUser='{m_windowsUserName}' isBusyAndCCBSPossible='{uccCall.IsBusyAndCcbsPossible}' callReason='{uccCall.CallReason}' asteriskCause='{uccCall.AsteriskCause}' >{Environment.NewLine}";

        xmlString += $"<Self number='{XmlEscape(uccCall.OwnNumberTapi)}' name='{XmlEscape(uccCall.OwnName)}' />{Environment.NewLine}";
        xmlString += $"<Peer number='{XmlEscape(uccCall.PeerNumberTapi)}' name='{XmlEscape(uccCall.PeerName)}' />{Environment.NewLine}";
        xmlString += $"<Forwarder number='{XmlEscape(uccCall.ForwarderNumberTapi)}' name='{XmlEscape(uccCall.ForwarderName)}' forwardType='{XmlForwardType(uccCall.ForwardType)}' />{Environment.NewLine}";
        xmlString += "</CallState></event>";

        SendXmlStringToPeers(xmlString);
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }
    }

    /// <summary>
    /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, " and ' with entity references, so a name
    /// like A&amp;B becomes A&amp;amp;B. A null value ends up as an empty attribute.
    /// </summary>
    private static string XmlEscape(object value)
    {
      return SecurityElement.Escape(value?.ToString());
    }

    /// <summary>
    /// Sends the removal of one call id to all peers; the id is not looked up or checked.
    /// </summary>
    internal void SendCallRemovedEvent(string uciCallId)
    {
      try
      {
        var xmlString = $"<event><CallRemoved uciCallId='{uciCallId}' windowsUser='{m_windowsUserName}' /></event>";

        SendXmlStringToPeers(xmlString);
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }
    }

    /// <summary>
    /// Carries both the old and the new id in one event, so a peer can re-key the call it already
    /// tracks.
    /// </summary>
    internal void SendCallIdChangedEvent(string oldUciCallId, string newUciCallId)
    {
      try
      {
        var xmlString = $"<event><CallIdChanged oldUciCallId='{oldUciCallId}' newUciCallId='{newUciCallId}' windowsUser='{m_windowsUserName}'/></event>";

        SendXmlStringToPeers(xmlString);
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }
    }

    #endregion
  }
}
