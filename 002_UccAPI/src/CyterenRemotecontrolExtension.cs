/*
 * Carries one remote-control input event as an XMPP packet extension, in both directions. The
 * event can be a mouse move, mouse button, wheel, key press or named command. To send, a caller
 * uses one Set…Event method to fill that event's fields, and toXML then writes only those fields
 * under the extension's element and namespace. To receive, the provider's parseExtension walks the
 * XML with a pull parser and fills a new extension from the child tags. Key events rely on static
 * state shared by every instance: a mask of held modifiers and a cache of characters, keyed by
 * virtual key code, that were typed on key down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.xmlpull.v1;
using XmppConnection = org.jivesoftware.smack.Connection;
using XmppPacket = org.jivesoftware.smack.packet.Packet;

namespace UccAPI
{
	/// <summary>
	/// Holds the fields of every event type at once. EventType decides which of them toXML writes,
	/// so values left over from another event type are not sent.
	/// </summary>
	class CyterenRemotecontrolExtension : PacketExtension
	{
		static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Bit flags that are OR'ed into CombinedModifierFlags and sent as modifierflags. For
		/// example, Shift and Ctrl held together give 0x60000.
		/// </summary>
		const uint ShiftKeyFlag = 0x20000;
		const uint ControlKeyFlag = 0x40000;
		const uint AltKeyFlag = 0x80000;

		/// <summary>
		/// Static, so the held-modifier mask is shared by all instances and lasts between events. A
		/// Shift key-down sets its bit, and only a later Shift key-up clears it.
		/// </summary>
		static uint CombinedModifierFlags = 0;
		/// <summary>
		/// Static cache from virtual key code to the characters seen on key down. The matching key
		/// up takes the characters and removes the entry so they are not reused.
		/// </summary>
		static Dictionary<uint, string> m_lastKeyDownVirtualKeyCodeToCharMap = new Dictionary<uint, string>();

		internal const string ElementName = "x-cyteren-remotecontrol";
		internal const string ExtensionNameSpace = "urn:xmpp:x-cyteren-remotecontrol";

		internal CyterenRemotecontrolEventType EventType;

		internal int XPos = 0;
		internal int YPos = 0;

		internal UccMouseButton ButtonIndex = UccMouseButton.UccMouseButtonLeft;
		internal bool ButtonDown = false;

		internal int DeltaX = 0;
		internal int DeltaY = 0;

		internal string Character;
		internal bool KeyPressed = true;

		internal string Name;          // For navigation commands like "close", "minimze"

		/// <summary>
		/// Snapshot of CombinedModifierFlags taken at the end of SetKeypressEvent, or the
		/// modifierflags value parsed on the receiving side.
		/// </summary>
		internal uint ModifierFlags = 0;
		internal uint KeyPressWparam = 0;
		internal uint KeyPressLparam = 0;

		internal void SetMouseMovedEvent(int xPos, int yPos)
		{
			EventType = CyterenRemotecontrolEventType.MouseMovedEvent;
			XPos = xPos;
			YPos = yPos;
		}

		internal void SetMouseButtonEvent(int xPos, int yPos, UccMouseButton buttonIndex, bool buttonDown)
		{
			EventType = CyterenRemotecontrolEventType.MouseButtonEvent;
			XPos = xPos;
			YPos = yPos;
			ButtonIndex = buttonIndex;
			ButtonDown = buttonDown;
		}

		internal void SetMouseWheelEvent(int deltaX, int deltaY)
		{
			EventType = CyterenRemotecontrolEventType.MouseWheelEvent;
			DeltaX = deltaX;
			DeltaY = deltaY;
		}

		internal void SetCommandEvent(string commandName)
		{
			EventType = CyterenRemotecontrolEventType.CommandEvent;
			Name = commandName;
		}

		/// <summary>
		/// Fills a key event from a virtual key code. Modifier keys update the shared mask, the
		/// listed special keys get a fixed Character, and other keys take their characters from
		/// unicodeChars on key down or from the key-down cache on key up. Character is assigned
		/// only on the paths that set it, so on the others it keeps whatever value the instance
		/// already held.
		/// </summary>
		internal void SetKeypressEvent(bool keyPressed, uint wParam, uint lParam, string unicodeChars)
		{
			string action = keyPressed ? "Down" : "Up";
			m_logger.Trace($"{action}, wParam={wParam:X}, lParam={lParam:X}, unicodeChars={unicodeChars}");

			EventType = CyterenRemotecontrolEventType.KeypressEvent;
			KeyPressed = keyPressed;
			KeyPressWparam = wParam;
			KeyPressLparam = lParam;

			// Keydown and Keyup are called for every pressed key, even on unicode input.
			// This is because the keydown state is needed for getting update information even if no unicode input is made.
			// In unicode case we must clean up the key  states that are cached from keydown event to avoid getting the same input
			// twice in the following keyup event.
			// Key up is called before input comes from key down.

			// Windows/Linux keypress virtual keycodes: https://reactcodes.net/en-US/guide/reference/virtualKeyCodes/
			// Macos Cocoa key codes: /System/Library/Frameworks/Cocoa.framework/Versions/Current/Headers/NSEvent.h

			switch (wParam)
			{
				// The generic code and the left and right Shift codes all toggle the same bit and
				// send the same character; Ctrl and its variants below work the same way.
				case 0x10:  // SHIFT
				case 0xA0:
				case 0xA1:
				{
					m_logger.Trace("Shift");
					StoreCombinedMofidiers(keyPressed, ShiftKeyFlag);
					// The control character equals the generic Shift code 0x10, whichever of the
					// three Shift codes arrived.
					Character = ((char)0x0010).ToString();
				}
				break;
				case 0x11:  // CTRL
				case 0xA2:
				case 0xA3:
				{
					m_logger.Trace("Ctrl");
					StoreCombinedMofidiers(keyPressed, ControlKeyFlag);
					Character = ((char)0x0011).ToString();
				}
				break;
				case 0x12:  // ALT
				{
					m_logger.Trace("Alt");
					StoreCombinedMofidiers(keyPressed, AltKeyFlag);
					Character = ((char)0x0012).ToString();
				}
				break;
				// Navigation, editing and lock keys map to fixed characters in the Unicode
				// private-use range starting at 0xF700, one per key as the case labels name them.
				case 0x26:  // UP
				{
					Character = ((char)0xF700).ToString();
					m_logger.Trace("Up");
				}
				break;
				case 0x28:  // Down
				{
					Character = ((char)0xF701).ToString();
					m_logger.Trace("Down");
				}
				break;
				case 0x25:  // LEFT
				{
					Character = ((char)0xF702).ToString();
					m_logger.Trace("Left");
				}
				break;
				case 0x27:  // RIGHT
				{
					Character = ((char)0xF703).ToString();
					m_logger.Trace("Right");
				}
				break;
				case 0x2D:  // INSERT
				{
					Character = ((char)0xF727).ToString();
					m_logger.Trace("Insert");
				}
				break;
				case 0x2E:  // DELETE
				{
					Character = ((char)0xF728).ToString();
					m_logger.Trace("Delete");
				}
				break;
				case 0x24: // HOME
				{
					Character = ((char)0xF729).ToString();
					m_logger.Trace("Home");
				}
				break;
				case 0x23:  // END
				{
					Character = ((char)0xF72B).ToString();
					m_logger.Trace("End");
				}
				break;
				case 0x21:  // PAGEUP
				{
					Character = ((char)0xF72C).ToString();
					m_logger.Trace("PageUP");
				}
				break;
				case 0x22:  // PAGEDOWN
				{
					Character = ((char)0xF72D).ToString();
					m_logger.Trace("PageDown");
				}
				break;
				case 0x2A:  // PRINT
				{
					Character = ((char)0xF738).ToString();
					m_logger.Trace("Print");
				}
				break;
				case 0x2C:  // PRINT SCREEN
				{
					Character = ((char)0xF72E).ToString();
					m_logger.Trace("PrintScreen");
				}
				break;
				case 0x13:  // PAUSE_BREAK
				{
					Character = ((char)0xF730).ToString();
					m_logger.Trace("Pause");
				}
				break;
				case 0x70: // F1
				case 0x71: // F2
				case 0x72: // F3
				case 0x73: // F4
				case 0x74: // F5
				case 0x75: // F6
				case 0x76: // F7
				case 0x77: // F8
				case 0x78: // F9
				case 0x79: // F10
				case 0x7A: // F11
				case 0x7B: // F12
				case 0x7C: // F13
				case 0x7D: // F14
				case 0x7E: // F15
				case 0x7F: // F16
				case 0x80: // F17
				case 0x81: // F18
				case 0x82: // F19
				case 0x83: // F20
				case 0x84: // F21
				case 0x85: // F22
				case 0x86: // F23
				case 0x87: // F24
				{
					m_logger.Trace($"F{wParam - 0x70 + 1}");
					// The character is an offset from the F1 code. F3 arrives as 0x72 and gives
					// 0xF704 + 2 = 0xF706, and F24 (0x87) gives 0xF71B.
					Character = ((char)(0xF704u + (wParam - 0x70))).ToString();
				}
				break;
				// Windows keys change neither Character nor the modifier mask. The event still
				// carries the key code and the current mask.
				case 0x5B:  // LEFT_WINDOWS
				case 0x5C:  // RIGHT_WINDOWS
				break;

				case 0x91:  // SCROLL_LOCK
				{
					m_logger.Trace("SCroll");
					Character = ((char)0xF72F).ToString();
				}
				break;
				default:  // A-Z, 0-9
				{
					// A key down with null or empty unicodeChars leaves Character unset and caches
					// nothing. A key up for a code that was never cached also leaves Character
					// unset.
					if (keyPressed)
					{
						// Cache unicode for key up
						if (!string.IsNullOrEmpty(unicodeChars))
						{
							// Stored by key code so the key up for the same key sends the same
							// characters. A second key down for that code before its key up
							// overwrites the entry.
							m_lastKeyDownVirtualKeyCodeToCharMap[wParam] = unicodeChars;
							Character = unicodeChars;
							m_logger.Trace($"Use unicode input: '{unicodeChars}'");
						}
					}
					else
					{
						// Get cached unicode from keyDown
						string lastKeyDownUnicode;
						if (m_lastKeyDownVirtualKeyCodeToCharMap.TryGetValue(wParam, out lastKeyDownUnicode))
						{
							Character = lastKeyDownUnicode;
							// Removing the entry means a repeated key up for the same code finds
							// nothing.
							m_lastKeyDownVirtualKeyCodeToCharMap.Remove(wParam);
							m_logger.Trace($"Use cached unicode input from keyDown: '{lastKeyDownUnicode}'");
						}
					}
				}
				break;
			}

			// Taken after the switch so a modifier's own event already shows its change. Ctrl down
			// gives 0x40000, and Ctrl up gives 0 if nothing else is held.
			ModifierFlags = CombinedModifierFlags;

			LogModifiers(ModifierFlags);
		}

		/// <summary>
		/// Sets the modifier's bit on key down and clears only that bit on key up, so other held
		/// modifiers stay set.
		/// </summary>
		static void StoreCombinedMofidiers(bool keyPressed, uint modifier)
		{
			if (keyPressed)
				CombinedModifierFlags |= modifier;
			else
				CombinedModifierFlags &= ~modifier;
		}

		internal static void LogModifiers(uint modifier)
		{
			bool shift = (modifier & ShiftKeyFlag) != 0;
			bool ctrl = (modifier & ControlKeyFlag) != 0;
			bool alt = (modifier & AltKeyFlag) != 0;
			m_logger.Trace($"Flags: {modifier:X}, Shift={shift}, Ctrl={ctrl}, Alt={alt}");
		}

		string GetButtonActionText()
		{
			return ButtonDown ? "down" : "up";
		}

		string GetKeyActionText()
		{
			return KeyPressed ? "down" : "up";
		}

		/// <summary>
		/// Writes Character in the hex form produced by UccUtils; the parser reverses it with
		/// ConvertFromUnicodeCharHexArray.
		/// </summary>
		string GetCharacterHexString()
		{
			return UccUtils.ConvertToUnicodeCharHexArray(Character);
		}

		#region PacketExtender

		/// <summary>
		/// Returns the root element name.
		/// </summary>
		/// <returns>the element name.</returns>
		public string getElementName()
		{
			return ElementName;
		}

		/// <summary>
		/// Returns the namespace for the extension.
		/// </summary>
		/// <returns>the namespace.</returns>
		public string getNamespace()
		{
			return ExtensionNameSpace;
		}

		/// <summary>
		/// Maps the button enum to the wire index: Right is 1, Middle is 2, and Left or any other
		/// value is 0.
		/// </summary>
		static internal int WindowsButtonIndexToGenericButtonIndes(UccMouseButton uccMouseButton)
		{
			switch (uccMouseButton)
			{
				case UccMouseButton.UccMouseButtonRight: return 1;
				case UccMouseButton.UccMouseButtonMiddle: return 2;
				default:
					// fall through
					break;
			}
			return 0; // Left
		}

		/// <summary>
		/// Reverse of the mapping above. Any index other than 1 or 2, including a negative one,
		/// becomes Left.
		/// </summary>
		static internal UccMouseButton GenericButtonIndesToWindowsButtonIndex(int genericButtonIndex)
		{
			switch (genericButtonIndex)
			{
				case 2: return UccMouseButton.UccMouseButtonMiddle;
				case 1: return UccMouseButton.UccMouseButtonRight;
				default:
					// fall through
					break;
			}
			return UccMouseButton.UccMouseButtonLeft;
		}

		/// <summary>
		/// Returns the XML representation of this extension.
		/// </summary>
		/// <returns></returns>
		public string toXML()
		{
			// Builds the XML with one string.Format per event type, so only the fields that belong
			// to EventType appear.
			try
			{
				StringWriter strWriter = new StringWriter();

				switch (EventType)
				{
					case CyterenRemotecontrolEventType.MouseMovedEvent:
					{
						return string.Format("<{0} xmlns='{1}'><event type=\"mouse-moved\"><location><x>{2}</x><y>{3}</y></location></event></{4}>", ElementName, ExtensionNameSpace, XPos, YPos, ElementName);
					}

					case CyterenRemotecontrolEventType.MouseButtonEvent:
					{
						return string.Format("<{0} xmlns='{1}'>" +
						                     "<event type=\"mouse-button\">" +
						                     "<button><index>{2}</index><action>{3}</action></button>" +
						                     "<location><x>{4}</x><y>{5}</y></location>" +
						                     "</event>" +
						                     "</{6}>", ElementName, ExtensionNameSpace, WindowsButtonIndexToGenericButtonIndes(ButtonIndex), GetButtonActionText(), XPos, YPos, ElementName);
					}

					case CyterenRemotecontrolEventType.MouseWheelEvent:
					{
						return string.Format("<{0} xmlns='{1}'><event type=\"mouse-wheel\"><wheel><deltax>{2}</deltax><deltay>{3}</deltay></wheel></event></{4}>", ElementName, ExtensionNameSpace, DeltaX, DeltaY, ElementName);
					}

					case CyterenRemotecontrolEventType.KeypressEvent:
					{   
						// Modifier flags are written as hex with a 0x prefix, which ParseHexString
						// requires. wParam and lParam are written in decimal so ParseUInt can read
						// them.
						return string.Format("<{0} xmlns='{1}'>" +
						                     "<event type=\"key-press\">" +
						                     "<key>" +
						                     "<action>{2}</action>" +
						                     "<character>{3}</character>" + 
						                     "<modifierflags>0x{4:X}</modifierflags>" +
                                             "<wparam>{5}</wparam>" +
                                             "<lparam>{6}</lparam>" +
						                     "</key>" +
						                     "</event>" +
						                     "</{7}>", ElementName, ExtensionNameSpace, GetKeyActionText(), GetCharacterHexString(), ModifierFlags, KeyPressWparam, KeyPressLparam, ElementName);
					}

					case CyterenRemotecontrolEventType.CommandEvent:
					{
						return string.Format("<{0} xmlns='{1}'><event type=\"command\"><name>{2}</name></event></{3}>", ElementName, ExtensionNameSpace, Name, ElementName);
					}
				}

				// An EventType outside the five handled cases produces an empty extension element.
				return string.Format("<{0} xmlns='{1}'></{2}>", ElementName, ExtensionNameSpace, ElementName);
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
			// Reached only when formatting throws: the failure is logged and an empty string is
			// returned.
			return string.Empty;
		}

		#endregion
	}

	/// <summary>
	/// Builds an extension from incoming XML. Tags are matched by lowercased name alone, whatever
	/// their nesting, so each recognized tag sets its field wherever it appears.
	/// </summary>
	class CyterenRemotecontrolExtensionProvider : PacketExtensionProvider
	{
		static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		#region PacketExtensionProvider

		/// <summary>
		/// Parses a remote control extension.
		/// </summary>
		/// <param name="xpp">xpp</param>
		/// <returns>the remote control extension</returns>
		public PacketExtension parseExtension(XmlPullParser xpp)
		{
			// Fields whose tags never appear keep their defaults, for example the Left button and
			// KeyPressed true.
			CyterenRemotecontrolExtension remotecontrolExtension = new CyterenRemotecontrolExtension();

			try
			{
				// Reads events until the extension element's closing tag; all other end tags are
				// skipped.
				while (true)
				{
					int eventType = xpp.next();

					if (eventType == XmlPullParser.START_TAG)
					{
						string name = xpp.getName().ToLower();

						switch (name)
						{
							case "event":
							{
								// An unknown type value leaves EventType at its default.
								string eventTypeName = xpp.getAttributeValue("", "type").ToLower();

								switch (eventTypeName)
								{
									case "mouse-moved":
									{
										remotecontrolExtension.EventType = CyterenRemotecontrolEventType.MouseMovedEvent;
									}
									break;
									case "mouse-button":
									{
										remotecontrolExtension.EventType = CyterenRemotecontrolEventType.MouseButtonEvent;
									}
									break;
									case "mouse-wheel":
									{
										remotecontrolExtension.EventType = CyterenRemotecontrolEventType.MouseWheelEvent;
									}
									break;
									case "key-press":
									{
										remotecontrolExtension.EventType = CyterenRemotecontrolEventType.KeypressEvent;
									}
									break;
									case "command":
									{
										remotecontrolExtension.EventType = CyterenRemotecontrolEventType.CommandEvent;
									}
									break;
								}
							}
							break;
							case "x":
							{
								remotecontrolExtension.XPos = ParseInt(xpp.nextText());
							}
							break;
							case "y":
							{
								remotecontrolExtension.YPos = ParseInt(xpp.nextText());
							}
							break;
							case "deltax":
							{
								remotecontrolExtension.DeltaX = ParseInt(xpp.nextText());
							}
							break;
							case "deltay":
							{
								remotecontrolExtension.DeltaY = ParseInt(xpp.nextText());
							}
							break;
							case "index":
							{
								// Converts the wire index through the mapping above, so 1 becomes
								// Right.
								remotecontrolExtension.ButtonIndex = CyterenRemotecontrolExtension.GenericButtonIndesToWindowsButtonIndex(ParseInt(xpp.nextText()));
							}
							break;
							case "action":
							{
								// One action tag serves both mouse-button and key-press events, so
								// both flags are set from it. Only "down", in any case, counts as
								// pressed.
								remotecontrolExtension.ButtonDown = xpp.nextText().ToLower() == "down";
								remotecontrolExtension.KeyPressed = remotecontrolExtension.ButtonDown;
							}
							break;
							case "character":
							{
								// Reverses the hex character form written by toXML.
								remotecontrolExtension.Character = ParseCharacterString(xpp.nextText());
							}
							break;
							case "modifierflags":
							{
								// Expects the 0x-prefixed hex written by toXML; any other text
								// gives 0.
								remotecontrolExtension.ModifierFlags = ParseHexString(xpp.nextText());
							}
							break;
							case "wparam":
							{
								remotecontrolExtension.KeyPressWparam = ParseUInt(xpp.nextText());
							}
							break;
                            case "lparam":
                            {
                                remotecontrolExtension.KeyPressLparam = ParseUInt(xpp.nextText());
                            }
                            break;
                            case "name":
							{
								// Command names are lowercased, so senders may use any case.
								remotecontrolExtension.Name = xpp.nextText().ToLower();
							}
							break;
						}
					}
					else if (eventType == XmlPullParser.END_TAG)
					{
						String name = xpp.getName().ToLower();

						// ElementName is already lowercase, so it compares equal to the lowercased
						// tag name.
						if (name == CyterenRemotecontrolExtension.ElementName)
						{
							break;
						}
					}
				}

				return remotecontrolExtension;
			}
			catch (Exception ex)
			{
				// On any exception, such as ToLower on a missing type attribute, the failure is
				// logged and the partly filled extension is returned rather than null.
				m_logger.ErrorException("", ex);
			}

			return remotecontrolExtension;
		}

		/// <summary>
		/// Null, empty, non-numeric or out-of-range text gives 0, while "-5" gives -5.
		/// </summary>
		static int ParseInt(string str)
		{
			if (string.IsNullOrEmpty(str))
				return 0;
			int value;
			if (!Int32.TryParse(str, out value))
				return 0;
			return value;
		}

		/// <summary>
		/// Same rules as ParseInt for unsigned values, so "-1" or a hex string gives 0.
		/// </summary>
		static uint ParseUInt(string str)
		{
			if (string.IsNullOrEmpty(str))
				return 0;
			uint value;
			if (!UInt32.TryParse(str, out value))
				return 0;
			return value;
		}

		static string ParseCharacterString(string str)
		{
			return UccUtils.ConvertFromUnicodeCharHexArray(str);
		}

		/// <summary>
		/// After trimming, accepts only a lowercase 0x prefix. " 0x60000 " gives 393216, while
		/// "0X60000", "60000" and "0xZZ" all give 0.
		/// </summary>
		static uint ParseHexString(string str)
		{
			if (string.IsNullOrEmpty(str))
				return 0;

			str = str.Trim();
			if (!str.StartsWith("0x"))
				return 0;

			try
			{
				str = str.Substring(2);
				return Convert.ToUInt32(str, 16);
			}
			catch (Exception)
			{
			}
			return 0;
		}

		#endregion
	}
}
