namespace UcClient
{
    /// <summary>
    /// One configured global hotkey: the id WM_HOTKEY reports, its key and its GlobalHotkeys.MOD_*
    /// modifiers.
    /// </summary>
    public class UccHotkeySetting
    {
        public int HotkeyId { get; set; }

        public KeyboardHelper.Key HotkeyChar { get; set; }

        public int HotkeyModifier { get; set; }
    }
}
