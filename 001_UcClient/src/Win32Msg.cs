namespace UcClient
{
    /// <summary>
    /// Window messages the main window handles by name.
    /// </summary>
    public enum Win32Msg
    {
        WM_DEVICECHANGE = 0x0219
    }
}
