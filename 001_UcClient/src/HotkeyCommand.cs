/*
 * Hotkey actions: none (-1), dial selected text, or dial clipboard text.
 */
namespace UcClient
{
  internal enum HotkeyCommand
  {
    HotkeyNone = -1,
    HotkeyDialSelectedText = 0,
    HotkeyDialClipboardText = 1,
  }
}
