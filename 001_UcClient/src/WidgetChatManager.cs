/*
 * Shows each chat session in its own tab of a tab control and routes server events, popups and
 * sounds to them. Each session widget is stored in a map keyed by session id and is also the first
 * control on its tab page, so adding, closing and clearing must update both. OnUccEvent finds or
 * creates the widget through GetChatSessionWidgetForId and AddNewTabPage, passes the event to it,
 * and for fresh inbound messages calls NotifyUser to flash the window, show a popup and play a
 * sound. The number of tabs sets the per-session message cap, and each change of selection, close
 * or notification sends the summed unseen count to the main form. Dropping a contact card on the
 * control starts a chat or group chat.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using DevExpress.XtraBars.Alerter;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraTab;

using NLog;

using UccAPI;

namespace UcClient
{
   public partial class WidgetChatManager : UccDragDropControl, InterfaceWidget
   {
      /// <summary>
      /// Session id to hosting widget. Broadcasts, unseen and message totals, and the reuse of
      /// existing sessions all read this map, not the tab pages, so a widget missing here is
      /// invisible to them even if its tab still exists.
      /// </summary>
      private Dictionary<string, WidgetChatSession> m_chatSessionsDictionary = new Dictionary<string, WidgetChatSession>();
      private UccServerConnection m_serverConnection = null;
      private DevExpress.XtraBars.BarManager m_barManager = null;
      private FormMain m_mainForm = null;

      /// <summary>
      /// These four formats are read here and again in ApplySkin. The empty and filled panel
      /// formats give the background for when the tab control is hidden or shown, and the own-name
      /// format styles the popup caption.
      /// </summary>
      private UccSkinFormat m_formatPanelEmpty = UccSkinManager.GetFormat("ChatManager", "PanelEmpty");
      private UccSkinFormat m_formatPanelFilled = UccSkinManager.GetFormat("ChatManager", "PanelWithChat");
      private UccSkinFormat m_formatChatSession = UccSkinManager.GetFormat("ChatManager", "ChatSession");
      private UccSkinFormat m_formatOwnName = UccSkinManager.GetFormat("QuickAccessBar", "OwnName");

      private static Logger m_logger = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Max chat messages count for a session. This field may get adjusted in runtime depending on existing session count. 
      /// With a lot of session the count of chat messages count should be reduced to reduce memory footprint.
      /// </summary>
      internal int MaxChatMessageCountPerSession = 150;

      /// <summary>
      /// If a new message comes in and it's older than the value specified here it will not be show as popup message.
      /// </summary>
      private TimeSpan m_maxMessageAgeForNotification = new TimeSpan(0, 0, 1); // second

      /// <summary>
      /// The dependencies are stored before InitializeComponent. The alert click handler can only
      /// be attached after InitializeComponent, because that is where alertControl is created.
      /// GotFocus and VisibleChanged both lead to OnChatManagerBecameVisible.
      /// </summary>
      public WidgetChatManager(UccServerConnection serverConnection, DevExpress.XtraBars.BarManager barManager, FormMain mainForm)
      {
         m_serverConnection = serverConnection;
         m_barManager = barManager;
         m_mainForm = mainForm;

         InitializeComponent();
         this.alertControl.AlertClick += new AlertClickEventHandler(alertControl_AlertClick);
         this.Disposed += new EventHandler(WidgetChatmanager_Disposed);
         this.GotFocus += WidgetChatManager_GotFocus;
         this.VisibleChanged += WidgetChatManager_VisibleChanged;

         xtraTabControlChatSessions.PaintStyleName = "DallaVanPaintStyle";
      }

      /// <summary>
      /// Places the tab control 4 pixels from the top and anchors it on all sides so it follows
      /// later resizes. CalculateLayout at the end moves it to the origin and sizes it to the full
      /// client area. Drag-and-drop registration here is undone in the Disposed handler.
      /// </summary>
      private void WidgetChatmanager_Load(object sender, EventArgs e)
      {
         xtraTabControlChatSessions.Location = new Point(0, 4);
         xtraTabControlChatSessions.Width = base.ClientSize.Width;
         xtraTabControlChatSessions.Height = base.ClientSize.Height - xtraTabControlChatSessions.Location.Y;
         xtraTabControlChatSessions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
         xtraTabControlChatSessions.TabPageWidth = 200;

         InitializeDragDrop(true);

         ApplySkin();
         CalculateLayout();
      }

      /// <summary>
      /// The handler unhooks itself first, then removes the drag-and-drop registration made in Load
      /// and destroys the window handle.
      /// </summary>
      private void WidgetChatmanager_Disposed(object sender, EventArgs e)
      {
         this.Disposed -= new EventHandler(WidgetChatmanager_Disposed);
         UnInitializeDragDrop(true);
         this.DestroyHandle();
      }

      /// <summary>
      /// Tells the host which kind of widget this is; the value is fixed for the type.
      /// </summary>
      public WidgetTypes WidgetType
      {
         get
         {
            return WidgetTypes.WidgetChatManager;
         }
      }

      /// <summary>
      /// The tab control is visible only while it has at least one page, and the background follows
      /// that state. The cap update runs afterwards and returns early when the control is hidden,
      /// so after the last tab closes the cap keeps its last value.
      /// </summary>
      private void HideTabControlWhenEmpty()
      {
         xtraTabControlChatSessions.Visible = xtraTabControlChatSessions.TabPages.Count > 0;
         base.BackColor = xtraTabControlChatSessions.Visible ? m_formatPanelFilled.BackColor : m_formatPanelEmpty.BackColor;
         UpdateMaxCountOfVisualChatMessagePerSession();
      }

      /// <summary>
      /// Sets the per-session message cap from the tab count. 20 or fewer tabs give 150; above that
      /// the cap is 3000 split evenly by integer division, e.g. 21 tabs give 142, 30 give 100 and
      /// 40 give 75.
      /// </summary>
      private void UpdateMaxCountOfVisualChatMessagePerSession()
      {
         if (!xtraTabControlChatSessions.Visible)
         {
            return;
         }
         const int Threshold = 20;
         int oldValue = MaxChatMessageCountPerSession;
         if (xtraTabControlChatSessions.TabPages.Count <= Threshold)
         {
            MaxChatMessageCountPerSession = 150;
         }
         else
         {
            MaxChatMessageCountPerSession = 3000 / xtraTabControlChatSessions.TabPages.Count;
         }

         // Only a lower cap acts on existing sessions, trimming each to the new limit. A higher
         // cap is just logged; nothing here adds dropped messages back.
         if (MaxChatMessageCountPerSession < oldValue)
         {
            foreach (WidgetChatSession current in m_chatSessionsDictionary.Values)
            {
               current.ReduceCountOfMessagesToMaxAllowed(MaxChatMessageCountPerSession);
            }
         }
         else if (MaxChatMessageCountPerSession > oldValue)
         {
            m_logger.Info(String.Format("Increase max count of visual chat messages from {0} to {1}", oldValue, MaxChatMessageCountPerSession));
         }
      }

      /// <summary>
      /// Fills the whole client area with the tab control and then sizes each page's session widget
      /// to its page's client size before it lays itself out. Each page has its own try block, so a
      /// failure on one page, such as a first control that is not a session widget, does not stop
      /// the others.
      /// </summary>
      public void CalculateLayout()
      {
         xtraTabControlChatSessions.Location = new Point(0, 0);
         xtraTabControlChatSessions.Width = base.ClientSize.Width;
         xtraTabControlChatSessions.Height = base.ClientSize.Height;
         HideTabControlWhenEmpty();

         foreach (DevExpress.XtraTab.XtraTabPage currentTab in xtraTabControlChatSessions.TabPages)
         {
            if (currentTab.Controls.Count > 0)
            {
               try
               {
                  WidgetChatSession currentChatSession = (WidgetChatSession)currentTab.Controls[0];
                  if (currentChatSession == null)
                  {
                     continue;
                  }

                  currentChatSession.Location = new Point(0, 0);
                  currentChatSession.Size = currentTab.ClientSize;
                  currentChatSession.CalculateLayout();
               }
               catch (Exception)
               {
               }
            }
         }

      }

      /// <summary>
      /// Reloads the formats so a changed skin takes effect, and recolours the background from the
      /// current visibility. It then resizes and reskins each session widget with the same per-page
      /// error handling as CalculateLayout, and finally styles the popup caption.
      /// </summary>
      public void ApplySkin()
      {
         m_formatPanelEmpty = UccSkinManager.GetFormat("ChatManager", "PanelEmpty");
         m_formatPanelFilled = UccSkinManager.GetFormat("ChatManager", "PanelWithChat");
         m_formatChatSession = UccSkinManager.GetFormat("ChatManager", "ChatSession");
         m_formatOwnName = UccSkinManager.GetFormat("QuickAccessBar", "OwnName");

         base.BackColor = xtraTabControlChatSessions.Visible ? m_formatPanelFilled.BackColor : m_formatPanelEmpty.BackColor;

         foreach (DevExpress.XtraTab.XtraTabPage currentTab in xtraTabControlChatSessions.TabPages)
         {
            if (currentTab.Controls.Count > 0)
            {
               try
               {
                  WidgetChatSession currentChatSession = (WidgetChatSession)currentTab.Controls[0];
                  if (currentChatSession == null)
                  {
                     continue;
                  }

                  currentChatSession.Location = new Point(0, 0);
                  currentChatSession.Width = currentTab.ClientSize.Width;
                  currentChatSession.Height = currentTab.ClientSize.Height;
                  currentChatSession.ApplySkin();
               }
               catch (Exception)
               {
               }
            }
         }


         alertControl.AppearanceCaption.ForeColor = m_formatOwnName.ForeColor;
         // A font size of zero means the skin gives no size, and then the alert control keeps its
         // current caption font; only the fore colour is applied.
         if (m_formatOwnName.FontSize != 0.0f)
         {
            alertControl.AppearanceCaption.Font = new Font(m_formatOwnName.Font, m_formatOwnName.FontSize, m_formatOwnName.FontUnit);
         }
      }

      /// <summary>
      /// Renders the chat icon at an upscaled 44 by 22 size and enlarges its canvas by the upscaled
      /// padding (0, 0, 4, 0).
      /// </summary>
      public Image GetPanelIcon()
      {
         Image imgChat = UccSkinManager.RenderSvg("Panels", "window_option_chat.svg", UccSkinManager.UpScaleSize(44, 22, true), false);
         return ImageUtils.EnlargeCanvas(imgChat, UccSkinManager.UpScalePadding(0, 0, 4, 0));
      }

      /// <summary>
      /// Localized title looked up by resource key.
      /// </summary>
      public string GetPanelTitle()
      {
         return UccUtils.GetString("TitleChatPanel");
      }

      /// <summary>
      /// Returns the widget for a session id, creating a tab only when showChatTab is true. When it
      /// is false for an unknown id, nothing is recorded and null is returned, so a later event for
      /// that id may still create the tab. A new widget is stored under the id and isNewSessionTab
      /// is set, which NotifyUser uses to choose the sound. Carbon copies never change the selected
      /// tab, neither here nor in AddNewTabPage.
      /// </summary>
      private WidgetChatSession GetChatSessionWidgetForId(string sessionId, bool selectPage, bool showChatTab, bool isMultiUserChat, out bool isNewSessionTab, bool wasCarbonCopy)
      {
         WidgetChatSession chatSessionWidget = null;
         isNewSessionTab = false;
         if (!m_chatSessionsDictionary.TryGetValue(sessionId, out chatSessionWidget))
         {
            if (!showChatTab)
            {
               // There's a reason why not to show a tab.
               // Then we return null because there's no chat session widget hosting the chat session.
               return null;
            }

            chatSessionWidget = AddNewTabPage(sessionId, selectPage, isMultiUserChat, wasCarbonCopy);
            m_chatSessionsDictionary[sessionId] = chatSessionWidget;
            isNewSessionTab = true;
         }
         else
         {
            if (selectPage && !wasCarbonCopy)
            {
               XtraTabPage tabPage = chatSessionWidget.TabPage;
               if (tabPage != null)
               {
                  this.xtraTabControlChatSessions.SelectedTabPage = tabPage;
               }
            }
         }
         return chatSessionWidget;
      }

      /// <summary>
      /// Forwards a mouse wheel event from the form to the session shown in the selected tab; with
      /// no selection it does nothing.
      /// </summary>
      internal void OnFormMouseWheel(Point screenPos, int delta)
      {
         XtraTabPage tabPage = this.xtraTabControlChatSessions.SelectedTabPage;
         if (tabPage == null)
         {
            return;
         }

         WidgetChatSession chatSessionWidget = (WidgetChatSession)tabPage.Controls[0];
         if (chatSessionWidget == null)
         {
            return;
         }
         chatSessionWidget.OnFormMouseWheel(screenPos, delta);
      }

      /// <summary>
      /// Handles three groups of events: session events, message events, and contact changes sent
      /// to every session. Other event types are ignored.
      /// </summary>
      public void OnUccEvent(UccEventBase uccEvent)
      {
         WidgetChatSession chatSessionWidget = null;
         bool isNewChatSession = false;
         switch (uccEvent.EventType)
         {
            case UccEventType.UccChatSessionEvent:
               UccChatSessionEvent chatSessionEvent = uccEvent as UccChatSessionEvent;
               if (chatSessionEvent == null)
               {
                  return;
               }

               // The event's Outbound flag is passed as selectPage, so an outbound session event
               // brings its tab to the front and an inbound one does not.
               chatSessionWidget = GetChatSessionWidgetForId(chatSessionEvent.SessionId, chatSessionEvent.Outbound, chatSessionEvent.ShowChatTab, chatSessionEvent.IsMultiUserChat, out isNewChatSession, chatSessionEvent.WasCarbonCopy);
               if (chatSessionWidget == null)
               {
                  return;
               }
               switch (chatSessionEvent.SessionInfo)
               {
                  case UccChatSessionInfo.Began:
                  case UccChatSessionInfo.Terminated:
                     chatSessionWidget.OnUccEvent(uccEvent);
                     break;
                  default:
                     chatSessionWidget.OnUccEvent(uccEvent);
                     break;
               }
               break;

            // Message events never select a tab (selectPage is false); they may only create one
            // when ShowChatTab is set.
            case UccEventType.UccChatMessageEvent:
               UccChatMessageEvent chatMessageEvent = uccEvent as UccChatMessageEvent;
               UccChatMessage chatMessage = chatMessageEvent?.ChatMessage;
               if (chatMessage == null)
               {
                  return;
               }

               chatSessionWidget = GetChatSessionWidgetForId(chatMessage.SessionId, false, chatMessageEvent.ShowChatTab, chatMessageEvent.IsMultiUserChat, out isNewChatSession, chatMessageEvent.WasCarbonCopy);
               if (chatSessionWidget == null)
               {
                  // There should be a tab for the session because it is a chat message for a new session coming from the server
                  // It could be a OldMessagesReceived event too, in this case -> no chat session but nevertheless chat messages -> ignore them here!
                  m_logger.Warn("No chat session widget for session " + chatMessage.SessionId);
                  return;
               }

               // The message reaches the session widget before the notification checks. Error,
               // outbound and older messages are therefore still shown in the tab but trigger no
               // counter update, popup, flash or sound.
               chatSessionWidget.OnUccEvent(uccEvent);

               // Age is DateTime.Now minus the message timestamp. A message stamped 3 seconds ago
               // has an age of 3 s, which exceeds the 1 s limit, so it returns here; one stamped
               // 0.5 s ago goes on to notification.
               if (chatMessageEvent.IsError || chatMessage.Outbound || DateTime.Now - chatMessage.Timestamp > m_maxMessageAgeForNotification)
               {
                  return;
               }

               // Chat PopUp Message stuff
               Image avatarBitmap = null;
               // The popup avatar needs the peer's function key. The lookup is retried up to 20
               // times with 50 ms pauses, so it waits at most about one second on the calling
               // thread. If no key is found, the popup is shown without an avatar.
               if (Properties.Settings.Default.ShowPopUpForNewChatMessages)
               {
                  UccFunctionKey functionKey = null;
                  for (int i = 0; i < 20; ++i)
                  {
                     functionKey = chatSessionWidget.GetFunctionKeyForJabberId(chatMessage.JabberIdPeer, false);
                     if (functionKey != null)
                     {
                        break;
                     }
                     Thread.Sleep(50);
                  }

                  if (functionKey != null)
                  {
                     // Use the WidgetBusyLampField to render the bitmap that will be shown in the alert popup
                     WidgetBusyLampField blf = new WidgetBusyLampField(functionKey, m_serverConnection, m_mainForm, m_barManager, BlfVisualizationType.BlfChatBubble);
                     Rectangle bounds = new Rectangle(0, 0, blf.Width, blf.Height);
                     Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height);
                     blf.DrawToBitmap(bitmap, bounds);
                     blf.Dispose();
                     avatarBitmap = bitmap;
                  }
               }
               NotifyUser(isNewChatSession, chatMessage, avatarBitmap, chatSessionWidget, chatMessageEvent.WasCarbonCopy);
               break;
            // Contact name, picture and presence changes can concern any session, so they go to
            // all of them.
            case UccEventType.UccContactDisplayNameChangedEvent:
            case UccEventType.UccContactPictureChangedEvent:
            case UccEventType.UccContactPresenceStateChangedEvent:
               foreach (WidgetChatSession current in this.m_chatSessionsDictionary.Values)
               {
                  current.OnUccEvent(uccEvent);
               }
               break;
         }
      }

      /// <summary>
      /// Passes the offline display to every open session.
      /// </summary>
      internal void ShowAllBlfsAsOffline()
      {
         foreach (WidgetChatSession current in this.m_chatSessionsDictionary.Values)
         {
            current.ShowAllBlfsAsOffline();
         }
      }

      /// <summary>
      /// Asks every open session to refresh its lamp field states.
      /// </summary>
      internal void RefreshAllBlfStates()
      {
         foreach (WidgetChatSession current in this.m_chatSessionsDictionary.Values)
         {
            current.RefreshAllBlfStates();
         }
      }

      /// <summary>
      /// Total messages held by all sessions, e.g. sessions holding 150, 100 and 20 messages give
      /// 270.
      /// </summary>
      internal int VisualChatMessageCount
      {
         get
         {
            int totalMessagesCount = 0;
            foreach (WidgetChatSession current in this.m_chatSessionsDictionary.Values)
            {
               totalMessagesCount += current.MessagesCount;
            }
            return totalMessagesCount;
         }
      }
      /// <summary>
      /// Brings up the chat manager, then shows the session stored in the alert's Tag. A Tag that
      /// is not a session widget becomes null, and the show method then returns after activating
      /// the dock panel. The alert form is closed last.
      /// </summary>
      private void alertControl_AlertClick(object sender, AlertClickEventArgs eventArgs)
      {
         m_mainForm.ShowChatManager(true, false);
         this.ShowChatTabForSessionAndScrollToLastMessage(eventArgs.Info.Tag as WidgetChatSession);
         eventArgs.AlertForm.Close();
      }

      /// <summary>
      /// Picks, among sessions with unseen messages, the one whose last unseen message is newest.
      /// The strict comparison keeps the first one found on a tie, in map enumeration order. With
      /// no unseen messages nothing happens.
      /// </summary>
      internal void ShowChatTabForMostRecentMessageAndScrollToLastMessage()
      {
         WidgetChatSession sessionWithMostRecentMessage = null;
         foreach (WidgetChatSession current in m_chatSessionsDictionary.Values)
         {
            if (current.CountUnseenMessages != 0)
            {
               // Has unseen messages
               if (sessionWithMostRecentMessage == null || current.LastUnseenMessageTimeStamp > sessionWithMostRecentMessage.LastUnseenMessageTimeStamp)
               {
                  sessionWithMostRecentMessage = current;
               }
            }
         }

         if (sessionWithMostRecentMessage == null)
         {
            return;
         }

         ShowChatTabForSessionAndScrollToLastMessage(sessionWithMostRecentMessage);
      }

      /// <summary>
      /// When hosted directly in a dock container whose parent panel is tabbed, that panel becomes
      /// the active child so the chat manager is in front. The check needs the parent's type to be
      /// exactly ControlContainer.
      /// </summary>
      private void ShowChatTabForSessionAndScrollToLastMessage(WidgetChatSession chatSessionWidget)
      {
         Control parent = this.Parent;
         // The check means the parent's type is exactly ControlContainer; a subclass does not
         // match.
         if (parent != null && parent.GetType() == typeof(ControlContainer))
         {
            DockPanel dockPanel = ((ControlContainer)parent).Panel;
            DockPanel parentPanel = dockPanel?.ParentPanel;
            if (parentPanel != null && parentPanel.Tabbed)
            {
               parentPanel.ActiveChild = dockPanel;
            }
         }

         XtraTabPage tabPage = chatSessionWidget?.TabPage;
         if (tabPage == null)
         {
            return;
         }

         // If the page is still in the control, it is selected, marked as the selected session and
         // scrolled to the end, and its unseen count is reset before the total is recomputed.
         if (xtraTabControlChatSessions.TabPages.Contains(tabPage))
         {
            xtraTabControlChatSessions.SelectedTabPage = tabPage;
            chatSessionWidget.IsSelectedChatSession = true;
            chatSessionWidget.ScrollToLatestMessage();
            chatSessionWidget.ResetCounterUnseenMessages();
            UpdateTotalUnseenChatMessagesCounter();
            return;
         }

         bool isNewSessionTab;
         // Otherwise the id is looked up again with tab display and selection on. If the id has
         // left the map, a new tab and widget are built; if it is still mapped, only its TabPage
         // is selected.
         GetChatSessionWidgetForId(chatSessionWidget.SessionId, true, true, chatSessionWidget.IsMultiUserChat, out isNewSessionTab, false);
      }

      /// <summary>
      /// Only the change to visible triggers an update; hiding does nothing.
      /// </summary>
      private void WidgetChatManager_VisibleChanged(object sender, EventArgs e)
      {
         if (!this.Visible)
         {
            return;
         }
         OnChatManagerBecameVisible();
      }

      private void WidgetChatManager_GotFocus(object sender, EventArgs e)
      {
         this.OnChatManagerBecameVisible();
      }

      /// <summary>
      /// Marks the session in the selected tab as selected and recomputes the total unseen count.
      /// It returns early when no tab is selected or the page holds no control.
      /// </summary>
      private void OnChatManagerBecameVisible()
      {
         XtraTabPage tabPage = this.xtraTabControlChatSessions.SelectedTabPage;
         if (tabPage == null)
         {
            return;
         }

         if (tabPage.Controls.Count == 0)
         {
            return;
         }

         WidgetChatSession chatSessionWidget = (WidgetChatSession)tabPage.Controls[0];
         if (chatSessionWidget == null)
         {
            return;
         }

         chatSessionWidget.IsSelectedChatSession = true;
         UpdateTotalUnseenChatMessagesCounter();
      }

      private void WidgetChatmanager_ClientSizeChanged(object sender, EventArgs e)
      {
      }

      /// <summary>
      /// Visible means all of the following hold: the control is shown, its dock panel and that
      /// panel's parent are not hidden, and the hosting form is shown and not minimized. The dock
      /// checks apply only when the parent's type is exactly ControlContainer.
      /// </summary>
      internal bool IsChatManagerVisible()
      {
         if (!base.Visible)
         {
            return false;
         }

         Control parent = this.Parent;
         if (parent != null && parent.GetType() == typeof(ControlContainer))
         {
            DockPanel dockPanel = ((ControlContainer)parent).Panel;
            if (dockPanel != null)
            {
               if (dockPanel.Visibility == DockVisibility.Hidden)
               {
                  return false;
               }
               DockPanel parentPanel = dockPanel.ParentPanel;
               if (parentPanel != null && parentPanel.Visibility == DockVisibility.Hidden)
               {
                  return false;
               }
            }
         }

         Form parentForm = m_mainForm.GetParentForm(this);
         if (!parentForm.Visible)
         {
            return false;
         }

         FormWindowState windowState = parentForm.WindowState;
         if (windowState == FormWindowState.Minimized)
         {
            return false;
         }

         return true;
      }



      /// <summary>
      /// Blinks, sets a counter, plays a sound.
      /// </summary>
      private void NotifyUser(bool newSession, UccChatMessage chatMessage, Image avatar, WidgetChatSession chatSessionWidget, bool wasCarbonCopy)
      {
         // The total unseen count is refreshed before any setting is checked, so it stays current
         // even when popup and sound are turned off.
         this.UpdateTotalUnseenChatMessagesCounter();

         // Carbon copies neither show nor flash the host form.
         if (!wasCarbonCopy)
         {
            m_mainForm.ShowUserControlsParentFormAndFlash(this, Properties.Settings.Default.ShowWindowOnNewChatMessage, Properties.Settings.Default.FlashWindowOnNewChatMessage);
         }

         // PopUp Message
         if (Properties.Settings.Default.ShowPopUpForNewChatMessages && chatMessage.ShowPopUp)
         {
            MyAlertInfo info = new MyAlertInfo(
               chatMessage.DisplayName, 
               chatMessage.MessageText, 
               chatMessage.MessageText,
               avatar, 
               chatSessionWidget, 
               this.BackColor);
            // The duration setting is in seconds and AutoFormDelay is in milliseconds, e.g. 5
            // becomes 5000.
            alertControl.AutoFormDelay = 1000 * Properties.Settings.Default.ShowPopUpForNewChatMessagesDuration;
            alertControl.Show(null, info);
         }

         // The sound depends on the user's own presence. In do-not-disturb, sound stops only if
         // suppression for DND is set; otherwise the online path is taken. Unknown and every other
         // state stop if suppression for unavailable is set, and otherwise also take the online
         // path.
         switch (m_serverConnection.OwnPresenceState)
         {
            case UccXmppPresenceState.ucXmppPresenceStateDnd: // DND (do not disturb)
               if (Properties.Settings.Default.SuppressChatSoundsWhenDnd)
               {
                  return;
               }
               goto case UccXmppPresenceState.ucXmppPresenceStateDefault;

            case UccXmppPresenceState.ucXmppPresenceStateUnknown:
            default:
               if (Properties.Settings.Default.SuppressChatSoundsWhenUnavailable)
               {
                  return;
               }
               goto case UccXmppPresenceState.ucXmppPresenceStateDefault;

            case UccXmppPresenceState.ucXmppPresenceStateDefault:
            case UccXmppPresenceState.ucXmppPresenceStateOnline:


               // Even when online, telephony do-not-disturb mutes chat sounds if the DND
               // suppression setting is on.
               if (Properties.Settings.Default.SuppressChatSoundsWhenDnd && m_serverConnection.IsTelephonyDnd)
               {
                  return;
               }

               // For a new session with a session sound configured, only that sound plays. In
               // every other case the message sound plays if it is configured, so a new session
               // without a session sound gets the message sound. Environment variables in the path
               // are expanded first.
               if (newSession && Properties.Settings.Default.PlaySoundOnNewChatSession && !String.IsNullOrEmpty(Properties.Settings.Default.SoundFileOnNewChatSession))
               {
                  m_serverConnection.PhoneClient.PlayNotificationSound(Environment.ExpandEnvironmentVariables(Properties.Settings.Default.SoundFileOnNewChatSession));
               }
               else if (Properties.Settings.Default.PlaySoundOnNewChatMessage && !String.IsNullOrEmpty(Properties.Settings.Default.SoundFileOnNewChatMessage))
               {
                  m_serverConnection.PhoneClient.PlayNotificationSound(Environment.ExpandEnvironmentVariables(Properties.Settings.Default.SoundFileOnNewChatMessage));
               }
               break;
         }
      }



      /// <summary>
      /// The page is added to the control before the widget is created, because the widget receives
      /// the page. The widget is then sized to the page and anchored, laid out and skinned, in that
      /// order. The close-button mode is set again on every add.
      /// </summary>
      private WidgetChatSession AddNewTabPage(string sessionId, bool selectNewTabPage, bool isMultiUserChat, bool wasCarbonCopy)
      {
         XtraTabPage tabPage = new XtraTabPage();
         xtraTabControlChatSessions.TabPages.Add(tabPage);
         xtraTabControlChatSessions.ClosePageButtonShowMode = DevExpress.XtraTab.ClosePageButtonShowMode.InActiveTabPageHeaderAndOnMouseHover;
         tabPage.ShowCloseButton = DevExpress.Utils.DefaultBoolean.True;

         WidgetChatSession newChatSessionWidget = new WidgetChatSession(m_serverConnection, m_barManager, m_mainForm, tabPage, sessionId, isMultiUserChat, this);
         tabPage.Controls.Add(newChatSessionWidget);

         newChatSessionWidget.Location = new Point(0, 0);
         newChatSessionWidget.Width = tabPage.ClientSize.Width;
         newChatSessionWidget.Height = tabPage.ClientSize.Height;
         newChatSessionWidget.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
         newChatSessionWidget.CalculateLayout();
         newChatSessionWidget.ApplySkin();
         // The widget starts as selected only if its page is already the selected one at this
         // point.
         newChatSessionWidget.IsSelectedChatSession = tabPage == this.xtraTabControlChatSessions.SelectedTabPage;

         if (selectNewTabPage && !wasCarbonCopy)
         {
            xtraTabControlChatSessions.SelectedTabPage = tabPage;
         }

         // This makes the control visible and recalculates the cap. Adding a 21st tab lowers the
         // cap to 142 and trims every mapped session. The new widget is not yet in the map at this
         // point, since the caller inserts it after this method returns.
         HideTabControlWhenEmpty();

         return newChatSessionWidget;
      }

      /// <summary>
      /// Sums CountUnseenMessages over the mapped sessions and sends the total to the main form;
      /// with no sessions it sends 0.
      /// </summary>
      internal void UpdateTotalUnseenChatMessagesCounter()
      {
         int totalUnseenChatMessagesCount = 0;
         foreach (WidgetChatSession current in this.m_chatSessionsDictionary.Values)
         {
            totalUnseenChatMessagesCount += current.CountUnseenMessages;
         }
         this.m_mainForm.SetUnseenChatMessagesCount(totalUnseenChatMessagesCount);
      }

      /// <summary>
      /// The previous session is marked as not selected and its splitter position is saved. The new
      /// session is resized, laid out and marked selected, and the total is refreshed. A nonzero
      /// saved position is copied to the new session, so the splitter stays in place when switching
      /// tabs.
      /// </summary>
      private void xtraTabControlChatSessions_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
      {
         XtraTabPage newlySelectedTab = e.Page;
         XtraTabPage formerlySelectedTab = e.PrevPage;

         int formerlySelectedTabChatSessionSplitterPos = 0;
         if (formerlySelectedTab != null && formerlySelectedTab.Controls.Count > 0)
         {
            try
            {
               WidgetChatSession chatSessionWidget = (WidgetChatSession)formerlySelectedTab.Controls[0];
               if (chatSessionWidget == null)
               {
                  return;
               }
               chatSessionWidget.IsSelectedChatSession = false;
               formerlySelectedTabChatSessionSplitterPos = chatSessionWidget.GetSplitterPosition();
            }
            catch (Exception)
            {
            }
         }

         if (newlySelectedTab == null)
         {
            return;
         }

         try
         {
            if (newlySelectedTab.Controls.Count == 0)
            {
               return;
            }

            WidgetChatSession chatSessionWidget = (WidgetChatSession)newlySelectedTab.Controls[0];
            if (chatSessionWidget == null)
            {
               return;
            }
            chatSessionWidget.Location = new Point(0, 0);
            chatSessionWidget.Size = newlySelectedTab.ClientSize;
            chatSessionWidget.CalculateLayout();
            chatSessionWidget.IsSelectedChatSession = true;
            UpdateTotalUnseenChatMessagesCounter();

            if (formerlySelectedTabChatSessionSplitterPos == 0)
            {
               return;
            }
            chatSessionWidget.SetSplitterPosition(formerlySelectedTabChatSessionSplitterPos);
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// The closed page comes from the close-button event arguments; any other argument type gives
      /// null and nothing happens.
      /// </summary>
      private void xtraTabControlChatSessions_CloseButtonClick(object sender, EventArgs e)
      {
         XtraTabPage closeButtonTabPage = ((DevExpress.XtraTab.ViewInfo.PageEventArgs)(e as DevExpress.XtraTab.ViewInfo.ClosePageButtonEventArgs))?.Page as XtraTabPage;
         if (closeButtonTabPage == null)
         {
            return;
         }

         // Close the chat session page
         try
         {
            WidgetChatSession chatSessionWidget = (WidgetChatSession)((closeButtonTabPage).Controls[0]);
            if (chatSessionWidget == null)
            {
               return;
            }
            // The session is left, removed from the map and disposed before the page itself is
            // removed. Errors are swallowed so that the page removal and the counter update below
            // still run.
            chatSessionWidget.LeaveChatSession();
            m_chatSessionsDictionary.Remove(chatSessionWidget.SessionId);
            chatSessionWidget.Dispose();
         }
         catch (Exception)
         {
         }

         // Selection moves before removal. For example, with three tabs, closing index 2 selects 1
         // and closing index 0 selects 1; closing the only tab changes nothing. The selection
         // change event still sees the closing page as the previous page.
         if (closeButtonTabPage == this.xtraTabControlChatSessions.SelectedTabPage)
         {
            int index = this.xtraTabControlChatSessions.SelectedTabPageIndex;
            // The close button belongs the the selected tab page that is about to be removed
            if (index + 1 == this.xtraTabControlChatSessions.TabPages.Count && index > 0)
            {
               // It's the last tab in the list -> Select the one left to it if it exists
               this.xtraTabControlChatSessions.SelectedTabPageIndex = index - 1;
            }
            else
            {
               if (index + 1 < this.xtraTabControlChatSessions.TabPages.Count)
               {
                  this.xtraTabControlChatSessions.SelectedTabPageIndex = index + 1;
               }
            }
         }

         // Removing the page and then recomputing the total and visibility keeps the counter and
         // the message cap in line with the remaining tabs.
         this.xtraTabControlChatSessions.TabPages.Remove(closeButtonTabPage);

         this.UpdateTotalUnseenChatMessagesCounter();
         this.HideTabControlWhenEmpty();
      }

      /// <summary>
      /// Leaves and disposes every session. An exception ends this loop for the remaining sessions,
      /// but the second block still clears the map and the tab pages and hides the empty control.
      /// </summary>
      internal void ClearAllChatTabs()
      {
         try
         {
            foreach (WidgetChatSession current in m_chatSessionsDictionary.Values)
            {
               current.LeaveChatSession();
               current.Dispose();
            }
         }
         catch (Exception)
         {
         }

         try
         {
            m_chatSessionsDictionary.Clear();
            xtraTabControlChatSessions.TabPages.Clear();
            this.HideTabControlWhenEmpty();
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// This control is never a drag source; it offers no drag data.
      /// </summary>
      protected override void OnInitDragDropData(out UccDragDropData uccDragDropData)
      {
         uccDragDropData = null;
      }

      /// <summary>
      /// Drops are refused while instant messaging is not allowed. A lamp field card of the user's
      /// own number is rejected, a group card allows a group chat, and any other card with a
      /// non-empty jabber id allows a one-to-one chat. Data with no source is accepted only with a
      /// jabber id, and every other source is refused.
      /// </summary>
      protected override bool CanDropHere(UccDragDropData uccDragDropData, Point mousePosClientCoordinates, ref UccDragDropEffect uccDragDropEffect)
      {
         if (!m_serverConnection.IsInstantMessagingAllowed)
         {
            return false;
         }

         switch (uccDragDropData.DragDropSource)
         {
            case UccDragDropSource.DragDropSourceBusyLampField:
               if (uccDragDropData.IsSelfBlf)
               {
                  // Don't allow to drop a blf of own phone number on the chat manager. (No need for a chat with self)
                  return false;
               }

               if (uccDragDropData.IsGroupBlf)
               {
                  uccDragDropEffect = UccDragDropEffect.DragDropGroupchat;
                  return true;
               }

               // Let's allow drag and drop chat-related blf cards to the chat manager
               if (uccDragDropData.JabberId != null && uccDragDropData.JabberId.Length > 0)
               {
                  uccDragDropEffect = UccDragDropEffect.DragDropChat;
                  return true;
               }
               break;

            case UccDragDropSource.DragDropSourceNone:
               if (uccDragDropData.JabberId != null && uccDragDropData.JabberId.Length > 0)
               {
                  uccDragDropEffect = UccDragDropEffect.DragDropChat;
                  return true;
               }
               break;
         }
         return false;
      }

      /// <summary>
      /// Acts on the effect chosen in CanDropHere. A group card with the group-chat effect creates
      /// or joins the persistent group chat for its roster group name. Otherwise a non-empty jabber
      /// id with the chat effect asks the server connection for a new chat session.
      /// </summary>
      protected override void DropHere(UccDragDropData dragDropData, Point mousePosClientCoordinates, UccDragDropEffect uccDragDropEffect)
      {
         switch (dragDropData.DragDropSource)
         {
            case UccDragDropSource.DragDropSourceBusyLampField:
            case UccDragDropSource.DragDropSourceNone:
               string jabberId = dragDropData.JabberId;

               if (dragDropData.IsGroupBlf && uccDragDropEffect == UccDragDropEffect.DragDropGroupchat)
               {
                  m_serverConnection.CreateOrJoinPersistentMultiUserChatForRosterGroup(dragDropData.GroupName);
               }
               else if (!String.IsNullOrEmpty(jabberId))
               {
                  if (uccDragDropEffect == UccDragDropEffect.DragDropChat)
                  {
                     m_serverConnection.CreateChatSession(jabberId, true);
                  }
               }

               break;

            default:
               // Other drag and drop sources are not supposed to arrive here
               break;
         }
      }
   }
}
