using System;

namespace UcClient
{
    /// <summary>
    /// The saved panel layout or the skin it refers to cannot be loaded.
    /// </summary>
    public class PanelLayoutCorruptException : Exception
    {
        public PanelLayoutCorruptException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
