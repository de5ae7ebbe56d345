/*
 * Supplies XMPP packet helpers: a legacy delay extension with its parser, an idle detector built
 * on Windows input timing, and a carbons enable or disable request. The delay parser reads
 * attributes and text into a DelayExtension, which can render itself back to XML and turn its
 * stamp into a DateTime. The idle detector polls once a second after its threshold is set, and
 * raises its event only when the idle state flips.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.xmlpull.v1;
using org.jivesoftware.smackx.disco.provider;

namespace UccAPI
{
    public class DelayExtension : PacketExtension
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        //<x xmlns='jabber:x:delay' stamp='20020410T21:34:11' from='juliet@capulet.com'>Juliet signed off at Wed Apr 10 15:34:11 2002 due to an error.</x>
        private string m_stamp = "";
        private string m_from;
        private string m_content;

        /// <summary>
        /// Null is ignored, so the stamp is never null and keeps its previous value.
        /// </summary>
        public void SetStamp(string stamp)
        {
            if (stamp == null) return;
            m_stamp = stamp;
        }

        public void SetFrom(string from)
        {
            m_from = from;
        }

        public void SetContent(string content)
        {
            m_content = content;
        }

        public string GetFrom()
        {
            return m_from;
        }

        public string GetContent()
        {
            return m_content;
        }

        public string GetStamp()
        {
            return m_stamp;
        }

        /// <summary>
        /// Converts timestamp to DateTime
        /// Timestamp should be formatted as CCYYMMDDThh:mm:ss
        /// Also it should be in UTC timezone
        /// </summary>
        /// <returns></returns>
        public DateTime GetDate()
        {
            DateTime delayTime = DateTime.MinValue;
            try
            {
                const string parseFormat = "yyyyMMddTHH:mm:ss";
                // With AssumeUniversal and no AdjustToUniversal, the parsed UTC time is converted
                // to local time, so "20020410T21:34:11" read on a machine two hours ahead of UTC
                // gives 23:34:11 local. Any other layout, including fractional seconds or a zone
                // suffix, fails and leaves DateTime.MinValue.
                if (DateTime.TryParseExact(m_stamp, parseFormat, CultureInfo.InvariantCulture,
                                DateTimeStyles.AssumeUniversal, out DateTime result))
                {
                    delayTime = result;
                }
                else
                {
                    m_logger.Trace("Could not parse: {0}", m_stamp);
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
            return delayTime;
        }

        #region PacketExtension Members

        public string getElementName()
        {
            return "x";
        }

        public string getNamespace()
        {
            return "jabber:x:delay";
        }

        /// <summary>
        /// Values are escaped before insertion, so a quote or an angle bracket in the stamp, sender
        /// or content stays text.
        /// </summary>
        public string toXML()
        {
            string returnString = string.Empty;
            try
            {
                //<x xmlns='jabber:x:delay' stamp='20020410T21:34:11' from='juliet@capulet.com'>Juliet signed off at Wed Apr 10 15:34:11 2002 due to an error.</x>
                StringWriter stringWriter = new StringWriter();
                string from=string.Empty;


                // The from attribute is left out entirely when the sender is null or empty.
                if (!string.IsNullOrEmpty(m_from))
                    from = string.Format(" from='{0}'", System.Security.SecurityElement.Escape(m_from));

                stringWriter.Write("<x xmlns='jabber:x:delay' stamp='{0}'{1}>{2}</x>", System.Security.SecurityElement.Escape(m_stamp), from, System.Security.SecurityElement.Escape(m_content));
                returnString = stringWriter.ToString();
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }

            return returnString;
        }
        #endregion
    }

    public class DelayExtensionProvider : PacketExtensionProvider
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        public DelayExtensionProvider()
        {
        }

        /// <summary>
        /// Expects the parser on the x start tag. It copies the stamp and from attributes, then
        /// walks events until the matching x end tag, keeping the last text event as content. An
        /// exception is logged and the partly filled extension is still returned.
        /// </summary>
        public org.jivesoftware.smack.packet.PacketExtension parseExtension(XmlPullParser xpp)
        {
            DelayExtension de = new DelayExtension();
            try
            {
                for (int i = 0, j = xpp.getAttributeCount(); i < j; i++)
                {
                    string value = xpp.getAttributeValue(i);
                    string name = xpp.getAttributeName(i);
                    if (name == "stamp")
                        de.SetStamp(value);
                    if (name == "from")
                        de.SetFrom(value);
                }
                //<x xmlns='jabber:x:delay' stamp='20020410T21:34:11' from='juliet@capulet.com'>Juliet signed off at Wed Apr 10 15:34:11 2002 due to an error.</x>
                for (int eventType = xpp.getEventType();
                     eventType != XmlPullParser.END_TAG || xpp.getName() != "x";
                     eventType = xpp.next())
                {
                    if (eventType == XmlPullParser.TEXT)
                        de.SetContent(xpp.getText());
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
            return de;
        }
    }

    public class IdleStateDetector : IDisposable
    {
        public delegate void OnIdleStateChangedHandler(bool isIdle);

        public event OnIdleStateChangedHandler IdleStateChanged;

        private Timer m_timer;
        private UInt32 m_configuredIdleTimeSeconds;
        private UInt32 m_configuredIdleMilliseconds;
        private bool m_isIdle = false;

        /// <summary>
        /// Subtracts the last-input tick from the current tick count, both 32-bit millisecond
        /// counts since boot. Because the tick count is read first, input arriving between the two
        /// calls makes the last-input time newer, and the check below turns that into 0.
        /// </summary>
        internal static UInt32 GetIdleMilliseconds()
        {
            // cbSize has to be set before the call, as the Windows function requires.
            LASTINPUTINFO plii = new LASTINPUTINFO
            {
                cbSize = (UInt32)Marshal.SizeOf(typeof(LASTINPUTINFO))
            };

            UInt32 ticks;
            try
            {
                ticks = GetTickCount();
                if (!GetLastInputInfo(ref plii))
                {
                    // Error
                    return 0U;
                }
            }
            catch (TypeLoadException)
            {
                // No Windows input functions (e.g. Mono on Linux): cannot tell
                return 0U;
            }

            // Besides that race, the counter wraps after about 49.7 days: with ticks at 5,000 and
            // last input at 4,294,960,000, the last input looks newer and the result is 0, so the
            // detector reads as active.
            if (plii.dwTime > ticks)
            {
                // Error
                return 0U;
            }

            // Done
            return ticks - plii.dwTime;
        }

        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [DllImport("kernel32.dll")]
        private static extern UInt32 GetTickCount();

        [DllImport("Kernel32.dll")]
        private static extern UInt32 GetLastError();

        public IdleStateDetector(UInt32 idleTimeSeconds)
        {
            // Created stopped; the IdleTimeSeconds setter below starts it, which is why the timer
            // must exist before the property is set.
            m_timer = new Timer(OnTimeout, null, Timeout.Infinite, Timeout.Infinite);
            IdleTimeSeconds = idleTimeSeconds;
        }

        public void Dispose()
        {
            // Stops the timer before disposing it so that no further polls are scheduled.
            m_timer.Change(Timeout.Infinite, Timeout.Infinite);
            m_timer.Dispose();
        }

        public bool IsIdle
        {
            get { return m_isIdle; }
        }

        private void SetIsIdle(bool isIdle)
        {
            if (m_isIdle == isIdle) return;
            m_isIdle = isIdle;
            IdleStateChanged?.Invoke(isIdle);
        }

        /// <summary>
        /// Runs on a thread-pool thread every second, so IdleStateChanged is raised from that
        /// thread. Idle means strictly more idle time than configured: at 300 seconds, 300,000 ms
        /// is still active and 300,001 ms is idle.
        /// </summary>
        private void OnTimeout(object sender)
        {
            bool isIdle = GetIdleMilliseconds() > m_configuredIdleMilliseconds;
            if (isIdle == m_isIdle) return;
            SetIsIdle(isIdle);
        }

        public UInt32 IdleTimeSeconds
        {
            get => m_configuredIdleTimeSeconds;
            set
            {
                m_configuredIdleTimeSeconds = value;

                if (m_configuredIdleTimeSeconds < 0U) m_configuredIdleTimeSeconds = 0U;

                // Zero turns detection off: the timer stops and the state is reported as not idle.
                if (m_configuredIdleTimeSeconds == 0U)
                {
                    m_configuredIdleMilliseconds = 0U;
                    m_timer.Change(Timeout.Infinite, Timeout.Infinite);
                    SetIsIdle(false);
                    return;
                }

                // In the default unchecked context, values above 4,294,967 seconds wrap when
                // multiplied.
                m_configuredIdleMilliseconds = m_configuredIdleTimeSeconds * 1000U;
                // Each change resets the state to not idle and restarts the one-second poll, so
                // the first check comes a second later.
                SetIsIdle(false);
                m_timer.Change(1000, 1000);
            }
        }
    }

    public class IqCarbonRequest : Message
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        private bool m_enable;
        private string m_msgId;

        public IqCarbonRequest(bool enable)
        {
            m_enable = enable;
        }

        /// <summary>
        /// Chooses the child element from the flag given to the constructor.
        /// </summary>
        private string InnerElementName
        {
            get
            {
                if (m_enable)
                {
                    return "enable";
                }
                return "disable";
            }
        }

        #region network.InstanceMessage Members

        /// <summary>
        /// Writes an iq of type set that carries an empty enable or disable element in the carbons
        /// namespace, with the packet's sender and id. Each part goes on its own line, which XML
        /// treats as whitespace between attributes.
        /// </summary>
        public override string toXML()
        {
            var returnString = string.Empty;
            try
            {
                //<iq from='starlet@denmark.lit/elsinore'
                //     id='zk3bx71c'
                //     type='set'>
                //  <enable xmlns='urn:xmpp:carbons:2'/>
                // or:  <disable xmlns='urn:xmpp:carbons:2'/>
                //</iq>
                StringWriter stringWriter = new StringWriter();

                stringWriter.WriteLine("<iq xmlns='jabber:client'");
                stringWriter.WriteLine(string.Format("from='{0}'", getFrom()));
                stringWriter.WriteLine(string.Format("id='{0}'", getPacketID()));
                stringWriter.WriteLine(string.Format("type='set'>"));

                stringWriter.WriteLine(string.Format("<{0} xmlns='urn:xmpp:carbons:2'/>", InnerElementName));

                stringWriter.WriteLine("</iq>");
                returnString = stringWriter.ToString();
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
            return returnString;
        }

        #endregion
    }
}
