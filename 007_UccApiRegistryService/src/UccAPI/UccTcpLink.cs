/*
 * Runs a TCP listener on the loopback address that accepts local peers, reads request-framed XML
 * text from each, and hands every parsed command to derived classes through OnCommandReceived.
 * OpenLinkPort binds the socket and starts an accept chain. Each accepted loopback peer is stored
 * in a locked list and gets its own receive chain, which cuts incoming text at the last closing
 * request tag. Those complete chunks are queued through EnqueueSequentialAction and then split
 * into single requests in one buffer shared by all peers. SendXmlStringToPeers writes to every
 * stored peer, and CloseLinkPort sets the disposed flag that the callbacks check before doing
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

using NLog;

namespace UccAPI
{
   /// <summary>
   /// Derived classes override OnPeerConnected and OnCommandReceived and call SendXmlStringToPeers;
   /// the action queue used for parsing comes from the base class.
   /// </summary>
   public class UccTcpLink : UccSequentialActionProcessor
   {
      #region logging
      private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
      #endregion

      #region fields
      /// <summary>
      /// Port the listener is bound to, or 0 when none is bound; OpenLinkPort compares against it
      /// to skip rebinding.
      /// </summary>
      private int m_tcpListenerPort;
      /// <summary>
      /// This first socket is never bound; OpenLinkPort closes it and creates a fresh one on each
      /// bind.
      /// </summary>
      private Socket m_tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      /// <summary>
      /// Set by CloseLinkPort and cleared by OpenLinkPort; the accept, receive, parse and send
      /// paths return early while it is true.
      /// </summary>
      private bool m_isDisposed = false;
      /// <summary>
      /// Size of each peer's receive buffer and the maximum byte count requested per BeginReceive.
      /// </summary>
      internal const int MaxReceiveBuffer = 2048;
      /// <summary>
      /// One entry per accepted loopback peer; the list itself is the lock object for every add,
      /// remove, clear and send loop.
      /// </summary>
      private readonly List<ConnectedTcpSocketParams> m_connectedTcpSocketParams = new List<ConnectedTcpSocketParams>();
      #endregion

      #region constructor
      internal UccTcpLink()
      {
      }
      #endregion

      #region open and close interprocess link
      #region connect to UCI
      /// <summary>
      /// Returns true when the listener is bound to the port, also when it already was; returns
      /// false after logging when creating, binding or listening throws.
      /// </summary>
      internal bool OpenLinkPort(int port)
      {
         try
         {
            m_logger.Trace("{0}", port);
            // The field starts at 0 and is reset to 0 on close or failure, so a repeated call with
            // the bound port returns here without touching the socket, and so does a call with
            // port 0 while nothing is bound.
            if(port == m_tcpListenerPort)
            {
               m_logger.Trace("No change");
               return true;
            }

            // Cleared before teardown so that, if anything below throws, a later call with the
            // same port is not taken as no change.
            m_tcpListenerPort = 0;

            // Shutdown connection if active.
            if(m_tcpSocket != null && m_tcpSocket.Connected)
            {
               try
               {
                  m_tcpSocket.Disconnect(true);
               }
               catch(Exception ex)
               {
                  m_logger.ErrorException("", ex);
               }
            }

            // The socket is null after CloseLinkPort, hence the check; a closed socket cannot be
            // bound again, so a new instance is created below.
            if(m_tcpSocket != null)
            {
               m_tcpSocket.Close();
            }
            m_tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Re-enables the callbacks after a previous CloseLinkPort.
            m_isDisposed = false;

            // ssm basic options
            m_tcpSocket.DontFragment = false;
            // Disables Nagle's algorithm so small XML messages are sent without a coalescing
            // delay.
            m_tcpSocket.NoDelay = true;

            // Bind the socket to the port
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Loopback, port);
            // Bound to IPAddress.Loopback only, so the listener cannot be reached through other
            // interfaces.
            m_tcpSocket.Bind(endPoint);
            
            m_tcpListenerPort = port;

            m_logger.Trace(string.Format("Bound to TCP port {0}", port));

            // Drops leftover partial request text from an earlier link so it cannot be joined with
            // new data.
            m_unparsedReceivedData = string.Empty;

            m_tcpSocket.Listen(42);
            // The listener is passed as state so OnConnectionAttempt ends the accept on this same
            // instance even after m_tcpSocket has been replaced.
            m_tcpSocket.BeginAccept(OnConnectionAttempt, m_tcpSocket);

            return true;
         }
         catch(Exception ex)
         {
            m_logger.ErrorException("", ex);
            m_tcpListenerPort = 0;
         }
         return false;
      }
      #endregion

      #region close listener socket
      /// <summary>
      /// The flag is set first so accept and receive callbacks that complete while the sockets
      /// close return before touching them. After this, m_tcpSocket is null until the next
      /// OpenLinkPort.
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

            // Close and remove also other sockets
            CloseAndRemoveAllConnectedSockets();
         }
         catch(Exception ex)
         {
            m_logger.ErrorException("", ex);
         }
      }
      #endregion

      #region callback method when someone connects to tcp listening socket
      /// <summary>
      /// Accept callback that re-arms itself, so the single BeginAccept in OpenLinkPort keeps
      /// accepting until the listener closes or EndAccept throws, which is logged and ends the
      /// chain.
      /// </summary>
      private void OnConnectionAttempt(IAsyncResult asyncResult)
      {
         try
         {
            // After CloseLinkPort the pending accept completes on the closed socket; returning
            // here skips EndAccept.
            if(m_isDisposed)
            {
               return;
            }

            m_logger.Trace("Incoming connection attempt");

            Socket listenSocket = asyncResult.AsyncState as Socket;
            if(listenSocket == null)
            {
               m_logger.Trace("null socket -> done");
               return;
            }

            // Accept connection
            Socket connectedSocket = listenSocket.EndAccept(asyncResult);

            // Start accepting next connection
            m_logger.Trace("Wait for new connection attempt");
            // Re-armed before the new peer is handled, so further connections are accepted while
            // this one is being set up.
            listenSocket.BeginAccept(OnConnectionAttempt, listenSocket);

            var remoteEndPoint = connectedSocket.RemoteEndPoint as IPEndPoint;
            if(remoteEndPoint != null)
            {
               if(!remoteEndPoint.Address.Equals(IPAddress.Loopback))
               {
                  m_logger.Warn(string.Format("Connection attempt from {0}:{1}", 
                     remoteEndPoint.Address, remoteEndPoint.Port));
               }
               else
               {
                  // The peer is stored before OnPeerConnected runs, so a send from that override
                  // already reaches it.
                  StoreConnectedSocketAndReceiveDataAsync(connectedSocket);
                  OnPeerConnected();
                  return;
               }
            }

            connectedSocket.Close();
         }
         catch(Exception ex)
         {
            m_logger.ErrorException("", ex);
         }
      }
      #endregion

      #region override in derived class, if needed
      /// <summary>
      /// Called on the accept callback after the new peer has been stored and its receive chain
      /// started.
      /// </summary>
      protected virtual void OnPeerConnected()
      {
      }
      #endregion

      #region start receive UCI data
      /// <summary>
      /// The entry is added under the lock before the first receive, so SendXmlStringToPeers and
      /// CloseAndRemoveAllConnectedSockets see it at once.
      /// </summary>
      private void StoreConnectedSocketAndReceiveDataAsync(Socket connectedSocket)
      {
         var connectedTcpSocketParams = new ConnectedTcpSocketParams(connectedSocket);

         // store
         lock(m_connectedTcpSocketParams)
         {
            m_connectedTcpSocketParams.Add(connectedTcpSocketParams);
         }

         // receive data
         ReceiveDataAsync(connectedTcpSocketParams);
      }

      /// <summary>
      /// Exceptions from Close are ignored; by then the entry is already gone from the list.
      /// </summary>
      private void RemoveConnectedSocket(ConnectedTcpSocketParams connectedTcpSocketParams)
      {
         lock(m_connectedTcpSocketParams)
         {
            m_connectedTcpSocketParams.Remove(connectedTcpSocketParams);
         }

         try
         {
            if(connectedTcpSocketParams.ConnectedSocket != null)
            {
               connectedTcpSocketParams.ConnectedSocket.Close();
            }
         }
         catch(Exception)
         {
         }
      }

      /// <summary>
      /// Used by CloseLinkPort; closes every peer while holding the lock, then empties the list.
      /// </summary>
      private void CloseAndRemoveAllConnectedSockets()
      {
         lock(m_connectedTcpSocketParams)
         {
            foreach(var connectedTcpSocketParams in m_connectedTcpSocketParams)
            {
               try
               {
                  if(connectedTcpSocketParams.ConnectedSocket != null)
                  {
                     connectedTcpSocketParams.ConnectedSocket.Close();
                  }
               }
               catch(Exception)
               {
               }
            }
            m_connectedTcpSocketParams.Clear();
         }
      }

      /// <summary>
      /// Starts one asynchronous receive for a peer; OnReceivedData calls this again after each
      /// non-empty chunk, forming a loop per peer. A null or disconnected socket ends the loop and
      /// removes the peer, while in the disposed state the loop ends without removal because
      /// CloseLinkPort clears the list itself.
      /// </summary>
      private void ReceiveDataAsync(ConnectedTcpSocketParams connectedTcpSocketParams)
      {
         if(connectedTcpSocketParams.ConnectedSocket == null)
         {
            m_logger.Error("null socket");
            RemoveConnectedSocket(connectedTcpSocketParams);
            return;
         }

         if(!connectedTcpSocketParams.ConnectedSocket.Connected)
         {
            m_logger.Trace("socket not connected -> done");
            RemoveConnectedSocket(connectedTcpSocketParams);
            return;
         }

         if(m_isDisposed)
         {
            return;  // Exit if in disposing state
         }

         try
         {
            // The params object is the state, so the callback gets this peer's socket, buffer and
            // pending text.
            connectedTcpSocketParams.ConnectedSocket.BeginReceive(
               connectedTcpSocketParams.ReceiveBuffer, 
               0, 
               MaxReceiveBuffer, 
               SocketFlags.None,
               OnReceivedData, 
               connectedTcpSocketParams);
         }
         catch(ObjectDisposedException)
         {
            m_logger.Trace("Already disposed");
         }
         catch(Exception ex)
         {
            m_logger.ErrorException("", ex);
         }
      }

      /// <summary>
      /// Receive callback for one peer; on any exception the peer is removed and no further receive
      /// is started.
      /// </summary>
      private void OnReceivedData(IAsyncResult asyncResult)
      {
         if(m_isDisposed)
         {
            return;  // Exit if in disposing state
         }

         var connectedTcpSocketParams = asyncResult.AsyncState as ConnectedTcpSocketParams;
         if(connectedTcpSocketParams == null)
         {
            m_logger.Error("null params");
            return;
         }

         try
         {
            Socket connectedSocket = connectedTcpSocketParams.ConnectedSocket;
            if(connectedSocket == null)
            {
               m_logger.Error("null socket");
               RemoveConnectedSocket(connectedTcpSocketParams);
               return;
            }

            if(!connectedSocket.Connected)
            {
               m_logger.Trace("socket disconnected");
               RemoveConnectedSocket(connectedTcpSocketParams);
               return;
            }

            // get length of received data
            int countOfBytesReceived = connectedSocket.EndReceive(asyncResult);
            // Stays empty when EndReceive returns 0 bytes, which the check below treats as the
            // peer having closed.
            string receivedMessage = string.Empty;
            if(countOfBytesReceived > 0)
            {
               // Each chunk is decoded on its own with Encoding.Default and appended to this
               // peer's pending text.
               receivedMessage = Encoding.Default.GetString(
                  connectedTcpSocketParams.ReceiveBuffer, 0, countOfBytesReceived);

               m_logger.Trace(string.Format("Received: {0}", receivedMessage));
               connectedTcpSocketParams.UnparsedData += receivedMessage;
               // Example: pending text "<request><a/></request><req" gives lastEndTagIndex 13 and
               // completeLength 13 + 10 = 23, so the first 23 characters are passed on and "<req"
               // waits for the next chunk. Several complete requests before the last end tag go
               // out together; text with no end tag is kept whole.
               int lastEndTagIndex = connectedTcpSocketParams.UnparsedData.LastIndexOf(endTag);
               if(lastEndTagIndex != -1)
               {
                  int completeLength = lastEndTagIndex + endTagLength;
                  OnMessageReceivedAsync(connectedTcpSocketParams.UnparsedData.Substring(0, completeLength));
                  connectedTcpSocketParams.UnparsedData = connectedTcpSocketParams.UnparsedData.Substring(completeLength);
               }
            }

            // Quit receving if remote quits!
            if(string.IsNullOrEmpty(receivedMessage))
            {
               RemoveConnectedSocket(connectedTcpSocketParams);
               return;
            }

            if(m_isDisposed)
            {
               return;  // Exit if in disposing state
            }

            // The next receive starts only after this chunk was queued, so one peer's chunks are
            // queued in arrival order.
            ReceiveDataAsync(connectedTcpSocketParams);
         }
         catch(Exception ex)
         {
            m_logger.Info("", ex.Message);
            RemoveConnectedSocket(connectedTcpSocketParams);
         }
      }

      /// <summary>
      /// Parsing is done by the action queued through the base class, not on this receive callback.
      /// </summary>
      private void OnMessageReceivedAsync(string message)
      {
         if(m_isDisposed)
         {
            return;  // Exit if in disposing state
         }

         EnqueueSequentialAction(() =>
         {
            OnMessageReceived(message);
         }, "OnMessageReceived", true);

      }

      /// <summary>
      /// Framing marker used both to cut chunks in OnReceivedData and to split requests in
      /// OnMessageReceived.
      /// </summary>
      const string endTag = "</request>";
      int endTagLength = endTag.Length;
      /// <summary>
      /// One pending buffer for all peers, written by OnMessageReceived and reset by OpenLinkPort;
      /// queued chunks are appended in the order they are processed.
      /// </summary>
      string m_unparsedReceivedData = string.Empty;
      /// <summary>
      /// Appends the chunk and parses every complete request in the buffer; text before the first
      /// start tag is dropped, and a trailing partial request stays for the next call.
      /// </summary>
      private void OnMessageReceived(string message)
      {
         if(m_isDisposed)
         {
            return;  // Exit if in disposing state
         }

         try
         {
            // Accumulate data
            m_unparsedReceivedData += message;

            int startTagIndex = m_unparsedReceivedData.IndexOf("<request>");
            // With no start tag anywhere, the whole buffer is discarded, partial data included.
            if(startTagIndex == -1)
            {
               m_logger.Trace(string.Format("No request start tag found: {0}", m_unparsedReceivedData));
               m_unparsedReceivedData = string.Empty;
               return;
            }

            // Example: "xx<request>..." has startTagIndex 2, so two characters are dropped and the
            // request then starts at index 0.
            if(startTagIndex != 0)
            {
               m_unparsedReceivedData = m_unparsedReceivedData.Substring(startTagIndex);
               startTagIndex = 0;
            }

            int endTagIndex = m_unparsedReceivedData.IndexOf(endTag);
            if(endTagIndex == -1)
            {
               m_logger.Trace(String.Format("No request end tag found, wait for more data: {0}", m_unparsedReceivedData));
               return;
            }

            // Parse
            do
            {
               // e.g.  
               //    <request><ping xmlns="http://cyteren/uciXmlStreamService/UciXml.xsd"/></request>
               //    ^                                                                     ^
               //    |<------------------- xmlRequestLength ---------------------------->|
               //    startTagIndex                                                        endTagIndex
               int xmlRequestLength = endTagIndex + endTagLength - startTagIndex;
               try
               {
                  var xdoc = new XmlDocument();
                  xdoc.LoadXml(m_unparsedReceivedData.Substring(startTagIndex, xmlRequestLength));
                  // The substring begins with the start tag, so FirstChild is the request element;
                  // only its first child node is passed on. A load error is logged, and the
                  // request text is still removed below.
                  var xmlRequestRoot = xdoc.FirstChild as XmlElement;
                  if(xmlRequestRoot != null && xmlRequestRoot.Name == "request")
                  {
                     var commandElement = xmlRequestRoot.FirstChild;
                     if(commandElement != null)
                     {
                        OnCommandReceived(commandElement);
                     }
                  }
               }
               catch(Exception ex)
               {
                  m_logger.ErrorException("", ex);
               }

               // Move unparsed data in front
               if(xmlRequestLength >= m_unparsedReceivedData.Length)  // No data left
               {
                  m_unparsedReceivedData = string.Empty;
               }
               else
               {
                  m_unparsedReceivedData = m_unparsedReceivedData.Substring(startTagIndex + xmlRequestLength);
               }

               if(string.IsNullOrEmpty(m_unparsedReceivedData))
               {
                  return;
               }

               // Try another parsing round
               startTagIndex = m_unparsedReceivedData.IndexOf("<request>");
               // Unlike the first check, text without a start tag is kept here; the next call
               // trims or discards it.
               if(startTagIndex == -1)
               {
                  m_logger.Trace(string.Format("No request start tag found: {0}", m_unparsedReceivedData));
                  return;
               }

               if(startTagIndex != 0)
               {
                  m_unparsedReceivedData = m_unparsedReceivedData.Substring(startTagIndex);
                  startTagIndex = 0;
               }

               endTagIndex = m_unparsedReceivedData.IndexOf(endTag);
            } while(endTagIndex != -1);

            m_logger.Trace(String.Format("No request end tag found, wait for more data: {0}", m_unparsedReceivedData));
         }
         catch(Exception ex)
         {
            m_logger.ErrorException("", ex);
         }
      }

      /// <summary>
      /// Called once per parsed request with the first child of the request element, from within
      /// the queued parse.
      /// </summary>
      protected virtual void OnCommandReceived(XmlNode commandNode)
      {
      }
      #endregion
      #endregion

      #region send UccXmlStream message to all registered peers
      /// <summary>
      /// Sends to every stored peer while holding the list lock; peers whose send throws are
      /// collected and removed from the list after the loop, because the list cannot change during
      /// enumeration. Other exceptions are swallowed.
      /// </summary>
      protected void SendXmlStringToPeers(string xmlString)
      {
         try
         {
            lock(m_connectedTcpSocketParams)
            {
               List<ConnectedTcpSocketParams> faultedTcpPeers = null;
               foreach(var connectedTcpSocketParams in m_connectedTcpSocketParams)
               {
                  bool isFaulted = false;
                  SendXmlString(xmlString, connectedTcpSocketParams.ConnectedSocket, ref isFaulted);
                  if(isFaulted)
                  {
                     if(faultedTcpPeers == null)
                     {
                        faultedTcpPeers = new List<ConnectedTcpSocketParams>();
                     }
                     faultedTcpPeers.Add(connectedTcpSocketParams);
                  }
               }

               // Remove faulted peers
               if(null == faultedTcpPeers)
               {
                  return;
               }

               foreach(var socket in faultedTcpPeers)
               {
                  m_logger.Trace("Remove faulted peer");
                  m_connectedTcpSocketParams.Remove(socket);
               }
            }
         }
         catch(Exception)
         {
         }
      }

      /// <summary>
      /// Blocking Send of the Encoding.Default bytes; in the disposed state it returns without
      /// sending and without marking the peer faulted.
      /// </summary>
      private void SendXmlString(string xmlString, Socket socket, ref bool isFaulted)
      {
         try
         {
            if(m_isDisposed)
            {
               return;  // Exit if in disposing state
            }

            socket.Send(Encoding.Default.GetBytes(xmlString));
         }
         catch(Exception ex)
         {
            m_logger.ErrorException("", ex);
            isFaulted = true;
         }
      }
      #endregion

   }

   //*****************************************************************************
   //* 
   //* ConnectedTcpSocketParams
   //* 
   //*****************************************************************************
   internal class ConnectedTcpSocketParams
   {
      #region constructor
      /// <summary>
      /// Each peer gets its own buffer of MaxReceiveBuffer bytes and empty pending text.
      /// </summary>
      internal ConnectedTcpSocketParams(Socket socket)
      {
         ConnectedSocket = socket;
         ReceiveBuffer = new byte[UccTcpLink.MaxReceiveBuffer];
         UnparsedData = string.Empty;
      }
      #endregion

      internal Socket ConnectedSocket { get; private set; }
      internal byte[] ReceiveBuffer { get; private set; }
      /// <summary>
      /// Text received after the last complete end tag, kept until a later chunk completes it.
      /// </summary>
      internal string UnparsedData { get; set; }
   }

}
