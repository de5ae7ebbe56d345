/*
 * Keeps a column of function-key tiles in step with the server. A REST fetch starts at
 * construction when logged in, or later when the connection comes online with no tiles. Its
 * callback moves the result onto the main form's thread, where ShowFunctionKeys rebuilds every
 * tile. Busy-lamp states arrive separately as queue events. The last state for each number is
 * cached, so later events and tiles built afterwards both pick it up. A reorder renumbers
 * positions from 1, sends the whole set to the server and fetches the keys again in its callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using IO.Swagger.Model;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The function keys panel: the user's function keys (REST) as tiles in the order of their
    /// positions. A Blf key shows the busy lamp of its number, which follows that number's calls
    /// (UccFunctionKeyStateEvent). A double click runs a key: it calls the key's number. Tiles are
    /// dragged onto each other to reorder them; the Edit menu (right click on the panel) makes a
    /// new key, a tile's own menu edits it.
    /// </summary>
    public class WidgetFunctionKeys : XtraUserControl, InterfaceWidget
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly UccServerConnection m_serverConnection;
        private readonly FormMain m_mainForm;
        private readonly BarManager m_barManager;
        /// <summary>
        /// A single top-down column without wrapping, so child index order is display order; Tiles
        /// and MoveTile rely on that. AllowDrop is needed for the panel's own drag events.
        /// </summary>
        private readonly FlowLayoutPanel m_panelKeys = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, AllowDrop = true };
        /// <summary>
        /// The last user state reported per InternalPhone number; a later event for the same number
        /// overwrites it. NewBlfKey reads it, so a lamp built after a reload starts with the known
        /// state. ShowAllBlfsAsOffline empties it.
        /// </summary>
        private readonly Dictionary<string, UccFunctionKeyUserState> m_lineStates = new Dictionary<string, UccFunctionKeyUserState>();

        public WidgetFunctionKeys(UccServerConnection serverConnection, FormMain mainForm, BarManager barManager)
        {
            m_serverConnection = serverConnection;
            m_mainForm = mainForm;
            m_barManager = barManager;
            Controls.Add(m_panelKeys);

            m_panelKeys.MouseUp += PanelKeys_MouseUp;
            m_panelKeys.DragOver += PanelKeys_DragOver;
            m_panelKeys.DragDrop += PanelKeys_DragDrop;
            // Only function-key and system events are delivered here. The Disposed handler
            // unsubscribes so the queue stops calling into a disposed control.
            m_serverConnection.EventQueue.AddEventHandler(OnUccEventQueueEvent, UccEventTypeFilter.FunctionKeys, UccEventTypeFilter.System);
            Disposed += (sender, e) => m_serverConnection.EventQueue.RemoveEventHandler(OnUccEventQueueEvent);

            // When not yet logged in, the first load waits for the online connection-state event
            // in OnUccEvent.
            if (m_serverConnection.RestApiWrapper.IsLoggedIn)
            {
                LoadFunctionKeys();
            }
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetFunctionKeys;

        /// <summary>The tiles in their order.</summary>
        internal List<VisualFunctionKeyTemplate> Tiles => m_panelKeys.Controls.OfType<VisualFunctionKeyTemplate>().ToList();

        /// <summary>The busy lamp of a tile; null for a key that is no Blf.</summary>
        internal static WidgetBusyLampField GetBlf(VisualFunctionKeyTemplate tile) => tile.Controls.OfType<WidgetBusyLampField>().FirstOrDefault();

        /// <summary>Events of the queue's thread; handled on the UI thread.</summary>
        private void OnUccEventQueueEvent(UccEventBase uccEvent)
        {
            // Runs on the queue's thread; BeginInvoke needs the form's handle, so events that come
            // before it exists are dropped. A failing BeginInvoke is logged instead of reaching
            // the queue.
            if (IsDisposed || !m_mainForm.IsHandleCreated)
            {
                return;
            }
            try
            {
                m_mainForm.BeginInvoke(new MethodInvoker(() => OnUccEvent(uccEvent)));
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        public void OnUccEvent(UccEventBase uccEvent)
        {
            if (IsDisposed)
            {
                return;
            }
            switch (uccEvent)
            {
                // Reloads only when the connection is online and UciConnected is set, and only
                // while the panel is empty, so existing tiles are not rebuilt.
                case UccServerConnectionStateEvent stateEvent when stateEvent.ConnectionState == UccServerConnectionState.Online && stateEvent.UciConnected:
                    if (Tiles.Count == 0)
                    {
                        LoadFunctionKeys();
                    }
                    break;
                case UccFunctionKeyStateEvent keyStateEvent when keyStateEvent.FunctionKey != null:
                    // Cached first, so that NewBlfKey below and tiles built later both see this
                    // state. Every Blf tile on the same number is refreshed, e.g. two tiles both
                    // on number 201 both change.
                    m_lineStates[keyStateEvent.FunctionKey.InternalPhone] = keyStateEvent.FunctionKey.UserState;
                    foreach (VisualFunctionKeyTemplate tile in Tiles)
                    {
                        WidgetBusyLampField blf = GetBlf(tile);
                        if (blf != null && blf.FunctionKey.InternalPhone == keyStateEvent.FunctionKey.InternalPhone)
                        {
                            blf.SetFunctionKey(NewBlfKey(tile.FunctionKeyModel));
                        }
                    }
                    break;
            }
        }

        /// <summary>Reads the keys from the server again.</summary>
        internal void LoadFunctionKeys()
        {
            try
            {
                m_serverConnection.RestApiWrapper.GetFunctionKeysAsync(OnFunctionKeysReceived);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        private void OnFunctionKeysReceived(List<FunctionKey> functionKeys, Exception ex, int errorCode, string errorMessage)
        {
            // On an error or a missing list nothing is rebuilt, so the tiles already shown stay.
            if (ex != null || functionKeys == null || IsDisposed || !m_mainForm.IsHandleCreated)
            {
                return;
            }
            m_mainForm.BeginInvoke(new MethodInvoker(() => ShowFunctionKeys(functionKeys)));
        }

        private void ShowFunctionKeys(List<FunctionKey> functionKeys)
        {
            // Old tiles are disposed before the new ones are added. Suspend/ResumeLayout make the
            // panel lay out once for the whole batch.
            ClearFunctionKeysAndResetSearch();
            m_panelKeys.SuspendLayout();
            // A key without a position counts as 0; e.g. positions 3, null, 1 give the order null,
            // 1, 3. OrderBy is stable, so equal positions keep the server's order.
            foreach (FunctionKey functionKey in functionKeys.OrderBy(k => k.Position ?? 0))
            {
                var tile = new VisualFunctionKeyTemplate(m_serverConnection, m_mainForm, functionKey, Font, m_barManager);
                tile.MouseDoubleClick += Tile_MouseDoubleClick;
                tile.AllowDrop = true;
                // A drop onto a tile raises the tile's drag events, not the panel's, so each tile
                // gets the same handlers.
                tile.DragOver += PanelKeys_DragOver;
                tile.DragDrop += PanelKeys_DragDrop;
                // Matched case-sensitively. Only these tiles get a lamp, a square as tall as the
                // tile, docked right.
                if (functionKey.Type == "Blf")
                {
                    var blf = new WidgetBusyLampField(NewBlfKey(functionKey), m_serverConnection, m_mainForm, m_barManager, BlfVisualizationType.BlfChatBubble);
                    blf.Size = new Size(VisualFunctionKeyTemplate.DefaultHeight, VisualFunctionKeyTemplate.DefaultHeight);
                    blf.Dock = DockStyle.Right;
                    tile.Controls.Add(blf);
                }
                m_panelKeys.Controls.Add(tile);
            }
            m_panelKeys.ResumeLayout();
        }

        /// <summary>The busy lamp's key of a Blf key: its number with the last state reported for it.</summary>
        private UccFunctionKey NewBlfKey(FunctionKey functionKey)
        {
            // A null number becomes the empty key. A number with no cached state, e.g. 201 before
            // any event, starts as Available.
            string number = functionKey.Number ?? string.Empty;
            UccFunctionKeyUserState state;
            m_lineStates.TryGetValue(number, out state);
            return new UccFunctionKey
            {
                Id = number,
                KeyType = UccFunctionKeyType.UCCFunctionKeyNumber,
                Name = functionKey.Name ?? string.Empty,
                InternalPhone = number,
                UserState = state ?? new UccFunctionKeyUserState { TelephonyState = UccTelephonyUserState.Available }
            };
        }

        private void Tile_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && sender is VisualFunctionKeyTemplate tile)
            {
                RunFunctionKey(tile.FunctionKeyModel);
            }
        }

        /// <summary>A key calls its number: the monitored user, the speed dial, the park orbit or the signal number.</summary>
        internal void RunFunctionKey(FunctionKey functionKey)
        {
            // A null key, or a key without a number, does nothing.
            if (string.IsNullOrEmpty(functionKey?.Number))
            {
                return;
            }
            m_logger.Info("Function key {0} ({1}): call {2}", functionKey.Name, functionKey.Type, functionKey.Number);
            m_serverConnection.PlaceCallEx(functionKey.Number, UccPhoneNumberSource.ContactListDirectory, true);
        }

        private void PanelKeys_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            // A fresh menu is built on every right click.
            var menu = new PopUpMenuEx(m_barManager);
            var itemNew = new BarButtonItem(m_barManager, UccUtils.GetString("MenuFunctionKeyNew"));
            itemNew.ItemClick += (s, args) => NewFunctionKey();
            menu.AddItem(itemNew);
            menu.ShowPopup(m_barManager, m_panelKeys.PointToScreen(e.Location));
        }

        /// <summary>The server's defaults for a new key (id, free position) in the key dialog.</summary>
        internal void NewFunctionKey()
        {
            m_serverConnection.RestApiWrapper.GetEditFunctionKeyDefaultsAsync((editFunctionKey, ex, errorCode, errorMessage) =>
            {
                // A failed fetch or missing defaults opens no dialog; the modal dialog is shown on
                // the UI thread.
                if (ex != null || editFunctionKey?.FunctionKey == null || IsDisposed)
                {
                    return;
                }
                m_mainForm.BeginInvoke(new MethodInvoker(() =>
                {
                    var dialogForm = new FormFunctionKeyProperties(m_serverConnection, m_mainForm, editFunctionKey.FunctionKey);
                    dialogForm.StartPosition = FormStartPosition.CenterParent;
                    dialogForm.ShowDialog();
                }));
            });
        }

        private void PanelKeys_DragOver(object sender, DragEventArgs e)
        {
            // Only drags that carry a tile object show the move cursor.
            e.Effect = e.Data.GetDataPresent(typeof(VisualFunctionKeyTemplate)) ? DragDropEffects.Move : DragDropEffects.None;
        }

        private void PanelKeys_DragDrop(object sender, DragEventArgs e)
        {
            var dragged = e.Data.GetData(typeof(VisualFunctionKeyTemplate)) as VisualFunctionKeyTemplate;
            // e.X and e.Y are screen coordinates. GetChildAtPoint returns the direct child at the
            // point, so a drop on a tile's lamp still finds the tile. Empty space yields null,
            // which means the end.
            Control target = m_panelKeys.GetChildAtPoint(m_panelKeys.PointToClient(new Point(e.X, e.Y)));
            MoveTile(dragged, target as VisualFunctionKeyTemplate);
        }

        /// <summary>Puts the tile at the place of the target tile (the end without one) and saves the new positions.</summary>
        internal void MoveTile(VisualFunctionKeyTemplate tile, VisualFunctionKeyTemplate target)
        {
            // Ignores a drop with no tile, a drop on itself, or a tile from another panel.
            if (tile == null || tile == target || !m_panelKeys.Controls.Contains(tile))
            {
                return;
            }
            // The tile takes the target's index. With A,B,C,D, dragging A onto C gives B,C,A,D;
            // dragging D onto B gives A,D,B,C. Moving down lands after the target, moving up lands
            // before it.
            m_panelKeys.Controls.SetChildIndex(tile, target == null ? m_panelKeys.Controls.Count - 1 : m_panelKeys.Controls.GetChildIndex(target));
            List<VisualFunctionKeyTemplate> tiles = Tiles;
            for (int i = 0; i < tiles.Count; i++)
            {
                // Positions are 1-based in display order.
                tiles[i].Position = i + 1;
            }
            // The set is sent only when at least one tile reports IsChanged.
            if (!tiles.Any(t => t.IsChanged))
            {
                return;
            }
            // The whole set is sent. The callback reloads whatever the outcome, so the panel is
            // rebuilt from the server's answer.
            m_serverConnection.RestApiWrapper.UpdateFunctionKeySetAsync(tiles.Select(t => t.FunctionKeyModel).ToList(),
                (functionKeys, ex, errorCode, errorMessage, errors, dialogResult) => LoadFunctionKeys(), DialogResult.OK);
        }

        /// <summary>The setting whether the lamps show the numbers changed: the keys are shown anew.</summary>
        public void RefreshBlfs()
        {
            LoadFunctionKeys();
        }

        public void ClearFunctionKeysAndResetSearch()
        {
            foreach (VisualFunctionKeyTemplate tile in Tiles)
            {
                // Each tile is disposed before the collection is emptied; ShowFunctionKeys then
                // builds new ones.
                tile.Dispose();
            }
            m_panelKeys.Controls.Clear();
        }

        public void ShowAllBlfsAsOffline()
        {
            // With the cache empty, lamps rebuilt later start as Available instead of showing
            // stale states; lamps already shown are flagged offline.
            m_lineStates.Clear();
            foreach (VisualFunctionKeyTemplate tile in Tiles)
            {
                WidgetBusyLampField blf = GetBlf(tile);
                if (blf != null)
                {
                    blf.ShowOffline = true;
                }
            }
        }
    }
}
