/*
 * Keeps a WCF duplex connection to a registry service and fetches its client list. The service
 * address is read from HKLM. The constructor connects once and starts a 60-second timer. Each tick
 * reconnects when there is no proxy, the client is not attached, or KeepAlive finds the callback
 * no longer registered. Every method locks on the instance, and Monitor is reentrant, so Connect
 * and KeepAlive can be called from inside the timer's lock. Failures are logged and leave the
 * client detached instead of throwing.
 */
namespace Cyteren.Tsp.Telephony
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading;
    using System.Timers;
    using Microsoft.Win32;
    using NLog;
    using UccWrapper.UccRegistryServiceReference;

    internal class RsTspClient : IDisposable
    {
        private static Logger log = LogManager.GetLogger("RsTspClient");

        /// <summary>
        /// Wrapped in a new InstanceContext on each Connect, so service callbacks reach this
        /// object.
        /// </summary>
        private IUccClientRegistryCallback _callback;
        private UccClientRegistryClient m_server;

        private System.Timers.Timer _reconnectTimer;

        /// <summary>
        /// True after a successful Connect. KeepAlive sets it to the service's answer, and
        /// Disconnect sets it to false.
        /// </summary>
        private bool m_attached;

        /// <summary>
        /// The condition short-circuits, so KeepAlive is only called when a proxy exists and is
        /// attached. Errors are logged so the next tick can try again.
        /// </summary>
        private void OnReconnectTimer(object source, ElapsedEventArgs e)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_server == null) || !m_attached || !this.KeepAlive())
                {
                    this.Connect();
                }
            }
            catch (Exception exception)
            {
                log.ErrorException("OnReconnectTimer: Error while checking TSP registry service connection.", exception);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// A missing key or an empty RegistryServiceTcpBinding value only logs a warning and leaves
        /// the fields as they were. Otherwise it builds a NetTcp binding with transport security
        /// and Windows credentials, and registers the callback only when the service reports it is
        /// not yet registered.
        /// </summary>
        private void Connect()
        {
            RegistryKey registryKey = null;
            string serviceUri = null;
            Uri address = null;
            NetTcpBinding binding = null;
            UccClientRegistryClient server = null;
            Exception ex = null;
            EndpointAddress remoteAddress = null;
            InstanceContext context = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("Connect: Connecting to the TSP registry service...");
                registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CYTEREN\UC_CLIENT", false);
                if (registryKey != null)
                {
                    serviceUri = (string)registryKey.GetValue("RegistryServiceTcpBinding", string.Empty);
                    if (string.IsNullOrEmpty(serviceUri))
                    {
                        log.Warn("Registry service TCP Binding URI unknown. TAPI not supported.");
                    }
                    else
                    {
                        address = new Uri(serviceUri);
                        log.Trace("CreateProxy: Creating proxy for WCF service at {0}", address);
                        context = new InstanceContext(this._callback);
                        binding = new NetTcpBinding(SecurityMode.Transport);
                        binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                        remoteAddress = new EndpointAddress(address, new System.ServiceModel.Channels.AddressHeader[0]);
                        server = new UccClientRegistryClient(context, binding, remoteAddress);
                        // Stored before the registration call, so if registration throws,
                        // Disconnect in the catch clears it again.
                        this.m_server = server;
                        if (!server.IsCallbackRegistered())
                        {
                            this.m_server.RegisterCallback();
                        }

                        this.m_attached = true;
                    }
                }
                else
                {
                    log.Warn("Registry service TCP Binding URI unknown. TAPI not supported.");
                }
            }
            catch (Exception exception)
            {
                ex = exception;
                log.ErrorException("Connect: Failed to connect to TSP registry service.", ex);
                this.Disconnect();
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Only drops the proxy reference and the attachment flag. Later ticks see a null server
        /// and reconnect.
        /// </summary>
        private void Disconnect()
        {
            Exception ex = null;
            Monitor.Enter(this);
            try
            {
                log.Trace("Disconnect: Disconnecting from TSP registry service...");
                this.m_attached = false;
                this.m_server = null;
            }
            catch (Exception exception)
            {
                ex = exception;
                log.ErrorException("Disconnect: Failed to disconnect from TSP registry service.", ex);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The attached flag follows the service's IsCallbackRegistered answer. A null proxy or any
        /// communication exception sets it to false, which makes the next timer tick reconnect.
        /// </summary>
        private bool KeepAlive()
        {
            Exception ex = null;
            Monitor.Enter(this);
            try
            {
                if (this.m_server != null)
                {
                    byte num = this.m_server.IsCallbackRegistered() ? (byte)1 : (byte)0;
                    this.m_attached = (int)num != 0;
                    if ((int)num == 0)
                    {
                        log.Info("KeepAlive: Connection to TSP registry service has been reset.");
                    }
                }
                else
                {
                    this.m_attached = false;
                }
            }
            catch (Exception exception)
            {
                ex = exception;
                log.ErrorException("KeepAlive: Failure communicating with the TSP registry service.", ex);
                this.m_attached = false;
            }
            finally
            {
                Monitor.Exit(this);
            }
            return this.m_attached;
        }

        /// <summary>
        /// Connects synchronously before the timer starts, so if this first attempt fails, the next
        /// one comes about 60 s later.
        /// </summary>
        public RsTspClient(IUccClientRegistryCallback callback)
        {
            log.Trace("RsTspClient: RsTspClient initializing...");
            this._callback = callback;
            this.Connect();
            this._reconnectTimer = new System.Timers.Timer(60000.0);
            this._reconnectTimer.Elapsed += new ElapsedEventHandler(this.OnReconnectTimer);
            this._reconnectTimer.Enabled = true;
            log.Trace("RsTspClient: RsTspClient initialized.");
        }

        /// <summary>
        /// Stops the timer before disconnecting, so no further tick reconnects while the client is
        /// going down.
        /// </summary>
        private void Cleanup()
        {
            log.Trace("RsTspClient: RsTspClient going down...");
            this._reconnectTimer.Enabled = false;
            this._reconnectTimer.Close();
            this._reconnectTimer = null;
            this.Disconnect();
            log.Trace("RsTspClient: RsTspClient is down.");
        }

        /// <summary>
        /// Copies the service's array into a new list. It returns an empty list when not connected
        /// or when the call throws, including a null array, so callers cannot tell a failure from
        /// having no clients.
        /// </summary>
        public List<UccClientInformation> GetClients()
        {
            List<UccClientInformation> clientInformationList = new List<UccClientInformation>();
            UccClientInformation[] clients = null;
            UccClientInformation clientInformation = null;
            Exception ex = null;
            Monitor.Enter(this);
            try
            {
                if (this.m_server != null)
                {
                    clients = this.m_server.GetClients();
                    int index = 0;
                    int length = clients.Length;
                    while (index < length)
                    {
                        clientInformation = clients[index];
                        clientInformationList.Add(clientInformation);
                        ++index;
                    }
                    return clientInformationList;
                }
                log.Trace("GetClients: Called while not connected.");
            }
            catch (Exception exception)
            {
                ex = exception;
                log.ErrorException("GetClients: Failure calling TSP registry service.", ex);
            }
            finally
            {
                Monitor.Exit(this);
            }
            return clientInformationList;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Cleanup();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
