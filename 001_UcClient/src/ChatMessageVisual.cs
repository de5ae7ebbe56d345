/*
 * Builds one chat entry as a skinned bubble panel: a title strip with author and time, a message
 * body, and a footer strip, each made of rounded corner pieces and a center fill. Each setter
 * stores its state and then calls CreateChatMessageControls. That method disposes and rebuilds
 * every child control except the busy lamp widget, then calls AdjustHeight to fit the panel to the
 * wrapped text. Appending text or errors turns a single entry into a list of parts, each drawn
 * with its own time and a separator. The copy methods turn the stored text back into plain strings
 * for the clipboard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.InternalItems;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using NLog;
using UccAPI;
using UccSipPhone;

namespace UcClient
{
  public class ChatMessageVisual : XtraPanel
  {
    /// <summary>
    /// Corner length passed to ImageUtils.ColoredRectangle for all four corner pieces of the title
    /// and footer strips.
    /// </summary>
    const int m_cornerLen = 3;

    UccServerConnection m_serverConnection = null;

    BarManager m_barManager = null;
    FormMain m_mainForm = null;

    TextBox textboxMessage = null;

    WidgetChatSession m_parentChatSession = null;

    // skinned visuals
    UccSkinFormat m_formatOwnMessageTitle = UccSkinManager.GetFormat("ChatManager", "OwnMessageTitle");
    UccSkinFormat m_formatOwnMessage = UccSkinManager.GetFormat("ChatManager", "OwnMessage");
    UccSkinFormat m_formatOwnMessageError = UccSkinManager.GetFormat("ChatManager", "OwnMessageError");
    UccSkinFormat m_formatPeerMessageTitle = UccSkinManager.GetFormat("ChatManager", "PeerMessageTitle");
    UccSkinFormat m_formatPeerMessage = UccSkinManager.GetFormat("ChatManager", "PeerMessage");
    UccSkinFormat m_formatChatSession = UccSkinManager.GetFormat("ChatManager", "ChatSession");

    /// <summary>
    /// Only re-reads the six formats. Colors and fonts are copied into controls when they are
    /// built, so existing controls keep the old look until CreateChatMessageControls runs again.
    /// </summary>
    internal void ApplySkin()
    {
      m_formatOwnMessageTitle = UccSkinManager.GetFormat("ChatManager", "OwnMessageTitle");
      m_formatOwnMessage = UccSkinManager.GetFormat("ChatManager", "OwnMessage");
      m_formatOwnMessageError = UccSkinManager.GetFormat("ChatManager", "OwnMessageError");
      m_formatPeerMessageTitle = UccSkinManager.GetFormat("ChatManager", "PeerMessageTitle");
      m_formatPeerMessage = UccSkinManager.GetFormat("ChatManager", "PeerMessage");
      m_formatChatSession = UccSkinManager.GetFormat("ChatManager", "ChatSession");
    }

    /// <summary>
    /// These three panels are replaced by new instances on every rebuild, because the previous ones
    /// are disposed together with the other children.
    /// </summary>
    XtraPanel panelTitle = new XtraPanel();
    XtraPanel panelMessage = new XtraPanel();
    XtraPanel panelFooter = new XtraPanel();

    /// <summary>
    /// The widget comes from outside and is never disposed here. A rebuild only detaches it and
    /// re-adds it for inbound entries.
    /// </summary>
    WidgetBusyLampField m_blf = null;

    string m_author = "";
    string m_jabberId = "";
    string m_chatMessage = "";
    DateTime m_timestamp;
    bool m_outbound = false;
    /// <summary>
    /// Set by SetDummyMessage and never cleared in this class. It makes the body italic, hides the
    /// title time and makes CopyMessage return an empty string.
    /// </summary>
    bool m_isComposingDummyMessage = false;

    /// <summary>
    /// Once true, m_combinedMessages holds every part, with the original m_chatMessage as its first
    /// entry. m_chatMessage itself is not updated afterwards.
    /// </summary>
    bool m_isCombinedMessage = false;
    List<CombinedMessagePart> m_combinedMessages = null;

    /// <summary>
    /// Only stores references. No child controls exist until SetChatMessage, SetDummyMessage or one
    /// of the Add methods triggers a build.
    /// </summary>
    public ChatMessageVisual(WidgetChatSession parentSession, UccServerConnection serverConnection, BarManager barManager, FormMain mainForm, WidgetBusyLampField blf, string jabberId)
    {
      m_parentChatSession = parentSession;

      m_serverConnection = serverConnection;
      m_barManager = barManager;
      m_mainForm = mainForm;

      m_blf = blf;

      m_jabberId = jabberId;
    }

    /// <summary>
    /// Does not reset combined or dummy state, so a later rebuild still follows those flags if they
    /// were set before.
    /// </summary>
    public void SetChatMessage(string author, string chatMessage, DateTime timestamp, bool outbound)
    {
      m_author = author;
      m_chatMessage = chatMessage;
      m_timestamp = timestamp;

      m_outbound = outbound;

      CreateChatMessageControls();
    }

    /// <summary>
    /// The first call seeds the list with the original text and time plus the new one. For example,
    /// SetChatMessage("hi", 10:00) then AddChatMessage("there", 10:01) yields two parts, and the
    /// title time is hidden because each part shows its own. Every call rebuilds all controls, so
    /// the work grows with the number of parts.
    /// </summary>
    public void AddChatMessage(string chatMessage, DateTime timestamp)
    {
      try
      {
        // convert to multi-chat-message
        if (!m_isCombinedMessage)
        {
          m_isCombinedMessage = true;

          m_combinedMessages = new List<CombinedMessagePart>();
          m_combinedMessages.Add(new CombinedMessagePart(m_chatMessage, m_timestamp, false));
          m_combinedMessages.Add(new CombinedMessagePart(chatMessage, timestamp, false));

          CreateChatMessageControls();
        }
        else
        {
          m_combinedMessages.Add(new CombinedMessagePart(chatMessage, timestamp, false));

          CreateChatMessageControls();
        }
      }
      catch (Exception ex)
      {
        // Exceptions are logged and swallowed, so a failed rebuild can leave the panel partly
        // built.
        m_logger.ErrorException("", ex);
      }
    }

    /// <summary>
    /// Works the same as AddChatMessage, but the new part is flagged as an error and drawn with the
    /// error format's color and font.
    /// </summary>
    public void AddChatMessageError(string errorMessage, DateTime timestamp)
    {
      try
      {
        // convert to multi-chat-message
        if (!m_isCombinedMessage)
        {
          m_isCombinedMessage = true;

          m_combinedMessages = new List<CombinedMessagePart>();
          m_combinedMessages.Add(new CombinedMessagePart(m_chatMessage, m_timestamp, false));
          m_combinedMessages.Add(new CombinedMessagePart(errorMessage, timestamp, true));

          CreateChatMessageControls();
        }
        else
        {
          m_combinedMessages.Add(new CombinedMessagePart(errorMessage, timestamp, true));

          CreateChatMessageControls();
        }
      }
      catch (Exception ex)
      {
        m_logger.ErrorException("", ex);
      }
    }

    /// <summary>
    /// Leaves m_timestamp unchanged. This is harmless for display because the title time is hidden
    /// for dummy messages.
    /// </summary>
    public void SetDummyMessage(string author, string chatMessage)
    {
      try
      {
        m_author = author;
        m_chatMessage = chatMessage;
        m_outbound = false;
        m_isComposingDummyMessage = true;

        CreateChatMessageControls();
      }
      catch (Exception ex)
      {
        m_logger.ErrorException("", ex);
      }
    }

    /// <summary>
    /// Removes the previous widget without disposing it and places the new one at the same (8, 7)
    /// spot used during a build. Unlike a build, it also adds the widget for outbound entries, but
    /// the next rebuild clears it there again.
    /// </summary>
    public void SetBlf(WidgetBusyLampField blf)
    {
      try
      {
        if (m_blf != null && Controls.Contains(m_blf))
          Controls.Remove(m_blf);

        m_blf = blf;

        if (m_blf != null)
        {
          Controls.Add(m_blf);
          m_blf.Location = new Point(8, 7);
        }
      }
      catch (Exception ex)
      {
        m_logger.ErrorException("", ex);
      }
    }

    public bool HasBlf
    {
      get
      {
        return (m_blf != null);
      }
    }

    internal WidgetBusyLampField Blf
    {
      get
      {
        return m_blf;
      }
    }

    public bool IsOutbound
    {
      get
      {
        return m_outbound;
      }
    }

    public string JabberId
    {
      get
      {
        return m_jabberId;
      }
    }

    /// <summary>
    /// Read only during a build, so a change shows after the next CreateChatMessageControls.
    /// </summary>
    bool m_usePeerColor = false;
    public bool UsePeerColor
    {
      get
      {
        return m_usePeerColor;
      }
      set
      {
        this.m_usePeerColor = value;
      }
    }

    /// <summary>
    /// When UsePeerColor is set, this replaces the title background. The title corners, the
    /// outbound tail and the separator lines all follow it.
    /// </summary>
    Color m_peerColor = System.Drawing.Color.Pink;
    public Color PeerColor
    {
      get
      {
        return m_peerColor;
      }
      set
      {
        this.m_peerColor = value;
      }
    }

    /// <summary>
    /// Order matters. The title is placed first because the body is positioned below it and takes
    /// its width, and the footer is positioned from the current Height. AdjustHeight then sets the
    /// final height.
    /// </summary>
    public void CreateChatMessageControls()
    {
      try
      {
        this.BackColor = m_formatChatSession.BackColor;

        // clear controls
        if (Controls.Count > 0)
        {
          // Children are copied to an array and the collection is cleared before disposing, so the
          // loop never walks a collection that is changing. m_blf is skipped so the external
          // widget survives.
          Control[] oldControls = new Control[Controls.Count];
          Controls.CopyTo(oldControls, 0);
          Controls.Clear();
          foreach (Control oldControl in oldControls)
          {
            if (oldControl != m_blf)
              oldControl.Dispose();
          }
          // Fresh panels replace the ones just disposed and reused below. textboxMessage is
          // cleared so AdjustHeight cannot touch a disposed box.
          textboxMessage = null;
          panelTitle = new XtraPanel();
          panelMessage = new XtraPanel();
          panelFooter = new XtraPanel();
        }

        // overall size
        Height = 42;
        // The provisional height of 42 only sets where the bottom-anchored footer starts (42 - 3 =
        // 39). AdjustHeight replaces it at the end.
        Margin = new Padding(0);

        // colors
        Color colorTitle = m_outbound ? m_formatOwnMessageTitle.BackColor : m_formatPeerMessageTitle.BackColor;
        Color colorMessage = m_outbound ? m_formatOwnMessage.BackColor : m_formatPeerMessage.BackColor;

        Color colorTitleText = m_outbound ? m_formatOwnMessageTitle.ForeColor : m_formatPeerMessageTitle.ForeColor;
        Color colorMessageText = m_outbound ? m_formatOwnMessage.ForeColor : m_formatPeerMessage.ForeColor;

        Color colorMessageErrorText = m_formatOwnMessageError.ForeColor;

        // Only the title background switches to the peer color. The body keeps its skin color.
        if (m_usePeerColor)
        {
          colorTitle = m_peerColor;
        }

        // default other message font
        Font fontTimestamp = null;
        Font fontAuthor = null;
        Font fontMessageOther = null;

        // The time and author fonts always come from the peer-message format, even for outbound
        // entries. The author font is the same face in bold.
        fontTimestamp = new Font(m_formatPeerMessage.Font, m_formatPeerMessage.FontSize, m_formatPeerMessage.FontUnit);
        fontAuthor = new Font(m_formatPeerMessage.Font, m_formatPeerMessage.FontSize, FontStyle.Bold, m_formatPeerMessage.FontUnit);

        FontStyle fontstyleMessageError = FontStyle.Regular;
        // The error font starts regular and adds italic and bold as the skin flags request. For
        // example, both flags give Bold | Italic.
        if (m_formatOwnMessageError.Italic) fontstyleMessageError |= FontStyle.Italic;
        if (m_formatOwnMessageError.Bold) fontstyleMessageError |= FontStyle.Bold;
        fontMessageOther = new Font(m_formatOwnMessageError.Font, m_formatOwnMessageError.FontSize, fontstyleMessageError, m_formatOwnMessageError.FontUnit);

        // title panel
        panelTitle.Width = Width - 8 - 60 - 11;
        // Width minus 79 makes the strip run from x = 68 to 11 px short of the right edge. For
        // example, a panel width of 300 gives 221.
        panelTitle.Height = 17;
        panelTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.Controls.Add(panelTitle);
        panelTitle.Location = new Point(68, 7);

        {
          // left corner of title with one corner
          PictureBox pictureBox = new PictureBox();
          pictureBox.Width = 8;
          pictureBox.Height = 17;
          pictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
          pictureBox.BackgroundImageLayout = ImageLayout.None;
          // Each corner piece gets a different one of the four flags. The left title piece sets
          // the first flag, the right one the second, and the footer pieces the third and fourth.
          pictureBox.BackgroundImage = ImageUtils.ColoredRectangle(pictureBox.Size, colorTitle, true, false, false, false, m_cornerLen);
          panelTitle.Controls.Add(pictureBox);
          pictureBox.Location = new Point(0, 0);

          // right corner of title with one corner
          PictureBox pictureBox2 = new PictureBox();
          pictureBox2.Width = 8;
          pictureBox2.Height = 17;
          pictureBox2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
          pictureBox2.BackgroundImageLayout = ImageLayout.None;
          pictureBox2.BackgroundImage = ImageUtils.ColoredRectangle(pictureBox.Size, colorTitle, false, true, false, false, m_cornerLen);
          panelTitle.Controls.Add(pictureBox2);
          // The right piece sits flush with the strip end. With width 221 it is placed at x = 213.
          pictureBox2.Location = new Point(panelTitle.Width - pictureBox2.Width, 0);

          // center of title
          XtraPanel panel3 = new XtraPanel();
          // The center fills the gap between the corner pieces: 213 - 0 - 8 = 205 px wide,
          // starting at x = 8.
          panel3.Width = pictureBox2.Location.X - pictureBox.Location.X - pictureBox.Width;
          panel3.Height = pictureBox.Height;
          panel3.Margin = new Padding(0);
          panelTitle.Controls.Add(panel3);
          panel3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
          panel3.Appearance.BackColor = colorTitle;
          panel3.Location = new Point(pictureBox.Width, 0);

          // author
          LabelControl labelAuthor = new LabelControl();
          labelAuthor.Font = fontAuthor;
          labelAuthor.Text = m_author;
          labelAuthor.Appearance.ForeColor = colorTitleText;
          panel3.Controls.Add(labelAuthor);
          labelAuthor.Location = new Point(2, 1);
          labelAuthor.Anchor = AnchorStyles.Top | AnchorStyles.Left;

          // timestamp
          LabelControl labelTimestamp = new LabelControl();
          labelTimestamp.Font = fontTimestamp;
          labelTimestamp.Text = m_timestamp.ToShortTimeString();
          labelTimestamp.Appearance.ForeColor = colorTitleText;
          panel3.Controls.Add(labelTimestamp);
          // Uses the label's width after its text is set, to right-align the time 1 px from the
          // center panel's edge.
          labelTimestamp.Location = new Point(panel3.Width - labelTimestamp.Width - 1, 1);
          labelTimestamp.Anchor = AnchorStyles.Top | AnchorStyles.Right;
          // Hidden for combined entries, whose parts each show a time, and for dummy entries.
          labelTimestamp.Visible = (!m_isComposingDummyMessage && !m_isCombinedMessage);

          // own display tail
          if (m_outbound)
          {
            // The tail uses the skin PNG as an alpha mask over a bitmap filled with the title
            // color, so its shape follows the skin and its color matches the title. With no PNG,
            // no tail is drawn.
            Bitmap paint = null;
            Bitmap blub = UccSkinManager.GetPng("Chat", "chat_nase.png");
            if (blub != null)
            {
              paint = new Bitmap(blub.Width, blub.Height);
              using (Graphics g = Graphics.FromImage(paint))
              {
                g.FillRectangle(new SolidBrush(colorTitle), new Rectangle(0, 0, blub.Width, blub.Height));
                paint = ImageUtils.AddAlphaChannelFromBitmap(paint, blub, new Point(0, 0), new Point(0, 0), blub.Size);
              }
            }

            if (paint != null)
            {
              PictureBox pictureBoxTail = new PictureBox();
              pictureBoxTail.Size = paint.Size;
              pictureBoxTail.Anchor = AnchorStyles.Top | AnchorStyles.Left;
              pictureBoxTail.BackgroundImageLayout = ImageLayout.None;
              pictureBoxTail.BackgroundImage = paint;
              Controls.Add(pictureBoxTail);
              // The tail sits immediately left of the title strip at x = 68 - its width, 4 px
              // below the title top.
              pictureBoxTail.Location = new Point(panelTitle.Location.X - pictureBoxTail.Width, panelTitle.Location.Y + 4);
            }
          }

          // other display BLF
          else
          {
            // Inbound entries show the busy lamp widget in the 60 px column left of the bubble.
            if (m_blf != null)
            {
              this.Controls.Add(m_blf);
              m_blf.Location = new Point(8, 7);
            }
          }
        }

        // message
        panelMessage.Width = panelTitle.Width;
        panelMessage.Margin = new Padding(0);
        this.Controls.Add(panelMessage);
        panelMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        panelMessage.Appearance.BackColor = colorMessage;
        panelMessage.Location = new Point(68, panelTitle.Location.Y + panelTitle.Height);
        // Starts at zero. In combined mode it grows by each part's height. In single mode
        // AdjustHeight sets it.
        panelMessage.Height = 0;

        {
          if (m_isCombinedMessage)
          {
            int prevY = 1;

            for (int i = 0; i < m_combinedMessages.Count; ++i)
            {
              bool isLast = (i == m_combinedMessages.Count - 1);

              // Each part starts 1 px below the height accumulated so far. If part one's box is 15
              // px, the height becomes 17 and part two starts at y = 18.
              prevY = panelMessage.Height + 1;

              CombinedMessagePart part = m_combinedMessages[i];

              part.LabelTimestamp = new LabelControl();
              part.LabelTimestamp.Font = fontTimestamp;
              part.LabelTimestamp.Text = part.Timestamp.ToShortTimeString();
              part.LabelTimestamp.Appearance.ForeColor = colorMessageText;
              panelMessage.Controls.Add(part.LabelTimestamp);

              // The time is right-aligned 9 px inside the body. The text box (x = 8, width = time
              // x - 20) ends 12 px before it.
              part.LabelTimestamp.Location = new Point(panelMessage.Width - part.LabelTimestamp.Width - 9, prevY);
              part.LabelTimestamp.Anchor = AnchorStyles.Top | AnchorStyles.Right;

              part.TextBoxMessage = new TextBox();
              part.TextBoxMessage.Width = part.LabelTimestamp.Location.X - 20;
              part.TextBoxMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
              part.TextBoxMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
              part.TextBoxMessage.ReadOnly = true;
              part.TextBoxMessage.BackColor = colorMessage;
              part.TextBoxMessage.ForeColor = part.IsErrorMessage ? colorMessageErrorText : colorMessageText;
              // Error parts use the error font. Normal parts use the same peer-message font as the
              // times.
              part.TextBoxMessage.Font = part.IsErrorMessage ? fontMessageOther : fontTimestamp;
              part.TextBoxMessage.Multiline = true;
              part.TextBoxMessage.WordWrap = true;
              part.TextBoxMessage.Text = part.ChatMessage;

              panelMessage.Controls.Add(part.TextBoxMessage);
              part.TextBoxMessage.Location = new Point(8, prevY);

              // Reading the line count through the window handle creates the handle if needed.
              // Width, Multiline, font and text must be set first because wrapping depends on
              // them. Height is (font height + 2) times lines; for example, a 13 px font with 3
              // lines gives 45.
              var numLines = InteropUtils.TextBoxGetLineCount(part.TextBoxMessage.Handle);
              part.TextBoxMessage.Height = (part.TextBoxMessage.Font.Height + 2) * numLines;

              part.SeparatorLine = new LabelControl();
              part.SeparatorLine.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
              part.SeparatorLine.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
              part.SeparatorLine.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
              part.SeparatorLine.Height = 1;
              part.SeparatorLine.Width = (int)panelMessage.Width;
              panelMessage.Controls.Add(part.SeparatorLine);
              // The separator sits 1 px below this part's text. It is hidden on the last part so
              // the footer closes the bubble.
              part.SeparatorLine.Location = new Point(0, panelMessage.Height + part.TextBoxMessage.Height + 1);
              part.SeparatorLine.Appearance.BorderColor = colorTitle;
              part.SeparatorLine.Visible = !isLast;

              // Advances by text height + 1 px separator + 1 px gap, matching the next part's
              // start.
              panelMessage.Height += part.TextBoxMessage.Height + part.SeparatorLine.Height + 1;

              part.LabelTimestamp.MouseUp += new MouseEventHandler(TextBoxMessage_MouseUp);
              part.TextBoxMessage.MouseUp += new MouseEventHandler(TextBoxMessage_MouseUp);
            }
          }
          else
          {
            textboxMessage = new TextBox();
            // Leaves 8 px on the left (the box's x) and 5 px on the right.
            textboxMessage.Width = panelMessage.Width - 5 - 8;
            textboxMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textboxMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            textboxMessage.ReadOnly = true;
            textboxMessage.BackColor = colorMessage;
            textboxMessage.ForeColor = colorMessageText;
            // Dummy messages are shown in italics; real ones use the regular style.
            textboxMessage.Font = new Font(m_formatPeerMessage.Font, m_formatPeerMessage.FontSize, m_isComposingDummyMessage ? FontStyle.Italic : FontStyle.Regular, m_formatPeerMessage.FontUnit);
            textboxMessage.Multiline = true;
            textboxMessage.WordWrap = true;
            textboxMessage.Text = m_chatMessage;
            textboxMessage.MouseUp += new MouseEventHandler(TextBoxMessage_MouseUp);
            textboxMessage.ContextMenuStrip = null;
            panelMessage.Controls.Add(textboxMessage);
            textboxMessage.Location = new Point(8, 1);
          }
        }

        panelMessage.MouseUp += new MouseEventHandler(TextBoxMessage_MouseUp);

        // footer panel
        panelFooter.Width = panelTitle.Width;
        panelFooter.Height = 3;
        panelFooter.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.Controls.Add(panelFooter);
        // Anchored to the bottom, so the footer follows when AdjustHeight changes the height.
        panelFooter.Location = new Point(68, Height - panelFooter.Height);

        {
          // left corner of footer
          PictureBox pictureBox = new PictureBox();
          pictureBox.Width = 8;
          pictureBox.Height = 3;
          pictureBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
          pictureBox.BackgroundImageLayout = ImageLayout.None;
          pictureBox.BackgroundImage = ImageUtils.ColoredRectangle(pictureBox.Size, colorMessage, false, false, true, false, m_cornerLen);
          panelFooter.Controls.Add(pictureBox);
          pictureBox.Location = new Point(0, 0);

          // right corner of footer
          PictureBox pictureBox2 = new PictureBox();
          pictureBox2.Width = 8;
          pictureBox2.Height = 3;
          pictureBox2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
          pictureBox2.BackgroundImageLayout = ImageLayout.None;
          pictureBox2.BackgroundImage = ImageUtils.ColoredRectangle(pictureBox.Size, colorMessage, false, false, false, true, m_cornerLen);
          panelFooter.Controls.Add(pictureBox2);
          pictureBox2.Location = new Point(panelFooter.Width - pictureBox2.Width, 0);

          // center of footer
          XtraPanel panel3 = new XtraPanel();
          // The center spans from the left piece's edge to the right piece. For example, a right
          // piece at 213 gives 205 px.
          panel3.Width = pictureBox2.Location.X - pictureBox.Width;
          panel3.Height = pictureBox.Height;
          panel3.Margin = new Padding(0);
          panelFooter.Controls.Add(panel3);
          panel3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
          panel3.Appearance.BackColor = colorMessage;
          panel3.Location = new Point(pictureBox.Width, 0);
        }

        AdjustHeight();
      }
      catch (Exception ex)
      {
        m_logger.ErrorException("", ex);
      }
    }

    void TextBoxMessage_MouseUp(object sender, MouseEventArgs e)
    {
    }

    void copyChatMessage_ItemClick(object sender, ItemClickEventArgs e)
    {
      // Copies only the message text of this entry, without author or times.
      string text = CopyMessageText();
      Hotkey.PutClipboardText(text);
    }

    void copyChatDialog_ItemClick(object sender, ItemClickEventArgs e)
    {
      // Copies the whole conversation as formatted by the parent session.
      string text = m_parentChatSession.CopyAllMessages();
      Hotkey.PutClipboardText(text);
    }

    /// <summary>
    /// Acts only on left clicks with a non-empty link, passes the link to the shell through
    /// Process.Start, and logs any failure.
    /// </summary>
    void TextBoxMessage_HyperlinkClick(object sender, HyperlinkClickEventArgs hyperlinkEvent)
    {
      if (hyperlinkEvent.MouseArgs.Button != MouseButtons.Left)
        return;

      if (string.IsNullOrEmpty(hyperlinkEvent.Link))
        return;

      m_logger.Trace("{0}", hyperlinkEvent.Link);

      try
      {
        System.Diagnostics.Process.Start(hyperlinkEvent.Link);
      }
      catch (Exception ex)
      {
        m_logger.ErrorException("Could not execute link: ", ex);
      }
    }

    /// <summary>
    /// Joins the parts with newlines, so "hi" and "there" become two lines. An empty leading part
    /// adds no newline, because the check looks at the accumulated result.
    /// </summary>
    internal string CopyMessageText()
    {
      if (!m_isCombinedMessage)
        return m_chatMessage;

      string result = string.Empty;
      foreach (CombinedMessagePart part in m_combinedMessages)
      {
        if (!string.IsNullOrEmpty(result))
          result += Environment.NewLine;

        result += part.ChatMessage;
      }
      return result;
    }

    /// <summary>
    /// Dummy entries copy as nothing. Combined entries give one formatted line per part, all with
    /// the same author.
    /// </summary>
    internal string CopyMessage()
    {
      if (m_isComposingDummyMessage)
        return string.Empty;

      if (!m_isCombinedMessage)
        return CopyMessageLine(m_timestamp, m_author, m_chatMessage);

      string result = string.Empty;
      foreach (CombinedMessagePart part in m_combinedMessages)
      {
        if (!string.IsNullOrEmpty(result))
          result += Environment.NewLine;

        result += CopyMessageLine(part.Timestamp, m_author, part.ChatMessage);
      }
      return result;
    }

    string CopyMessageLine(DateTime timestamp, string author, string text)
    {
      // For example, 10:00, author A and text hi give "[10:00] <A> hi"; the time follows the
      // current culture's short time format.
      return string.Format("[{0}] <{1}> {2}", timestamp.ToShortTimeString(), author, text);
    }

    /// <summary>
    /// In single mode this refits the text box to its current wrapped line count, so calling it
    /// after a width change refits the text. Combined heights stay as built. The total adds 7 px
    /// for the title's top offset; for example, 17 + 46 + 3 + 7 = 73.
    /// </summary>
    public void AdjustHeight()
    {
      try
      {
        if (!m_isCombinedMessage && textboxMessage != null)
        {
          int numLines = InteropUtils.TextBoxGetLineCount(textboxMessage.Handle);
          textboxMessage.Height = (textboxMessage.Font.Height + 2) * numLines;
          panelMessage.Height = textboxMessage.Height + 1;
        }

        Height = panelTitle.Height + panelMessage.Height + panelFooter.Height + 7;
      }
      catch (Exception ex)
      {
        m_logger.ErrorException("", ex);
      }
    }

    /// <summary>
    /// Static, so one logger is shared by all instances.
    /// </summary>
    static Logger m_logger = LogManager.GetCurrentClassLogger();
  }
}
