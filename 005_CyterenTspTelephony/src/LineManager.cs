/*
 * Keeps the provider's TAPI lines: in multiline mode one line per client known to the registry
 * client, otherwise a single shared line. Each line is stored under its counter-made handle, its
 * lowercased Windows user name and its position in a list. It is stored under its device id only
 * once InitLineDeviceIdBase or InitLineDeviceId has run. CreateInitialLines builds the first
 * lines, and the registry callbacks then feed UpdateClientInformation, which updates, reuses or
 * creates lines and reports new ones to TAPI. All maps are guarded by locking this object, which
 * is reentrant, so the nested helper calls do not block each other.
 */
namespace Cyteren.Tsp.Telephony
{
    using Cyteren.Tsp;
    using UccWrapper.UccRegistryServiceReference;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;

    using NLog;
    internal partial class LineManager : MarshalByRefObject, IUccClientRegistryCallback, IDisposable
    {
        /// <summary>
        /// Main registry: GetNumLines counts it and InitLineDeviceIdBase walks it, so a line
        /// missing here gets no device id.
        /// </summary>
        private IDictionary<IntPtr, Line> linesByHandle;
        /// <summary>
        /// Filled only by InitLineDeviceId, so FindById throws for every line until device ids are
        /// assigned.
        /// </summary>
        private IDictionary<uint, Line> linesById;
        /// <summary>
        /// Keys are lowercased, which makes name lookups case-insensitive.
        /// </summary>
        private IDictionary<string, Line> linesByWindowsName;
        /// <summary>
        /// Insertion order matters: single-line mode always uses element 0, and multiline mode
        /// reuses the element at a client's Index.
        /// </summary>
        private List<Line> linesList;
        /// <summary>
        /// Handed to every Line and locked around calls into TAPI; CleanUp sets it to null.
        /// </summary>
        private object callbackMonitor;
        private CallManager callManager;
        private unsafe HPROVIDER__* providerHandle;
        private RsTspClient rsTspClient;
        /// <summary>
        /// Chooses one line per registered client (true) or one shared line for all clients
        /// (false).
        /// </summary>
        private bool m_isMultilineTapi;
        /// <summary>
        /// Incremented before use, so the first handle is 1, the second 2, and so on.
        /// </summary>
        private uint lineCounter;
        /// <summary>
        /// Only builds the line; the caller must pass it to AddLine before any lookup can find it.
        /// </summary>
        private Line CreateLineForClient(UccClientInformation wcInfo)
        {
            Monitor.Enter(this);
            try
            {
                IntPtr handle;
                this.lineCounter++;
                handle = new IntPtr((int)this.lineCounter);
                return new Line(handle, wcInfo, this.callbackMonitor, this.callManager, this.rsTspClient, this.m_isMultilineTapi);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// A line whose handle is already present is logged and dropped, leaving the maps and list
        /// unchanged.
        /// </summary>
        private void AddLine(Line line)
        {
            Monitor.Enter(this);
            try
            {
                if (!this.linesByHandle.ContainsKey(line.Handle))
                {
                    this.linesByHandle.Add(line.Handle, line);
                    // Of two lines whose user names differ only in case, the name finds the later one.
                    if ((line.WcInfo.WindowsUserName != null) && !string.IsNullOrEmpty(line.WcInfo.WindowsUserName))
                    {
                        // Indexer assignment instead of Add, so a repeated name replaces the entry
                        // rather than throwing.
                        this.linesByWindowsName[line.WcInfo.WindowsUserName.ToLower()] = line;
                    }
                    this.linesList.Add(line);
                    log.Trace("AddLine: Added {0} with id {1}, count {2}", new object[] { line.Name, line.DeviceId, this.linesList.Count });
                }
                else
                {
                    IntPtr num = line.Handle;
                    log.Warn("AddLine: Cannot add {0} with handle 0x{1:X8} that is allready present", new object[] { line.Name, num });
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// True only when the native IsOS call returns exactly 1; any other result counts as false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsServerOs()
        {
            int isOsResult = NativeMethods.IsOS(0x1d);
            log.Trace("Is any server: {0}", new object[] { isOsResult });
            return (isOsResult == 1);
        }

        /// <summary>
        /// Releases the registry client and drops the callback monitor. Lines and maps are left as
        /// they are, and any exception is only logged, not rethrown.
        /// </summary>
        private void CleanUp()
        {
            Exception ex = null;
            Monitor.Enter(this);
            try
            {
                log.Info("CleanUp: LineManager going down...");
                // If Dispose throws, the field keeps its value; after a successful run it is null,
                // so a second CleanUp skips the dispose.
                RsTspClient rsTspClient = this.rsTspClient;
                if (rsTspClient != null)
                {
                    rsTspClient.Dispose();
                    this.rsTspClient = null;
                }
                this.callbackMonitor = null;
                log.Info("CleanUp: LineManager is down.");
            }
            catch (Exception exception2)
            {
                ex = exception2;
                log.InfoException("CleanUp: Failure cleaning up LineManager.", ex);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Multiline mode makes a line for each client that GetClients returns. Otherwise exactly
        /// one line is made, from the first client or from a generated default.
        /// </summary>
        private void CreateInitialLines()
        {
            Monitor.Enter(this);
            try
            {
                UccClientInformation wcInfo;
                if (this.m_isMultilineTapi)
                {
                    ICollection<UccClientInformation> clients = this.rsTspClient.GetClients();
                    if (clients != null)
                    {
                        foreach (UccClientInformation client in clients)
                        {
                            Line clientLine = this.CreateLineForClient(client);
                            this.AddLine(clientLine);
                        }
                    }
                    // Returning inside the try still releases the lock in the finally block.
                    return;
                }
                wcInfo = null;
                ICollection<UccClientInformation> registeredClients = this.rsTspClient.GetClients();
                if (registeredClients != null)
                {
                    // Only the first client is read; any further clients are ignored in
                    // single-line mode.
                    using (IEnumerator<UccClientInformation> enumerator = registeredClients.GetEnumerator())
                    {
                        if (enumerator.MoveNext())
                        {
                            wcInfo = enumerator.Current;
                        }
                    }
                }
                if (wcInfo == null)
                {
                    // Placeholder client used when the registry reports none, so a single-line
                    // provider always has one line.
                    wcInfo = new UccClientInformation();
                    wcInfo.Index = 0;
                    wcInfo.ExtensionData = null;
                    wcInfo.NamedPipe = string.Empty;
                    wcInfo.WindowsUserName = "CYTEREN Generic User";
                    wcInfo.TapiLineName = "CYTEREN Line";
                    // The permanent id comes from the string hash of the line name.
                    wcInfo.PermanentLineId = wcInfo.TapiLineName.GetHashCode();
                    wcInfo.TimeStamp = DateTime.Now;
                }
                Line line = this.CreateLineForClient(wcInfo);
                this.AddLine(line);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Routes a registry event to a line. In multiline mode a registered client unknown by name
        /// takes over the line at its Index if that is in range, or else gets a new line that TAPI
        /// is told about. In all other cases only a line already found is updated. Example: with
        /// two lines, Index 1 reuses the second line, while Index 2 creates a line with the next
        /// handle.
        /// </summary>
        private void UpdateClientInformation(UccClientInformation info, [MarshalAs(UnmanagedType.U1)] bool registered)
        {
            Monitor.Enter(this);
            try
            {
                log.Trace("Update: Name {0}, URI {1}, Index {2}", new object[] { info.WindowsUserName, info.NamedPipe, info.Index });
                Line line = null;
                if (this.m_isMultilineTapi)
                {
                    line = this.FindByWindowsName(info.WindowsUserName);
                }
                else if (this.linesList.Count > 0)
                {
                    // In single-line mode every client update goes to the one line, whatever the
                    // name.
                    line = this.linesList[0];
                }
                if (this.m_isMultilineTapi && registered)
                {
                    if (line == null)
                    {
                        log.Trace("Index {0}, lines count {1}", new object[] { info.Index, this.linesList.Count });
                        if ((info.Index >= 0) && (info.Index < this.linesList.Count))
                        {
                            log.Info("Update existing line, found by index");
                            Line reusedLine = this.linesList[info.Index];
                            string oldName = reusedLine.WcInfo.WindowsUserName;
                            reusedLine.UpdateWcInfo(info, registered);
                            // The old key is removed only while it still points at this line, so
                            // another line that now holds that name keeps its entry.
                            if (!string.IsNullOrEmpty(oldName) && (this.FindByWindowsName(oldName) == reusedLine))
                            {
                                this.linesByWindowsName.Remove(oldName.ToLower());
                            }
                            if (!string.IsNullOrEmpty(info.WindowsUserName))
                            {
                                this.linesByWindowsName[info.WindowsUserName.ToLower()] = reusedLine;
                            }
                        }
                        else
                        {
                            log.Info("Create new line");
                            Line newLine = this.CreateLineForClient(info);
                            // Added before FireLineCreate, so the line is already in the maps when
                            // TAPI learns of its handle. This runs under this object's lock, so
                            // here the lock order is this object, then the callback monitor.
                            this.AddLine(newLine);
                            this.FireLineCreate(newLine);
                        }
                        // Returning here skips the name-based update below, since the reused or
                        // new line already has the new information.
                        return;
                    }
                }
                if (line != null)
                {
                    log.Info("Update existing line, found by windows user name");
                    line.UpdateWcInfo(info, registered);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Reports a new line to TAPI through lineCreateProc, passing the provider handle and the
        /// line handle, which the trace text calls the temporary id.
        /// </summary>
        private unsafe void FireLineCreate(Line line)
        {
            Monitor.Enter(this.callbackMonitor);
            try
            {
                IntPtr handle = line.Handle;
                log.Trace("FireLineCreate: TAPI  <---  TSP # LineEvent.Create(providerHandle=0x{0:X8}, tempId=0x{1:X8}, ...)", new object[] { (uint) this.providerHandle, (uint) handle });
                NativeMethods.lineCreateProc(0, 0, 0x13, this.providerHandle, (uint) handle, 0);
            }
            finally
            {
                Monitor.Exit(this.callbackMonitor);
            }
        }

        /// <summary>
        /// Throws a TapiException for an unknown handle instead of returning null.
        /// </summary>
        public Line FindByHandle(IntPtr handle)
        {
            Monitor.Enter(this);
            try
            {
                Line line = null;
                this.linesByHandle.TryGetValue(handle, out line);
                if (line != null)
                {
                    return line;
                }
                throw new TapiException(string.Format("Line with handle 0x{0:X8} not present", handle), -2147483605);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Throws a TapiException for an unknown id, and always does so before device ids are
        /// assigned.
        /// </summary>
        public Line FindById(uint deviceId)
        {
            Monitor.Enter(this);
            try
            {
                Line line = null;
                this.linesById.TryGetValue(deviceId, out line);
                if (line != null)
                {
                    return line;
                }
                throw new TapiException("Invalid line device id " + deviceId, -2147483605);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Unlike the other lookups, returns null when no line has the name.
        /// </summary>
        public Line FindByWindowsName(string windowsUserName)
        {
            Monitor.Enter(this);
            try
            {
                Line line = null;
                this.linesByWindowsName.TryGetValue(windowsUserName.ToLower(), out line);
                return line;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// An unknown handle raises the TapiException from FindByHandle before Close runs.
        /// </summary>
        public void LineClose(IntPtr lineHandle)
        {
            this.FindByHandle(lineHandle).Close();
        }

        /// <summary>
        /// Gives lines consecutive device ids in the order the handle map enumerates them: base 5
        /// with three lines yields 5, 6 and 7.
        /// </summary>
        public void InitLineDeviceIdBase(uint lineDeviceIdBase)
        {
            Monitor.Enter(this);
            try
            {
                log.Trace("Using device id base " + lineDeviceIdBase);
                using (IEnumerator<Line> enumerator = this.linesByHandle.Values.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Line current = enumerator.Current;
                        this.InitLineDeviceId(current, lineDeviceIdBase++);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Counts every added line, whether or not it has a device id yet.
        /// </summary>
        public uint GetNumLines()
        {
            Monitor.Enter(this);
            try
            {
                return (uint) this.linesByHandle.Count;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The line is keyed by the DeviceId it reports after its own InitLineDeviceId. Add is
        /// used, so an id that is already present makes this throw.
        /// </summary>
        public void InitLineDeviceId(Line line, uint lineDeviceId)
        {
            Monitor.Enter(this);
            try
            {
                line.InitLineDeviceId(lineDeviceId);
                this.linesById.Add(line.DeviceId, line);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The same object each Line received at creation; it is null after CleanUp.
        /// </summary>
        public object CallbackMonitor
        {
            get
            {
                return this.callbackMonitor;
            }
        }

        private static Logger log = LogManager.GetLogger("LineManager");

        #region IUccClientRegistryCallback Members

        /// <summary>
        /// Passes registered as true, so in multiline mode an unknown client can take over or
        /// create a line.
        /// </summary>
        public virtual void ClientRegistered(UccClientInformation wci)
        {
            log.Trace("ClientRegistered: TSP   <---  TspRegServ # ClientRegistered(wci={0})", new object[] { wci });
            this.UpdateClientInformation(wci, true);
        }

        /// <summary>
        /// Passes registered as false, so only a line that already exists is updated and none is
        /// created.
        /// </summary>
        public virtual void ClientUnregistered(UccClientInformation wci)
        {
            log.Trace("ClientUnregistered: TSP   <---  TspRegServ # ClientUnregistered(wci={0})", new object[] { wci });
            this.UpdateClientInformation(wci, false);
        }

        /// <summary>
        /// Handled like a registration, so a changed client with a new name can also take over or
        /// create a line.
        /// </summary>
        public virtual void ClientChanged(UccClientInformation wci)
        {
            log.Trace("ClientChanged: TSP   <---  TspRegServ # ClientChanged(wci={0})", new object[] { wci });
            this.UpdateClientInformation(wci, true);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only the disposing path does any work; Dispose(false) does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.CleanUp();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
