// Stand-in for the client's update server (what UccUpdateUtil.UccUpdateChecker asks): the client builds it offers
// are the folders of "updates" beside the server's program, each named by its version and holding that build's
// files. GET update?clientVersion=..&serverVersion=.. answers the newest such build as the checker reads it
// ({newVersion, downloadUrls, releaseNoteLinks}), or nothing when there is none; GET update/{version}/{file}
// hands out a file. No session is needed.
using System;
using System.IO;
using System.Linq;

namespace UccServer
{
    internal partial class RestServer
    {
        private static readonly string UpdatesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates");

        private void MapUpdates()
        {
            Map("GET", "update", call =>
            {
                DirectoryInfo newest = Directory.Exists(UpdatesFolder)
                    ? new DirectoryInfo(UpdatesFolder).GetDirectories()
                        .Where(folder => Version.TryParse(folder.Name, out _))
                        .OrderByDescending(folder => Version.Parse(folder.Name)).FirstOrDefault()
                    : null;
                if (newest == null)
                    return null;
                string baseUrl = call.Url.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/" + newest.Name + "/";
                return new
                {
                    newVersion = newest.Name,
                    downloadUrls = newest.GetFiles().Select(file => baseUrl + Uri.EscapeDataString(file.Name)).ToList(),
                    releaseNoteLinks = new object[0]
                };
            }, true);
            Map("GET", "update/{}/{}", call =>
            {
                string path = Path.Combine(UpdatesFolder, call.Args[0], Path.GetFileName(call.Args[1]));
                if (!File.Exists(path))
                    throw new RestError(404, "No such update file");
                return File.ReadAllBytes(path);
            }, true);
        }
    }
}
