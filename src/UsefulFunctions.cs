using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using RentaRa;
using RentaRa.Managers;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Loading of the object libraries' asset bundles, one load at a time through shared state
/// (callers yield LoadAssetBundle, wait while isLoadingAssetBundle, then read LoadedAssetBundle,
/// null when the bundle could not be loaded), and licence activation and deactivation through the licence
/// service. A bundle asked for again while still in use is shared; it is unloaded when its last
/// user releases it, keeping the objects made from it.
/// </summary>
public static class UsefulFunctions
{
    /// <summary>appsettings.json path of the licence service address.</summary>
    private const string LicenceServiceSetting = "LicenceService.Url";

    public static bool isLoadingAssetBundle;
    public static AssetBundle LoadedAssetBundle;

    private static readonly Dictionary<string, AssetBundle> _openBundles = new Dictionary<string, AssetBundle>();
    private static readonly Dictionary<AssetBundle, int> _bundleUsers = new Dictionary<AssetBundle, int>();

    public static IEnumerator LoadAssetBundle(string path, string version)
    {
        while (isLoadingAssetBundle)
            yield return null;

        isLoadingAssetBundle = true;
        LoadedAssetBundle = null;

        string bundlePath = path ?? string.Empty;
        if (!_openBundles.TryGetValue(bundlePath, out AssetBundle bundle) || bundle == null)
        {
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(bundlePath);
            yield return request;
            bundle = request.assetBundle;

            if (bundle == null)
            {
                Debug.LogError("[UsefulFunctions] Asset bundle not loaded: " + path + " (version " + version + ")");
                isLoadingAssetBundle = false;
                yield break;
            }

            _openBundles[bundlePath] = bundle;
            _bundleUsers[bundle] = 0;
        }

        _bundleUsers[bundle]++;
        LoadedAssetBundle = bundle;
        isLoadingAssetBundle = false;
    }

    public static IEnumerator UnloadAssetBundle(AssetBundle bundle)
    {
        if (bundle != null && _bundleUsers.TryGetValue(bundle, out int users))
        {
            if (users > 1)
            {
                _bundleUsers[bundle] = users - 1;
            }
            else
            {
                _bundleUsers.Remove(bundle);
                foreach (KeyValuePair<string, AssetBundle> open in _openBundles)
                {
                    if (open.Value == bundle)
                    {
                        _openBundles.Remove(open.Key);
                        break;
                    }
                }
                bundle.Unload(false);
            }
        }
        yield break;
    }

    /// <summary>
    /// Asks the licence service to release this machine's activation of the stored licence, then
    /// quits the application when closeApp is set, whatever the answer. editorIsOpening tells the
    /// service the licence is being handed to the editor.
    /// </summary>
    public static IEnumerator Deactivate(bool closeApp, bool editorIsOpening)
    {
        string login = PlayerPrefs.GetString(UsefullData.k_logIn, string.Empty);
        string password = PlayerPrefs.GetString(UsefullData.k_password, string.Empty);
        string serviceUrl = AppSettingsLoader.GetAppSetting(LicenceServiceSetting);

        if (string.IsNullOrEmpty(login))
        {
            Debug.Log("[UsefulFunctions] No licence stored: nothing to deactivate.");
        }
        else if (string.IsNullOrEmpty(serviceUrl))
        {
            Debug.LogError("[UsefulFunctions] No licence service address (" + LicenceServiceSetting + " in " + StaticStrings.appSettingsFileName + "): licence not deactivated.");
        }
        else
        {
            using (UnityWebRequest request = UnityWebRequest.Get(LicenceUrl(serviceUrl, "deactivate", login, password) + "&editor=" + (editorIsOpening ? "1" : "0")))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("[UsefulFunctions] Licence service unreachable: " + request.error);
                }
                else if (IsAccepted(request.downloadHandler.text, out string refusal))
                {
                    Debug.Log("[UsefulFunctions] Licence " + login + " deactivated.");
                }
                else
                {
                    Debug.LogError("[UsefulFunctions] Licence deactivation refused: " + refusal);
                }
            }
        }

        if (closeApp)
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Asks the licence service to activate this machine with the given credentials. When it accepts,
    /// the credentials are stored, PC.LicenceDateRestDays is set from its "days" and each of its
    /// "modules" (name: authorized) is fired through ModulesAuthorization; onAnswer then gets null.
    /// Otherwise onAnswer gets the Login.* key of the refusal.
    /// </summary>
    public static IEnumerator Activate(string login, string password, Action<string> onAnswer)
    {
        string serviceUrl = AppSettingsLoader.GetAppSetting(LicenceServiceSetting);
        if (string.IsNullOrEmpty(serviceUrl))
        {
            Debug.LogError("[UsefulFunctions] No licence service address (" + LicenceServiceSetting + " in " + StaticStrings.appSettingsFileName + ").");
            onAnswer(StaticStrings.LoginGeneralError);
            yield break;
        }

        using (UnityWebRequest request = UnityWebRequest.Get(LicenceUrl(serviceUrl, "activate", login, password)))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("[UsefulFunctions] Licence service unreachable: " + request.error);
                onAnswer(StaticStrings.LoginCheckInternetConnection);
            }
            else if (!IsAccepted(request.downloadHandler.text, out string refusal))
            {
                Debug.LogError("[UsefulFunctions] Licence activation refused: " + refusal);
                onAnswer(refusal);
            }
            else
            {
                JObject json = JObject.Parse(request.downloadHandler.text);
                PlayerPrefs.SetString(UsefullData.k_logIn, login);
                PlayerPrefs.SetString(UsefullData.k_password, password);
                PlayerPrefs.Save();
                Zalnorel.Global.PC.LicenceDateRestDays = (int?)json["days"] ?? 0;
                if (json["modules"] is JObject modules)
                    foreach (JProperty module in modules.Properties())
                        ModulesAuthorization.FireAuthorizeModule(module.Name, (bool)module.Value);
                onAnswer(null);
            }
        }
    }

    private static string LicenceUrl(string serviceUrl, string action, string login, string password)
    {
        return serviceUrl
            + (serviceUrl.Contains("?") ? "&" : "?")
            + "action=" + action
            + "&login=" + Uri.EscapeDataString(login)
            + "&password=" + Uri.EscapeDataString(password)
            + "&machine=" + Uri.EscapeDataString(Environment.MachineName)
            + "&version=" + Uri.EscapeDataString(Application.version);
    }

    /// <summary>The service answers {"status":"ok"} on success, else {"status":..., "error":"Login.*"}.</summary>
    private static bool IsAccepted(string answer, out string refusal)
    {
        try
        {
            JObject json = JObject.Parse(answer);
            if (string.Equals((string)json["status"], "ok", StringComparison.OrdinalIgnoreCase))
            {
                refusal = null;
                return true;
            }
            refusal = (string)json["error"] ?? StaticStrings.LoginDeactivation;
        }
        catch (Exception e)
        {
            Debug.LogError("[UsefulFunctions] Unreadable licence service answer: " + e.Message);
            refusal = StaticStrings.LoginGeneralError;
        }
        return false;
    }
}
