// Stands in for the GUI library's software update check: reads the vendor site's SoftwareVersions.xml and tells the user.
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ObvaRo.Gui.SoftwareUpdate
{
    /// <summary>The program asking for an update check.</summary>
    public interface IHostApp
    {
        Version ApplicationVersion { get; }

        /// <summary>Runs <paramref name="action"/> on the program's GUI thread.</summary>
        void Invoke(Action action);
    }

    /// <summary>
    /// Looks up the newest version of an application on the vendor site and compares it with the running one.
    /// A newer version is always reported (with its download address); a manual check also reports "up to date"
    /// or that the check failed, an automatic check stays silent then.
    /// </summary>
    public class UpdateSearch
    {
        private const string VersionsUrl = "http://www.device-vendor.example/update-info/SoftwareVersions.xml";
        private const string Caption = "Software Update";

        private readonly IHostApp host;
        private readonly string appName;
        private readonly bool autoCheck;
        private readonly System.Drawing.Icon icon;

        /// <param name="regKeyName">The host's settings key name; this check keeps no settings.</param>
        public UpdateSearch(IHostApp host, string appName, string regKeyName, bool autoCheck, System.Drawing.Icon icon)
        {
            this.host = host;
            this.appName = appName;
            this.autoCheck = autoCheck;
            this.icon = icon;
        }

        /// <summary>Does the check (blocking; run it off the GUI thread) and shows the outcome through the host.</summary>
        public void DoSearch()
        {
            string message;
            var msgIcon = CustomMessageBox.Icon.Information;
            var current = host.ApplicationVersion;
            try
            {
                var request = WebRequest.Create(VersionsUrl);
                request.Timeout = 15000;
                XDocument doc;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    doc = XDocument.Load(stream);
                }
                var app = doc.Root?.Elements("Application").FirstOrDefault(a => (string)a.Element("Name") == appName)
                          ?? throw new InvalidOperationException($"The update information has no entry for {appName}.");
                var latest = (string)app.Element("Version") ?? string.Empty;
                if (Normalise(Version.Parse(latest)) > Normalise(current))
                {
                    message = $"A newer version of {appName} is available: {latest} (this is {current}).\n\n" +
                              $"It can be downloaded from:\n{(string)app.Element("Download")}";
                }
                else if (autoCheck)
                {
                    return;
                }
                else
                {
                    message = $"{appName} is up to date (version {current}).";
                }
            }
            catch (Exception ex) when (ex is WebException || ex is System.Xml.XmlException || ex is InvalidOperationException ||
                                       ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is System.IO.IOException)
            {
                if (autoCheck)
                {
                    return;
                }
                message = $"Unable to check for updates of {appName}: {ex.Message}";
                msgIcon = CustomMessageBox.Icon.Warning;
            }
            host.Invoke(() => CustomMessageBox.Show(message, Caption, CustomMessageBox.Buttons.OK, msgIcon, icon));
        }

        /// <summary>Version with all four parts (missing ones 0), so that 1.2.0 equals 1.2.0.0.</summary>
        private static Version Normalise(Version v)
            => new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }
}
