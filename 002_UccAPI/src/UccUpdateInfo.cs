using System;
using System.Collections.Generic;

namespace UccAPI
{
    /// <summary>
    /// An update of the client the update server offers: the installed and the new version, the
    /// files to download and the release notes.
    /// </summary>
    public class UccUpdateInfo
    {
        public Version CurrentVersion { get; set; }

        public Version NewVersion { get; set; }

        public List<string> DownloadUrls { get; set; } = new List<string>();

        public List<UccReleaseNoteLink> ReleaseNoteLinks { get; set; } = new List<UccReleaseNoteLink>();
    }

    /// <summary>
    /// The address of the release notes in one language; an empty language means any.
    /// </summary>
    public class UccReleaseNoteLink
    {
        public string Language { get; set; }

        public string Link { get; set; }
    }
}
