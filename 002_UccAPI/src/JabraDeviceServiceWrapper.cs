/*
 * Connects the application to a headset telephony SDK, tracks connected headsets by key, and
 * relays commands and button input between them and the rest of the client. Each Async method runs
 * on the caller's thread only as far as a null check. It then queues its work on the inherited
 * sequential action processor, where the work fans out to every known device under the device
 * lock. Button input passed to OnButtonInput with a device key is routed to that device's wrapper
 * on the same queue, and the Send methods raise this class's events. Initialization, queued by the
 * constructor, creates the services. Until it has run, and after Dispose, the services are null
 * and commands are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using NLog;

namespace UccAPI
{
    internal class JabraDeviceServiceWrapper : UccSequentialActionProcessor
    {
        #region Logger

        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Events

        internal event EventHandler HookPressed;
        internal event EventHandler FlashPressed;
        internal event EventHandler RedialPressed;
        internal event EventHandler RejectCallPressed;
        internal event PlantronicsWrapper.PlantronicsDialPhoneNumberHandler DialPhoneNumber;
        internal event PlantronicsWrapper.PlantronicsDialPhoneNumberHandler DialDtmf;

        #endregion

        #region Data members

        /// <summary>
        /// Guards the integration service and the ready flag, so initialization, focus changes and
        /// ready-state changes use the service one at a time.
        /// </summary>
        private readonly object m_integrationServiceLock = new object();
        /// <summary>
        /// Keyed by serial number, or by USB device path when the serial is empty; the dictionary
        /// itself is the lock for every read or change of the device set.
        /// </summary>
        private readonly Dictionary<string, JabraDeviceWrapper> m_knownDevices = new Dictionary<string, JabraDeviceWrapper>();
        /// <summary>
        /// Fixed client identifier passed to both ConnectClient and DisconnectClient, so the two
        /// calls refer to the same registration.
        /// </summary>
        private readonly Guid           m_guid = new Guid("9383D20F-7DD7-4904-9C7B-FE34D774984D");

        private JabraHidTelephonyApi.IDeviceService m_deviceService;
        private JabraHidTelephonyApi.IIntegrationService m_integrationService;
        /// <summary>
        /// Starts false, matching the Offhook state set during initialization, so a first
        /// SetSoftPhoneReady(false) changes nothing.
        /// </summary>
        private bool m_isSoftPhoneReady;
        private bool m_isSoftPhoneInFocus = true;

        #endregion

        internal JabraDeviceServiceWrapper(string applicationName, Version applicationVersion)
        {
            // On a remote terminal-server session nothing is queued, so both services stay null
            // and every later command returns at its null check.
            if (UccUtils.IsWindowsServer() && !UccUtils.IsRunningLocally())
            {
               m_logger.Info("Running remotely on terminal server, do not initialize Jabra SDK");
               return;
            }

            // Initialization runs on the queue rather than here, so a command issued before the
            // device service exists is dropped, not deferred.
            EnqueueSequentialAction(() => { Initialize(applicationName, applicationVersion); }, "Initialize Jabra SDK");
        }

        private void Initialize(string applicationName, Version applicationVersion)
        {
            try
            {
                m_deviceService = JabraHidTelephonyApi.ServiceFactory.CreateDeviceService();

                // Devices present at start are added before the add and remove handlers are
                // attached; AddDevice ignores a key it already knows, so a device reported twice
                // is kept once.
                foreach (var device in m_deviceService.AvailableDevices)
                {
                    AddDevice(device);
                }

                m_deviceService.DeviceAdded += OnDeviceAdded;
                m_deviceService.DeviceRemoved += OnDeviceRemoved;

                m_integrationService = JabraHidTelephonyApi.ServiceFactory.CreateIntegrationService();
                lock (m_integrationServiceLock)
                {
                    try
                    {
                        // Reading the field into a local inside the lock lets the null check and
                        // the calls below use one reference.
                        var integrationService = m_integrationService;
                        if (integrationService == null)
                        {
                            return;
                        }

                        m_logger.Trace("Integration service: Connect client and set client state");
                        integrationService.ConnectClient(m_guid, applicationName, applicationVersion);
                        // The client is put Offhook on connect, and the current focus is read
                        // before subscribing to focus changes.
                        integrationService.ClientState = JabraHidTelephonyApi.ClientStateId.Offhook;
                        m_isSoftPhoneInFocus = integrationService.IsInFocus;
                        integrationService.FocusChanged+= OnIntegrationService_FocusChanged;
                        m_logger.Trace("Integration service: Connect client and set client state done");
                    }
                    catch(Exception ex)
                    {
                        m_logger.ErrorException("Jabra integration service", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Each service is released in its own try block, so a failure while disconnecting the
        /// integration client still lets the device service be unsubscribed and disposed. Setting
        /// both fields to null makes queued and later commands return early.
        /// </summary>
        public void Dispose()
        {
            try
            {
                m_integrationService?.DisconnectClient(m_guid);
                m_integrationService = null;
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                if (m_deviceService != null)
                {
                    m_deviceService.DeviceAdded -= OnDeviceAdded;
                    m_deviceService.DeviceRemoved -= OnDeviceRemoved;

                    m_deviceService.Dispose();
                    m_deviceService = null;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            base.Dispose();
        }

        private void OnIntegrationService_FocusChanged(object sender, EventArgs e)
        {
            try
            {
                lock (m_integrationServiceLock)
                {
                    var integrationService = m_integrationService;
                    if(integrationService == null) return;

                    // Refreshes the cached focus flag from the service on each change
                    // notification.
                    m_isSoftPhoneInFocus = integrationService.IsInFocus;
                    m_logger.Trace("SoftPhone Focus chanded. In focus: {0}", m_isSoftPhoneInFocus);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void OnDeviceAdded(object sender, JabraHidTelephonyApi.DeviceAddedEventArgs e)
        {
            m_logger.Trace("");
            AddDevice(e.Device);
        }

        private void AddDevice(JabraHidTelephonyApi.IHidTelephonyDevice device)
        {
            try
            {
                if (device == null) return;

                lock(m_knownDevices)
                {
                    // The key falls back to the USB device path when the serial number is null or
                    // empty, and OnDeviceRemoved derives it the same way so that a removal finds
                    // the entry.
                    var deviceId = string.IsNullOrEmpty(device.SerialNumber)
                        ? device.UsbDevicePath
                        : device.SerialNumber;

                    // Property reads are logged inside their own try, so a device that fails to
                    // report a value is still added, with only its key logged.
                    try
                    {
                        m_logger.Trace(string.Format("Name: {0}, Product ID: {1}, Serial: {2}, Firmware: {3}",
                                                     device.Name ?? string.Empty, device.ProductId,
                                                     device.SerialNumber ?? string.Empty, device.FirmwareVersion));
                    }
                    catch (Exception)
                    {
                        m_logger.Trace(string.Format("Key: {0}", deviceId));
                    }

                    // Already known?
                    if(m_knownDevices.ContainsKey(deviceId)) return;

                    // New device
                    m_knownDevices.Add(deviceId, new JabraDeviceWrapper(device,this,deviceId));
                    // After an add the count is at least one, so this sets the flag to true.
                    AnyDeviceConnected = m_knownDevices.Count != 0;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        private void OnDeviceRemoved(object sender, JabraHidTelephonyApi.DeviceRemovedEventArgs e)
        {
            m_logger.Trace("");
            if (e.Device == null) return;

            try
            {
                string deviceId;
                try
                {
                    // If reading the serial number throws, the USB path is used as the key
                    // instead.
                    deviceId = string.IsNullOrEmpty(e.Device.SerialNumber)
                        ? e.Device.UsbDevicePath
                        : e.Device.SerialNumber;
                }
                catch (Exception)
                {
                    deviceId = e.Device.UsbDevicePath;
                }

                try
                {
                    m_logger.Trace(string.Format("Name: {0}, Product ID: {1}, Serial: {2}, Firmware: {3}",
                                                 e.Device.Name ?? string.Empty, e.Device.ProductId,
                                                 e.Device.SerialNumber ?? string.Empty, e.Device.FirmwareVersion));
                }
                catch (Exception)
                {
                    m_logger.Trace(string.Format("Key: {0}", deviceId));
                }


                lock(m_knownDevices)
                {
                    // Already known?
                    if(!m_knownDevices.ContainsKey(deviceId)) return;

                    // Remove
                    m_knownDevices.Remove(deviceId);
                    // The flag drops to false only when the last known device is removed.
                    AnyDeviceConnected=m_knownDevices.Count!=0;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Button input is queued, so it is handled in order with the ringer, hook, light and lock
        /// commands.
        /// </summary>
        internal void OnButtonInput(string deviceId,JabraHidTelephonyApi.ButtonInputEventArgs eventArgs)
        {
            // Send to sequential action processor
            EnqueueSequentialAction(()=>{HandleOnTranslatedButtonInput(deviceId,eventArgs);},"OnButtonInput");
        }

        private void HandleOnTranslatedButtonInput(string deviceId, JabraHidTelephonyApi.ButtonInputEventArgs eventArgs)
        {
            m_logger.Trace(string.Format("DeviceId: {0}, ButtonId: {1}, Value: {2}",deviceId,eventArgs.Button,eventArgs.Value));

            lock (m_knownDevices)
            {
                // Already known?
                JabraDeviceWrapper deviceWrapper;
                // Input for a key no longer in the set, such as a device removed before the queued
                // action ran, is dropped.
                if (!m_knownDevices.TryGetValue(deviceId,out deviceWrapper)) return;

                // Known device
                deviceWrapper.HandleOnButtonInput(eventArgs);
            }
        }

        internal void SendHardwareHookEvent(int productId,bool hookOff)
        {
            // Only the hook event carries data, the product id and hook flag; the other Send
            // methods raise their events with empty arguments.
            HookPressed?.Invoke(this,new JabraHookEventArgs(productId,hookOff));
        }

        internal void SendHardwareFlashEvent(int productId)
        {
            FlashPressed?.Invoke(this,new EventArgs());
        }

        internal void SendHardwareRedialEvent(int productId)
        {
            RedialPressed?.Invoke(this,new EventArgs());
        }

        internal void SendHardwareRejectCallEvent(int productId)
        {
            RejectCallPressed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// SEnd DialDtmf event.
        /// </summary>
        /// <param name="dtmfString">The DTMF string.</param>
        internal void SendDialDtmfEvent(string dtmfString)
        {
            DialDtmf?.Invoke(dtmfString);
        }

        internal void SendDialPhoneNumberEvent(string phoneNumber)
        {
            DialPhoneNumber?.Invoke(phoneNumber);
        }

        internal void SetRingerAsync(bool ringing)
        {
            if (m_deviceService == null) return;

            // Set on the caller's thread before the action is queued, so IsRinging reports the
            // last requested state even while the device update is still pending.
            IsRinging = ringing;

            // Asynchronously send to sequential action model, but wait if its a mute action
            EnqueueSequentialAction(()=>{SetRinger(ringing);},"SetRinger",!ringing);
        }

        private void SetRinger(bool ringing)
        {
            // Checked again here because Dispose can clear the device service between queuing and
            // running.
            if (m_deviceService == null) return;

            lock (m_knownDevices)
            {
                // Loop on each known device
                foreach (var device in m_knownDevices.Values)
                {
                    // Pass on
                    device.SetRinger(ringing);
                }
            }
        }

        internal bool IsRinging { get; private set; }

        internal void SetCallerIdAsync(string callerId)
        {
            if (m_deviceService == null) return;

            EnqueueSequentialAction(()=>{SetCallerId(callerId);},"SetCallerId");
        }

        private void SetCallerId(string callerId)
        {
            if (m_deviceService == null) return;

            lock (m_knownDevices)
            {
                // Loop on each known device
                foreach (var device in m_knownDevices.Values)
                {
                    // Pass on
                    device.SetCallerId(callerId);
                }
            }
        }

        internal void SetHookStateAsync(bool hookState)
        {
            if (m_deviceService == null) return;

            // Like SetRingerAsync, this passes the negated flag as the third argument, so going
            // on-hook is queued the way a ringer stop is; the busylight call follows the same
            // pattern.
            EnqueueSequentialAction(()=>{SetHookState(hookState);},"SetHookState",!hookState);
        }

        private void SetHookState(bool hookState)
        {
            if (m_deviceService == null) return;

            lock (m_knownDevices)
            {
                // Loop on each known device
                foreach (var device in m_knownDevices.Values)
                {
                    // Pass on
                    device.SetHookState(hookState);
                }
            }
        }

        internal void SetHeadsetBusylightAsync(bool busylightOn)
        {
            if (m_deviceService == null) return;

            EnqueueSequentialAction(() => { SetHeadsetBusylight(busylightOn); }, "SetHeadsetBusylight",!busylightOn);
        }

        private void SetHeadsetBusylight(bool busylightOn)
        {
            if (m_deviceService == null) return;

            lock (m_knownDevices)
            {
                // Loop on each known device
                foreach (var device in m_knownDevices.Values)
                {
                    // Pass on
                    device.SetBuslight(busylightOn);
                }
            }
        }

        internal void LockAsync()
        {
            if (m_deviceService == null) return;

            // Lock and unlock always pass true as the third argument, and Lock's result is
            // discarded on this path.
            EnqueueSequentialAction(()=>{ Lock();},"Lock",true);
        }

        /// <summary>
        /// Returns true when at least one known device reports itself locked, and false with no
        /// devices or no device service.
        /// </summary>
        private bool Lock()
        {
            if (m_deviceService == null)
                return false;

            bool isLocked = false;

            lock (m_knownDevices)
            {
                // Loop on each known device
                foreach (var device in m_knownDevices.Values)
                {
                    // Pass on
                    if (device.Lock()) isLocked = true;
                }
            }

            return isLocked;
        }

        internal void UnLockAsync()
        {
            if (m_deviceService == null) return;

            EnqueueSequentialAction(()=>{UnLock();},"UnLock",true);
        }

        private void UnLock()
        {
            if (m_deviceService == null) return;

            lock (m_knownDevices)
            {
                // Loop on each known device
                foreach (var device in m_knownDevices.Values)
                {
                    // Pass on
                    device.UnLock();
                }
            }
        }

        internal bool AnyDeviceConnected { get; private set; }

        internal void SetSoftPhoneReadyAsync(bool isReady)
        {
            // Checks the integration service rather than the device service, because ready state
            // goes only to the integration client.
            if(m_integrationService==null) return;

            EnqueueSequentialAction(() => { SetSoftPhoneReady(isReady); }, "SetSoftPhoneReadyAsync",!isReady);
        }

        private void SetSoftPhoneReady(bool isReady)
        {
            lock (m_integrationServiceLock)
            {
                try
                {
                    var integrationService = m_integrationService;
                    if (integrationService == null) return;

                    // An unchanged state returns without touching the service; ready maps to Idle
                    // and not ready maps to Offhook.
                    if (m_isSoftPhoneReady == isReady) return;
                    m_isSoftPhoneReady = isReady;

                    var clientState = isReady
                        ? JabraHidTelephonyApi.ClientStateId.Idle
                        : JabraHidTelephonyApi.ClientStateId.Offhook;

                    m_logger.Trace("Integration service: Set client state");
                    integrationService.ClientState = clientState;
                    m_logger.Trace("Integration service: Set client state done");
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Jabra integration service",ex);
                }
            }
        }

        /// <summary>
        /// Reports the SDK as installed only when the application's registry key holds the named
        /// value as the integer 1 and the SDK library file exists in the application folder; any
        /// failure along the way gives false.
        /// </summary>
        internal static bool IsJabraSdkInstalled()
        {
            RegistryKey localMachineRegistry = null;
            try
            {
                // The 64-bit view is tried first so that a 32-bit process still reads the 64-bit
                // registry; if opening it throws, the default view is used.
                localMachineRegistry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            catch (Exception)
            {
                // Ignored
            }

            if (localMachineRegistry == null)
            {
                // Try default view
                try
                {
                    localMachineRegistry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                }
                catch (Exception)
                {
                    // Ignored
                }
            }

            if (localMachineRegistry != null)
            {
                try
                {
                    // The pattern match requires an integer value, so a value stored as a string,
                    // a missing key, or a missing value (read as 0) all count as not installed.
                    if (localMachineRegistry.OpenSubKey(@"SOFTWARE\CYTEREN\UC_CLIENT")?.GetValue("InstalledGnNetcomSDK", 0) is int installedGnNetcomSdk && installedGnNetcomSdk == 1)
                    {
                        var pathName = Path.Combine(UccUtils.ApplicationPath(), "JabraHidTelephonyApi.dll");
                        if(File.Exists(pathName))
                        {
                            m_logger.Trace("Installed");
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignored
                }
            }

            m_logger.Trace("Not installed");
            return false;
        }
    }
}
