/*
 * The online update check: the update address (setting UpdateUrl in Update.txt of the data folder)
 * answers with the latest version as plain text, which is compared with the program's version. The
 * check period (UpdateIndex) and the time of the last check (LastUpdate) are kept in the same file.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace W999Lib.Models
{
    public class UpdateOnLine
    {
        const string SettingsFile = "Update.txt";
        const string DefaultUrl = "http://localhost:8490/W999/version";

        static readonly Lazy<UpdateOnLine> _lazyInstance = new Lazy<UpdateOnLine>(() => new UpdateOnLine());

        public static UpdateOnLine Instance => _lazyInstance.Value;

        /// <summary>True while a check runs, false when it ends.</summary>
        public event EventHandler<bool> IsCheckNow;

        static string get(string key, string defaultValue)
        {
            return AppData.Read(SettingsFile).TryGetValue(key, out string value) ? value : defaultValue;
        }

        static void set(string key, string value)
        {
            var values = AppData.Read(SettingsFile);
            values[key] = value;
            AppData.Write(SettingsFile, values);
        }

        /// <summary>Index into the setup dialog's periods; 2 ("On startup daily") until changed.</summary>
        public uint UpdateIndex
        {
            get { return uint.TryParse(get("UpdateIndex", ""), out uint index) ? index : 2; }
            set { set("UpdateIndex", value.ToString()); }
        }

        public string LastUpdate
        {
            get { return get("LastUpdate", ""); }
            private set { set("LastUpdate", value); }
        }

        /// <summary>True when the server names a newer version; a failed check leaves LastUpdate as it was.</summary>
        public async Task<bool> CheckNowAsync()
        {
            IsCheckNow?.Invoke(this, true);
            try
            {
                string text;
                using (var client = new WebClient())
                    text = await client.DownloadStringTaskAsync(get("UpdateUrl", DefaultUrl));
                Version latest = new Version(text.Trim());
                LastUpdate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                Version current = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
                return latest > current;
            }
            catch (Exception e) when (e is WebException || e is FormatException || e is ArgumentException)
            {
                return false;
            }
            finally
            {
                IsCheckNow?.Invoke(this, false);
            }
        }
    }
}
