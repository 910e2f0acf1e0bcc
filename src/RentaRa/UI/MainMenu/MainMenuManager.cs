/*
 * Runs the main menu's network checks at startup. It fetches the release notes and the
 * announcement text for version 3.0.5 from the config service, and checks an update index for a
 * newer build. Notes and announcements fall back to copies cached in PlayerPrefs when a download
 * fails, and a rolling 32-bit hash stored through UsefullData tells whether the text changed since
 * the last run. If the highest parseable version in the index beats 3.0.5, the update modal opens
 * at once and that version's notes fill in when they arrive; its button starts the launcher and
 * quits.
 */
using MHLab.Patch.Core.Client.IO;
using RentaRa.Managers;
using RentaRa.UI.Additional;
using RentaRa.UI.Common;
using RentaRa.UI.InGame;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Networking;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace RentaRa.UI.MainMenu
{
    public class MainMenuManager : MonoBehaviour
    {
        /// <summary>
        /// The first instance to wake becomes Instance. Later instances leave it unchanged and are
        /// not destroyed.
        /// </summary>
        public static MainMenuManager Instance;

        [SerializeField]
        private CanvasMainMenu canvasMainMenu;

        private string _stringPopupMajUrl = "";
        /// <summary>
        /// Notes text for the running version, returned by GetUpdateNotes. It stays empty until
        /// InitPopupMaj finishes.
        /// </summary>
        private string _stringPopupMaj = "";

        private string _stringPopupAnnonceUrl = "";
        /// <summary>
        /// Announcement text returned by GetInformation, filled by InitPopupAnnonce from the
        /// download or from the PlayerPrefs cache.
        /// </summary>
        private string _stringPopupAnnonce = "";

        /// <summary>
        /// Set only when a downloaded announcement starts with a date more than 31 days before
        /// today.
        /// </summary>
        private bool _infoSurpassed30Days;
        /// <summary>
        /// Uses the app setting when present, otherwise the built-in index address.
        /// </summary>
        private string UpdateCheckJsonFile => AppSettingsLoader.GetAppSetting("UpdateService.Url") ??
            "https://downloads.example/oneshot3dapp/patcheswindows/update_index.json";

        private static string ConfigServiceUrl => AppSettingsLoader.GetAppSetting("ConfigService.Url") ?? "http://www.config.example/activationOneshot";

        private readonly string 
            UpdateCheckJsonFileMacIntel = "https://downloads.example/oneshot3dapp/update_macintel/update_macintel.json";

        private readonly string 
            UpdateCheckJsonFileMacArm = "https://downloads.example/oneshot3dapp/update_macsilicon/update_macsilicon.json";

        private string launcherExecutableName = "Launcher.exe";

        private readonly LocalizedStringTable _stringTable = new LocalizedStringTable("MainMenu");
        
        public CanvasMainMenu CanvasMainMenu
        {
            get => canvasMainMenu;
        }


        private void Awake()
        {
            if (Instance == null)
                Instance = this;
        }

        private void Start()
        {
            // Each coroutine runs up to its first yield here, so all three requests have started
            // before the settings are applied.
            StartCoroutine(InitPopupMaj());
            StartCoroutine(InitPopupAnnonce());
            CheckForUpdates();

            ModalsManager.Instance.SettingsModal.ApplySettings();
        }

        public string GetUpdateNotes()
        {
            return _stringPopupMaj;
        }

        public string GetInformation()
        {
            return _stringPopupAnnonce;
        }

        public void CheckForUpdates()
        {
            try
            {
                string url = UpdateCheckJsonFile;
                Debug.Log($"CheckForUpdates url: {url}");
                // The download starts only if the service answers the availability probe. The try
                // block covers the probe and the start of the coroutine; errors raised after the
                // coroutine's first yield are not caught here.
                if (((INetworkChecker)new NetworkChecker()).IsRemoteServiceAvailable(url))
                {
                    StartCoroutine(DownloadJsonFile(url));
                }
                else
                {
                    Debug.LogError("Update Check Json File not available");
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error:  " + e.Message);
            }
        }

        private IEnumerator CheckForUpdateIOS()
        {
            {
                string appId = Application.identifier;
                // Asks the public App Store lookup for the entry that matches this app's bundle
                // identifier.
                string url = $"https://itunes.apple.com/lookup?bundleId={appId}";
                var request = UnityWebRequest.Get(url);
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    var response = JsonUtility.FromJson<AppStoreResponse>(request.downloadHandler.text);
                    // A resultCount of 0 means there is no store entry, and then nothing is shown
                    // or logged.
                    if (response.resultCount > 0)
                    {
                        var storeVersion = response.results[0].version;
                        var localVersion = Application.version;
                        Debug.Log(
                            $"Current version: {localVersion} , appStore version: {storeVersion} " );
                        if (IsStoreVersionNewer(storeVersion, localVersion))
                        {
                            Debug.Log($"🟢 Update available: {storeVersion}");
                            Debug.Log($"Store url: {response.results[0].trackViewUrl}");
                            Debug.Log($"Whats new: {response.results[0].releaseNotes}");
                            var titleString = _stringTable.TryGetLocalizedValue(StaticStrings.UpdateNotesKey) + " " +
                                              storeVersion;
                            // The store release notes are shown when present; otherwise the
                            // localized no-notes message is used.
                            var messageString = !string.IsNullOrEmpty(response.results[0].releaseNotes)
                                ? response.results[0].releaseNotes
                                : _stringTable.TryGetLocalizedValue(StaticStrings.MessageNoUpdateNotes);
                            ModalsManager.Instance.UpdateBoxModal.ShowUpdateInfo(titleString, messageString,
                                () => UnityEngine.Application.OpenURL(response.results[0].trackViewUrl),
                                TextAlignmentOptions.Center
                            );
                        }
                        else
                        {
                            Debug.Log($"App is up to date, url: {response.results[0].trackViewUrl}");
                        }
                    }
                }
                else
                {
                    Debug.LogError($"❌ Failed to check app version: {request.error}");
                }
            }
        }
        
        
        private IEnumerator DownloadJsonFile(string downloadUrl)
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Get(downloadUrl))
            {
                yield return webRequest.SendWebRequest();
                // Only connection and protocol errors count as failures. Any other result is
                // parsed as JSON.
                if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                    webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError("Error downloading JSON: " + webRequest.error);
                }
                else
                {
                    string jsonData = webRequest.downloadHandler.text;
                    Debug.Log("Downloaded JSON: " + jsonData);
                    // JsonUtility matches field names exactly, so the index must hold an
                    // AvailableBuilds array of version strings.
                    BuildsData buildsLabels = JsonUtility.FromJson<BuildsData>(jsonData);
                    if (buildsLabels != null && buildsLabels.AvailableBuilds != null)
                    {
                        // Returns null when no entry parses. IsNewVersionAvailable then turns that
                        // null into false through its catch.
                        string highestVersion = GetHighestVersion(buildsLabels.AvailableBuilds);
                        Debug.Log("Highest Available Version: " + highestVersion);
                        // The current version is this literal, not Application.version.
                        if (IsNewVersionAvailable(highestVersion, "3.0.5"))
                        {
                            Debug.Log("Newer version available: " + highestVersion + " (Current: " + 
                                      "3.0.5" + ")");
                            string stringPopupMajNew = "Loading.....";
                            // The notes download runs alongside. The modal opens right away with
                            // the placeholder, and ChangeInfoText swaps in the notes once they
                            // arrive, or the cached notes if the download fails.
                            StartCoroutine(GetUpDateNotesForVersion(highestVersion, (notes) =>
                                {
                                    // Fetches the update notes of the newer version that can be installed.
                                    ModalsManager.Instance.UpdateBoxModal.ChangeInfoText(notes);
                                }));
                            Debug.Log(stringPopupMajNew);
                            var titleString = _stringTable.TryGetLocalizedValue(StaticStrings.UpdateNotesKey) + " " +
                                              highestVersion;
                            // The placeholder is never empty, so the localized no-notes message is
                            // not used on this path.
                            var messageString = !string.IsNullOrEmpty(stringPopupMajNew)
                                ? stringPopupMajNew
                                : _stringTable.TryGetLocalizedValue(StaticStrings.MessageNoUpdateNotes);
                            ModalsManager.Instance.UpdateBoxModal.ShowUpdateInfo(titleString, messageString,
                                () =>
                                {
                                    Debug.Log("Download button clicked");
                                    // The launcher is looked for two directories above the data
                                    // folder. If it is missing, only an error is logged and the
                                    // app keeps running.
                                    string basePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.dataPath, "..\\.."));
                                    string exePath = Path.Combine(basePath, launcherExecutableName);
                                    Debug.Log("Executable path: " + exePath);
                                    if (File.Exists(exePath))
                                    {
                                        Process.Start(exePath);
                                        // The flag is set only after the launcher process has been
                                        // started, just before quitting.
                                        GameManager.Instance.InExitRequest = true;
                                        Application.Quit();
                                    }
                                    else
                                    {
                                        Debug.LogError("Executable not found: " + exePath);
                                    }
                                },
                                TextAlignmentOptions.Left);
                        }
                        else
                        {
                            Debug.Log("No newer version available. Current version: " + "3.0.5");
                        }
                    }
                    else
                    {
                        Debug.LogError("Failed to parse AvailableBuilds from JSON.");
                    }
                }
            }
        }

        /// <summary>
        /// Shape of the update index JSON.
        /// </summary>
        private class BuildsData
        {
            public System.Collections.Generic.List<string> AvailableBuilds;
        }
        
        /// <summary>
        /// Mirrors the App Store lookup reply. Field names must match the JSON keys.
        /// </summary>
        [Serializable]
        private class AppStoreResponse
        {
            public int resultCount;
            public Result[] results;
        }


        [Serializable]
        private class Result
        {
            public string version;
            public string trackViewUrl;
            public string releaseNotes;
        }
        /// <summary>
        /// Both strings must be in System.Version form, with two to four numeric parts; a malformed
        /// one such as "1.2.3-beta" throws out of this method. Parts compare numerically, so
        /// "3.0.10" is newer than "3.0.5".
        /// </summary>
        static bool IsStoreVersionNewer(string storeVersion, string localVersion)
        {
            Version storeVer = new Version(storeVersion);
            Version localVer = new Version(localVersion);

            return storeVer.CompareTo(localVer) > 0; // Returns true if store version is newer
        }

        /// <summary>
        /// Any parse failure, including a null newVersion, is logged and treated as no update.
        /// Missing parts rank lower, so "3.0" is less than "3.0.0".
        /// </summary>
        static bool IsNewVersionAvailable(string newVersion, string currentVersion)
        {
            try
            {
                var newVer = new Version(newVersion);
                var currentVer = new Version(currentVersion);
                return newVer > currentVer;
            }
            catch (Exception e)
            {
                Debug.LogError("Error comparing versions: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Unparseable entries are logged and skipped. An empty list, or one with no valid entry,
        /// gives null. The result is the normalized Version text, so "3.01.0" comes back as
        /// "3.1.0".
        /// </summary>
        static string GetHighestVersion(List<string> versions)
        {
            Version highestVersion = null;
            foreach (var versionStr in versions)
            {
                try
                {
                    var version = new Version(versionStr);
                    if (highestVersion == null || version > highestVersion)
                    {
                        highestVersion = version;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Error parsing version '" + versionStr + "': " + e.Message);
                }
            }

            return highestVersion != null ? highestVersion.ToString() : null;
        }


        private IEnumerator GetUpDateNotesForVersion(string versionNumber, Action<string> action)
        {
            string stringPopupMajNew = "";
            // Notes file for the given version: the config base, the maj path, the version,
            // "_pc_", the "language" preference and ".txt". A missing preference leaves the
            // language part empty.
            string urlString = ConfigServiceUrl + "/00_configs/maj/maj_" + versionNumber;
            urlString += "_pc";

            urlString = urlString + "_" + PlayerPrefs.GetString("language") + ".txt";

            using WWW www = new WWW(urlString);
            yield return www;
            if (www.error != null)
            {
                Debug.Log("InitPopupMaj " + www.error + " \n " + urlString);
                // On failure, the cached notes for the running version are passed on instead.
                stringPopupMajNew = PlayerPrefs.GetString("stringPopupMaj");
            }
            else
            {
                StringReader sr = new StringReader(www.text);
                string line = "";
                string newString = "";
                do
                {
                    newString = sr.ReadLine();
                    if (newString != null)
                    {
                        // Every line, including the first, gets a leading newline: lines "A" and
                        // "B" join to "\nA\nB".
                        line = line + "\n" + newString;
                    }
                } while (newString != null);

                stringPopupMajNew = line;
            }

            // The callback runs on success and on failure alike.
            action?.Invoke(stringPopupMajNew);
        }

        private IEnumerator InitPopupMaj()
        {
            // Same URL pattern as GetUpDateNotesForVersion, fixed to version 3.0.5.
            _stringPopupMajUrl = ConfigServiceUrl + "/00_configs/maj/maj_3.0.5";
            _stringPopupMajUrl += "_pc";

            _stringPopupMajUrl = _stringPopupMajUrl + "_" + PlayerPrefs.GetString("language") + ".txt";

            using WWW www = new WWW(_stringPopupMajUrl);
            yield return www;
            if (www.error != null)
            {
                Debug.Log("InitPopupMaj " + www.error + " \n " + _stringPopupMajUrl);
                _stringPopupMaj = PlayerPrefs.GetString("stringPopupMaj");
            }
            else
            {
                StringReader sr = new StringReader(www.text);
                string line = "";
                string newString = "";
                do
                {
                    newString = sr.ReadLine();
                    if (newString != null)
                    {
                        line = line + "\n" + newString;
                    }
                } while (newString != null);

                _stringPopupMaj = line;
            }

            // The text's UTF-16 chars are copied as raw bytes, two per char, and folded into a
            // 32-bit value. Each step rotates the value right by 8 bits and XORs in the next byte.
            // For "A" on a little-endian machine, the bytes are 0x41 then 0x00, and the value goes
            // to 0x41 and then 0x41000000, which is "1090519040".
            if (!string.IsNullOrEmpty(_stringPopupMaj))
            {
                byte[] bytes = new byte[_stringPopupMaj.Length * sizeof(char)];
                Buffer.BlockCopy(_stringPopupMaj.ToCharArray(), 0, bytes, 0, bytes.Length);

                long seed = 0;

                for (int i = 0; i < bytes.Length; i++)
                {
                    // The two masks keep only the low 32 bits, so the long never exceeds
                    // 0xFFFFFFFF.
                    seed = (((seed << 24) & 0xFF000000) | ((seed >> 8) & 0xFFFFFF));
                    seed = seed ^ bytes[i];
                }

                string crc = seed.ToString();

                // A hash that differs from the stored one marks the text as new: ShowPopUpMaj runs
                // and both the text and the hash are saved, so the same text on the next start
                // shows no popup. Text taken from the cache after a failed download normally
                // matches the stored hash.
                if (!UsefullData.GetConfig("stringPopupMajCRC").Equals(crc))
                {
                    ShowPopUpMaj();

                    PlayerPrefs.SetString("stringPopupMaj", _stringPopupMaj);
                    UsefullData.SetConfig("stringPopupMajCRC", crc);
                }
            }
        }

        private void ShowPopUpMaj()
        {
            // Only logs; no modal is opened here.
            Debug.Log("ShowPopUpMaj");
        }
        
        
        private IEnumerator InitPopupAnnonce()
        {
            _stringPopupAnnonceUrl = ConfigServiceUrl + "/00_configs/annonce/annonce_3.0.5";
            _stringPopupAnnonceUrl += "_pc";

            _stringPopupAnnonceUrl = _stringPopupAnnonceUrl + "_" + PlayerPrefs.GetString("language") + ".txt";

            using WWW www = new WWW(_stringPopupAnnonceUrl);
            yield return www;
            if (www.error != null)
            {
                Debug.Log("InitPopupAnnonce " + www.error + " \n " + _stringPopupAnnonceUrl);
                _stringPopupAnnonce = PlayerPrefs.GetString("stringPopupAnnonce");
            }
            else
            {
                StringReader sr = new StringReader(www.text);
                string line = "";
                string newString = "";
                do
                {
                    newString = sr.ReadLine();
                    if (newString != null)
                    {
                        line = line + "\n" + newString;
                    }
                } while (newString != null);

                _stringPopupAnnonce = line;

                // Only fresh downloads are date-checked. The first 12 characters, which begin with
                // the joined text's leading newline, are tried as a date; text with no leading
                // date leaves the flag false.
                if (DateTime.TryParse(_stringPopupAnnonce.Substring(0, Math.Min(12, _stringPopupAnnonce.Length)), out DateTime date))
                {
                    // Today's date is turned into a short date string and back to drop the time of
                    // day, so diff counts whole days. A date 32 days back gives 32 and sets the
                    // flag; 31 does not.
                    var diff = (Convert.ToDateTime(DateTime.Now.ToShortDateString()) - date.Date).TotalDays;
                    if (diff > 31)
                    {
                        _infoSurpassed30Days = true;
                    }
                }

            }

            if (!string.IsNullOrEmpty(_stringPopupAnnonce))
            {
                byte[] bytes = new byte[_stringPopupAnnonce.Length * sizeof(char)];
                Buffer.BlockCopy(_stringPopupAnnonce.ToCharArray(), 0, bytes, 0, bytes.Length);

                long seed = 0;

                for (int i = 0; i < bytes.Length; i++)
                {
                    seed = (((seed << 24) & 0xFF000000) | ((seed >> 8) & 0xFFFFFF));
                    seed = seed ^ bytes[i];
                }

                string crc = seed.ToString();

                // Same hash as in InitPopupMaj, but a change only refreshes the cached text and
                // hash; no popup is shown for announcements.
                if (!UsefullData.GetConfig("stringPopupAnnonceCRC").Equals(crc))
                {
                    PlayerPrefs.SetString("stringPopupAnnonce", _stringPopupAnnonce);
                    UsefullData.SetConfig("stringPopupAnnonceCRC", crc);
                }
            }
        }
    }
}
