/*
 * Runs a loopback-only TCP listener that accepts several local peers. It reads each peer's bytes
 * into a per-connection buffer and forwards runs of complete requests to the sequential action
 * queue inherited from the base class. There the text is parsed as XML, and the first child of
 * each request element goes to the OnCommandReceived override; outgoing events reach every peer
 * through SendXmlStringToPeers. OpenLinkPort must run before any peer can connect. CloseLinkPort
 * sets a disposed flag that is never cleared, after which the socket callbacks, parsing and
 * sending all return without doing work.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using NLog;

namespace UccAPI
{
  public class UccTcpLink : UccSequentialActionProcessor
  {
    /// <summary>
    /// The listening socket; it is replaced whenever a bound socket has to move to another port.
    /// </summary>
    private Socket m_tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
    /// <summary>
    /// The port currently bound, or 0 when none is; OpenLinkPort compares against it to skip
    /// rebinding.
    /// </summary>
    private int m_tcpListenerPort;

    /// <summary>
    /// Size of each per-connection receive buffer; one read returns at most this many bytes, so
    /// longer requests arrive in pieces and are joined in the connection's UnparsedData.
    /// </summary>
    internal const int MaxReceiveBuffer = 2048;

    private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

    private readonly List<ConnectedTcpSocketParams> m_connectedTcpSocketParams = new List<ConnectedTcpSocketParams>();
    /// <summary>
    /// Collects request text across messages until a whole request can be parsed. OnMessageReceived
    /// writes it, and a rebind clears it.
    /// </summary>
    private string m_unparsedReceivedData = string.Empty;
    private bool m_isDisposed;

    internal UccTcpLink()
    {
    }

    #region Connection management

    /// <summary>
    /// Binds the listener to the loopback address on the given port and starts accepting. If that
    /// port is already bound, it returns true and does nothing; any other port drops the old
    /// binding first. On failure the port is reset to 0 and false is returned, so a later call with
    /// the same port tries again instead of being treated as no change.
    /// </summary>
    internal bool OpenLinkPort(int port)
    {
      try
      {
        m_logger.Trace($"{port}");

        // USER mode has changed: re-open socket with new port!
        if (port == m_tcpListenerPort)
        {
          m_logger.Trace("No change");
          return true;
        }

        m_tcpListenerPort = 0;

        if (m_tcpSocket.Connected)
        {
          try
          {
            m_tcpSocket.Disconnect(true);
          }
          catch (Exception e)
          {
            m_logger.ErrorException("", e);
          }
        }

        // A socket that has been bound cannot be bound again, so it is closed and replaced by a
        // fresh one before the new Bind.
        if (m_tcpSocket.IsBound)
        {
          m_tcpSocket.Close();
          m_tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        m_tcpSocket.DontFragment = false;
        m_tcpSocket.NoDelay = true;

        var ep = new IPEndPoint(IPAddress.Loopback, port);
        m_tcpSocket.Bind(ep);

        m_tcpListenerPort = port;
        m_logger.Trace($"Bound to TCP port {port}");

        m_unparsedReceivedData = string.Empty;

        // Up to 42 pending connections may wait in the backlog to be accepted.
        m_tcpSocket.Listen(42);
        m_tcpSocket.BeginAccept(OnConnectionAttempt, m_tcpSocket); // note: never call this more than once per connection !

        return true;
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);

        m_tcpListenerPort = 0;
      }

      return false;
    }

    /// <summary>
    /// Ends the link for good. The flag stops pending callbacks from doing more work, the listener
    /// is closed and set to null, and every peer socket is closed and removed from the list.
    /// </summary>
    internal void CloseLinkPort()
    {
      try
      {
        m_isDisposed = true;

        m_tcpListenerPort = 0;

        m_tcpSocket.Close();
        m_tcpSocket.Dispose();
        m_tcpSocket = null;

        CloseAndRemoveAllConnectedSockets();
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }
    }

    /// <summary>
    /// Re-arms the accept first, so the next peer can connect while this one is handled. Only peers
    /// whose remote address is the IPv4 loopback are kept; others are logged with a warning and
    /// closed.
    /// </summary>
    private void OnConnectionAttempt(IAsyncResult asyncResult)
    {
      try
      {
        if (m_isDisposed) return;

        m_logger.Trace("Incoming connection attempt");

        var asyncState = asyncResult.AsyncState;
        if (!(asyncState is Socket socket))
        {
          m_logger.Trace("null socket -> done");
          return;
        }

        var connectedSocket = socket.EndAccept(asyncResult);

        // "we have finished receiving that one connection and we are ready to receive the next one
        m_logger.Trace("Wait for new connection attempt");
        socket.BeginAccept(OnConnectionAttempt, socket); // note: never call this more than once per connection !

        if (connectedSocket?.RemoteEndPoint is IPEndPoint remoteEndPoint)
        {
          if (!remoteEndPoint.Address.Equals(IPAddress.Loopback))
          {
            m_logger.Warn($"Connection attempt from {remoteEndPoint.Address}:{remoteEndPoint.Port}");
          }
          else
          {
            // The peer is stored before OnPeerConnected runs, so an event sent there already
            // reaches the new peer.
            StoreConnectedSocketAndReceiveDataAsync(connectedSocket);

            OnPeerConnected();

            return;
          }
        }

        connectedSocket?.Close();
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }
    }

    protected virtual void OnPeerConnected()
    {
    }

    private void StoreConnectedSocketAndReceiveDataAsync(Socket connectedSocket)
    {
      var newConnectedSocketParams = new ConnectedTcpSocketParams(connectedSocket);
      lock (m_connectedTcpSocketParams)
      {
        m_connectedTcpSocketParams.Add(newConnectedSocketParams);
      }

      ReceiveDataAsync(newConnectedSocketParams);
    }

    private void RemoveConnectedSocket(ConnectedTcpSocketParams connectedTcpSocketParams)
    {
      lock (m_connectedTcpSocketParams)
      {
        m_connectedTcpSocketParams.Remove(connectedTcpSocketParams);
      }

      try
      {
        connectedTcpSocketParams.ConnectedSocket?.Close();
      }
      catch (Exception)
      {
      }
    }

    private void CloseAndRemoveAllConnectedSockets()
    {
      lock (m_connectedTcpSocketParams)
      {
        foreach (var connectedSocketParams in m_connectedTcpSocketParams)
        {
          try
          {
            connectedSocketParams.ConnectedSocket?.Close();
          }
          catch (Exception)
          {
          }
        }

        m_connectedTcpSocketParams.Clear();
      }
    }

    #endregion

    #region Receive command

    /// <summary>
    /// Starts one asynchronous read of up to MaxReceiveBuffer bytes into the connection's own
    /// buffer. OnReceivedData calls this again after each read, so each connection has one read
    /// outstanding at a time. A null or disconnected socket removes the entry instead.
    /// </summary>
    private void ReceiveDataAsync(ConnectedTcpSocketParams connectedTcpSocketParams)
    {
      if (connectedTcpSocketParams.ConnectedSocket == null)
      {
        m_logger.Error("null socket");
        RemoveConnectedSocket(connectedTcpSocketParams);
        return;
      }

      if (!connectedTcpSocketParams.ConnectedSocket.Connected)
      {
        m_logger.Trace("socket not connected -> done");
        RemoveConnectedSocket(connectedTcpSocketParams);
        return;
      }

      if (m_isDisposed) return;

      try
      {
        connectedTcpSocketParams.ConnectedSocket.BeginReceive(connectedTcpSocketParams.ReceiveBuffer, 0, MaxReceiveBuffer, SocketFlags.None, OnReceivedData, connectedTcpSocketParams);
      }
      catch (ObjectDisposedException)
      {
        m_logger.Trace("Already disposed");
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }
    }

    private void OnReceivedData(IAsyncResult asyncResult)
    {
      if (m_isDisposed) return;

      if (!(asyncResult.AsyncState is ConnectedTcpSocketParams connectedTcpSocketParams))
      {
        m_logger.Error("null params");
        return;
      }

      try
      {
        var connectedSocket = connectedTcpSocketParams.ConnectedSocket;
        if (connectedSocket == null)
        {
          m_logger.Error("null socket");
          RemoveConnectedSocket(connectedTcpSocketParams);
          return;
        }
        
        if (!connectedSocket.Connected)
        {
          m_logger.Trace("socket disconnected");
          RemoveConnectedSocket(connectedTcpSocketParams);
          return;
        }

        var receivedBytes = connectedSocket.EndReceive(asyncResult);
        var message = string.Empty;
        if (receivedBytes > 0)
        {
          // Each read is decoded on its own with the system default code page.
          message = Encoding.Default.GetString(connectedTcpSocketParams.ReceiveBuffer, 0, receivedBytes);
          m_logger.Trace($"Received: {message}");

          // Each peer's pieces are joined in its own buffer; only whole requests go on.
          connectedTcpSocketParams.UnparsedData += message;
          // LastIndexOf takes everything up to the final end tag in the collected text. Several
          // whole requests therefore go on in one message, and only a trailing partial one waits.
          // For example, "<request><a/></request><req" finds the tag at 13, hands over the first
          // 23 characters and keeps "<req".
          var lastEndTagIndex = connectedTcpSocketParams.UnparsedData.LastIndexOf("</request>");
          if (lastEndTagIndex != -1)
          {
            var completeLength = lastEndTagIndex + "</request>".Length;
            OnMessageReceivedAsync(connectedTcpSocketParams.UnparsedData.Substring(0, completeLength));
            connectedTcpSocketParams.UnparsedData = connectedTcpSocketParams.UnparsedData.Substring(completeLength);
          }
        }

        // Zero bytes means the peer closed the connection; the read loop stops and the entry is
        // removed.
        if (string.IsNullOrEmpty(message))  // received nothing, socket has been closed once more
        {
          RemoveConnectedSocket(connectedTcpSocketParams);
          return;
        }
        if (m_isDisposed) return;

        ReceiveDataAsync(connectedTcpSocketParams);
      }
      catch (Exception e)
      {
        // Any failure while reading ends this connection: its entry is removed and its socket
        // closed.
        m_logger.Info("", e.Message);

        RemoveConnectedSocket(connectedTcpSocketParams);
      }
    }

    /// <summary>
    /// Queues parsing on the sequential action processor, so requests are handled one after
    /// another, off the socket callback thread.
    /// </summary>
    private void OnMessageReceivedAsync(string message)
    {
      if (m_isDisposed) return;

      EnqueueSequentialAction(() => { OnMessageReceived(message); }, nameof(OnMessageReceived), true);
    }

    /// <summary>
    /// Parses every complete request in the shared buffer. Text before the first start tag is
    /// dropped, and a buffer with no start tag is emptied. Text without a following end tag stays
    /// until more data arrives.
    /// </summary>
    private void OnMessageReceived(string message)
    {
      if (m_isDisposed) return;

      const int endTagLength = 10; // Encoding.Default.GetBytes("</request>").Length = 10

      try
      {
        // All peers share one buffer, but each hands over whole requests only, so the requests
        // of two peers do not interleave.
        m_unparsedReceivedData += message;

        var xmlStart = m_unparsedReceivedData.IndexOf("<request>");
        if (xmlStart == -1)
        {
          m_logger.Trace($"No request start tag found: {m_unparsedReceivedData}");
          m_unparsedReceivedData = string.Empty;
          return;
        }

        if (xmlStart != 0)
        {
          m_unparsedReceivedData = m_unparsedReceivedData.Substring(xmlStart);
          xmlStart = 0;
        }

        var xmlEnd = m_unparsedReceivedData.IndexOf("</request>");
        if (xmlEnd == -1)
        {
          m_logger.Trace($"No request end tag found, wait for more data: {m_unparsedReceivedData}");
          return;
        }

        // (re-)parse xml document(s) contained in received data as long as any request end tag exists
        while (xmlEnd != -1)
        {
          // note: xmlStart is always "0" at this point

          // parse xml document
          var xmlLength = xmlEnd + endTagLength - xmlStart;
          // For "<request><a/></request>" the end tag is at 13, so the length is 13 + 10 = 23, the
          // whole string.
          var xmlDocumentData = m_unparsedReceivedData.Substring(xmlStart, xmlLength);
          try
          {
            var xmlDocument = new XmlDocument();
            // With no resolver set, the parser fetches no external DTDs or entities.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xmlDocumentData);

            // Only the first child of the request element is passed on, and further siblings in
            // the same request are ignored. A request that fails to parse is logged and skipped,
            // and the loop goes on with the next one.
            if (xmlDocument.FirstChild is XmlElement rootNode && rootNode.Name == "request")
            {
              var commandNode = rootNode.FirstChild;
              if (commandNode != null)
              {
                OnCommandReceived(commandNode);
              }
            }
          }
          catch (Exception e)
          {
            m_logger.ErrorException("", e);
          }

          // remove parsed data from buffer
          m_unparsedReceivedData = xmlLength >= m_unparsedReceivedData.Length ? string.Empty : m_unparsedReceivedData.Substring(xmlStart + xmlLength);

          // After the parsed request is cut off, an empty buffer ends the loop; otherwise the next
          // request is found the same way as above.
          if (string.IsNullOrEmpty(m_unparsedReceivedData)) return;

          // search end of next xml document eventuall contained in received data
          xmlStart = m_unparsedReceivedData.IndexOf("<request>");
          if (xmlStart == -1)
          {
            m_logger.Trace($"No request start tag found: {m_unparsedReceivedData}");
            return;
          }

          if (xmlStart != 0)
          {
            m_unparsedReceivedData = m_unparsedReceivedData.Substring(xmlStart);
            xmlStart = 0;
          }

          xmlEnd = m_unparsedReceivedData.IndexOf("</request>");
        }

        m_logger.Trace($"No request end tag found, wait for more data: {m_unparsedReceivedData}");
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }
    }

    protected virtual void OnCommandReceived(XmlNode commandNode)
    {
    }

    #endregion

    #region Send event

    /// <summary>
    /// Sends one event to every peer while holding the list lock, so accepts and removals cannot
    /// change the list during the loop. Peers whose send throws are collected and removed only
    /// after the loop, because removing inside foreach would break the enumeration.
    /// </summary>
    protected void SendXmlStringToPeers(string xmlString)
    {
      try
      {
        lock (m_connectedTcpSocketParams)
        {
          List<ConnectedTcpSocketParams> sentFailedConnectedSocketParams = null;

          // Send to all peers
          foreach (var connectedSocketParams in m_connectedTcpSocketParams)
          {
            var isFaulted = false;
            SendXmlString(xmlString, connectedSocketParams.ConnectedSocket, ref isFaulted);

            if (isFaulted)
            {
              if (sentFailedConnectedSocketParams == null)
              {
                sentFailedConnectedSocketParams = new List<ConnectedTcpSocketParams>();
              }

              sentFailedConnectedSocketParams.Add(connectedSocketParams);
            }
          }

          if (sentFailedConnectedSocketParams == null) return;

          // Remove invalid peer names
          foreach (var failedConnectedSocketParam in sentFailedConnectedSocketParams)
          {
            m_logger.Trace("Remove faulted peer");
            m_connectedTcpSocketParams.Remove(failedConnectedSocketParam);
          }
        }
      }
      catch (Exception)
      {
        return;
      }
    }

    /// <summary>
    /// Sends the text as default-code-page bytes with no delimiter or length prefix between events.
    /// After close it sends nothing and reports no fault.
    /// </summary>
    private void SendXmlString(string xmlString, Socket socket, ref bool isFaulted)
    {
      try
      {
        if (m_isDisposed) return;

        var sendBuffer = Encoding.Default.GetBytes(xmlString);
        socket.Send(sendBuffer);
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
        isFaulted = true;
      }
    }

    #endregion
  }

  /// <summary>
  /// Per-connection state: the socket plus its own receive buffer of MaxReceiveBuffer bytes and
  /// the pieces of a request not yet whole.
  /// </summary>
  internal class ConnectedTcpSocketParams
  {
    internal ConnectedTcpSocketParams(Socket socket)
    {
      ConnectedSocket = socket;
      ReceiveBuffer = new byte[UccTcpLink.MaxReceiveBuffer];
      UnparsedData = string.Empty;
    }

    internal Socket ConnectedSocket { get; }
    internal byte[] ReceiveBuffer { get; }
    /// <summary>
    /// This peer's text after its last complete end tag, waiting for the rest of the request.
    /// </summary>
    internal string UnparsedData { get; set; }
  }
}
