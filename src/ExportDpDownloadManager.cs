/*
 * Fetches three reference files when the component starts: a pool CSV kept in memory as text, and
 * a form PDF and its number CSV written under Application.persistentDataPath. Each download first
 * probes its mirror list with HttpClient to pick a URL, then a Unity coroutine fetches that URL
 * and sets the matching loaded flag only on success. The two public getters return the result once
 * it is ready; otherwise they log an error, start the download again and return an empty or false
 * value, so callers must poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

public class ExportDpDownloadManager : MonoBehaviour
{
    /// <summary>
    /// CheckUrlToDownload tries mirrors in list order, so the first entry is used whenever it
    /// answers.
    /// </summary>
    List<string> _poolDataUrls => new()
    {
        RentaRa.Managers.AppSettingsLoader.GetAppSetting("Downloads.PoolDataUrl") ?? "https://downloadapps-europe.example/data/pooldata.csv",
        RentaRa.Managers.AppSettingsLoader.GetAppSetting("Downloads.PoolDataMirrorUrl") ?? "https://downloadapps-asia.example/data/pooldata.csv"
    };
    
    List<string> _cerfaPdfUrls => new()
    {
        RentaRa.Managers.AppSettingsLoader.GetAppSetting("Downloads.CerfaPdfUrl") ?? "https://downloadapps-europe.example/data/cerfa.pdf",
        RentaRa.Managers.AppSettingsLoader.GetAppSetting("Downloads.CerfaPdfMirrorUrl") ?? "https://downloadapps-asia.example/data/cerfa.pdf"
    };
    
    List<string> _cerfaNumberUrls => new()
    {
        RentaRa.Managers.AppSettingsLoader.GetAppSetting("Downloads.CerfaNumberUrl") ?? "https://downloadapps-europe.example/data/cerfa_number.csv",
        RentaRa.Managers.AppSettingsLoader.GetAppSetting("Downloads.CerfaNumberMirrorUrl") ?? "https://downloadapps-asia.example/data/cerfa_number.csv"
    };

    /// <summary>
    /// Stays false until GetCsvRequest succeeds; until then GetPoolDownloadedData returns an empty
    /// string.
    /// </summary>
    bool _poolDataLoaded;
    string _poolDownloadedData;
    bool _cerfaPdfLoaded;
    bool _cerfaPdfDownloading;
    bool _cerfaNumberLoaded;

    /// <summary>
    /// The three async void calls return at their first await, so the downloads run at the same
    /// time and can finish in any order.
    /// </summary>
    void Start()
    {
        DownloadPoolDataCsv();
        DownloadCerfaPdf();
        DownloadCerfaNumber();
    }

    public string GetPoolDownloadedData()
    {
        if (_poolDataLoaded) return _poolDownloadedData;
        
        // Each call made before the data is ready starts another probe and download, so several
        // can overlap.
        Debug.LogError("Error: Data not loaded yet. trying again");
        DownloadPoolDataCsv();
        // The caller gets an empty string now and must call again after the retry completes.
        return string.Empty;
    }

    public bool CheckCerfaDownloadedData()
    {
        if (_cerfaPdfLoaded) return true;
        
        Debug.LogError("Error: PDF not loaded yet. trying again");
        DownloadCerfaPdf();
        return false;
    }

    async void DownloadPoolDataCsv()
    {
        // An empty result means no mirror gave a success status within the 5 second timeout.
        string fastestUrl = await CheckUrlToDownload(_poolDataUrls);
        if (!string.IsNullOrEmpty(fastestUrl))
        {
            Debug.Log($"Faster Url pool is: {fastestUrl}");
            StartCoroutine(GetCsvRequest(fastestUrl));
        }
        else
        {
            Debug.LogError("Error failed to get faster url for csv file.");
        }
    }
    async void DownloadCerfaPdf()
    {
        if (_cerfaPdfDownloading) return;
        _cerfaPdfDownloading = true;
        string fastestUrl = await CheckUrlToDownload(_cerfaPdfUrls);
        if (!string.IsNullOrEmpty(fastestUrl))
        {
            Debug.Log($"Faster Url cerfa pdf is: {fastestUrl}");
            StartCoroutine(GetCerfaPdfRequest(fastestUrl));
        }
        else
        {
            _cerfaPdfDownloading = false;
            Debug.LogError("Error failed to get faster url for Cerfa pdf.");
        }
    }
    
    async void DownloadCerfaNumber()
    {
        string fastestUrl = await CheckUrlToDownload(_cerfaNumberUrls);
        if (!string.IsNullOrEmpty(fastestUrl))
        {
            Debug.Log($"Faster Url cerfa number is: {fastestUrl}");
            StartCoroutine(GetCerfaNumberRequest(fastestUrl));
        }
        else
        {
            Debug.LogError("Error failed to get faster url for Cerfa pdf.");
        }
    }

    /// <summary>
    /// Returns the first URL whose GET succeeds. A timeout, network error or non-success status
    /// moves on to the next mirror, and an empty string means every mirror failed. Each probe
    /// creates and disposes its own HttpClient.
    /// </summary>
    public async Task<string> CheckUrlToDownload(List<string> urlList)
    {
        foreach (string url in urlList)
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(5);

            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    return url;
                }
            }
            catch 
            {
                // try the next mirror
            }
        }
        return "";
    }

    /// <summary>
    /// Times a GET to each mirror with one shared client and returns the quickest successful one.
    /// For example, 120 ms and 80 ms pick the second URL. It returns an empty string if none
    /// succeeded.
    /// </summary>
    async Task<string> GetFastestUrl(List<string> urlList)
    {
        var client = new HttpClient();
        client.Timeout = TimeSpan.FromSeconds(5);

        var urlTimings = new Dictionary<string, long>();

        // With two URLs the progress step is 50, so the value reaches 100 after both are tried.
        int downloadBarValueStep = 100 / urlList.Count;
        int downloadBarValue = 0;

        foreach (string url in urlList)
        {
            try
            {
                Stopwatch sw = Stopwatch.StartNew();

                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    sw.Stop();

                    long responseTime = sw.ElapsedMilliseconds;
                    urlTimings.Add(url, responseTime);
                    Debug.Log($"Website Update Server response time: {responseTime}ms");
                }
            }
            catch (TaskCanceledException ex)
            {
                Debug.LogError("Request to Update Server too slow: " + ex.Message);
            }
            catch (Exception)
            {
            }
            
            downloadBarValue += downloadBarValueStep;
        }

        if (urlTimings.Count == 0)
        {
            return string.Empty;
        }

        // find the url that responded the fastest to the request
        string fastestUrl = urlTimings.Aggregate((l, r) => l.Value < r.Value ? l : r).Key;

        return fastestUrl;
    }

    IEnumerator GetCsvRequest(string uri)
    {
        using UnityWebRequest webRequest = UnityWebRequest.Get(uri);

        yield return webRequest.SendWebRequest();

        // A failed request leaves the flag false, so the next getter call retries.
        if (!string.IsNullOrWhiteSpace(webRequest.error))
        {
            Debug.LogError($"CSV Error {webRequest.responseCode} - {webRequest.error}");
            yield break;
        }

        string rawCsv = webRequest.downloadHandler.text;
        Debug.Log("CSV data downloaded successfully");
        // The text is stored before the flag is set, so any caller that sees the flag as true also
        // gets the data.
        _poolDownloadedData = rawCsv;
        _poolDataLoaded = true;
    }
    
    IEnumerator GetCerfaPdfRequest(string uri)
    {
        string savePath = Path.Combine(Application.persistentDataPath, "cerfa.pdf");
        using UnityWebRequest webRequest = UnityWebRequest.Get(uri);

        // DownloadHandlerFile streams the body straight to disk at savePath instead of keeping it
        // in memory.
        webRequest.downloadHandler = new DownloadHandlerFile(savePath);
        yield return webRequest.SendWebRequest();
        _cerfaPdfDownloading = false;

        // The flag is set only on Success, so a connection or HTTP error leaves
        // CheckCerfaDownloadedData returning false.
        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Download Cerfa pdf failed: " + webRequest.error);
        }
        else
        {
            Debug.Log("PDF saved to: " + savePath);
            _cerfaPdfLoaded = true;
        }
    }
    
    IEnumerator GetCerfaNumberRequest(string uri)
    {
        // Saved under the fixed name cerfa_number.csv, so each download rewrites the same file.
        string savePath = Path.Combine(Application.persistentDataPath, "cerfa_number.csv");
        using UnityWebRequest webRequest = UnityWebRequest.Get(uri);

        webRequest.downloadHandler = new DownloadHandlerFile(savePath);
        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Download Cerfa number failed: " + webRequest.error);
        }
        else
        {
            Debug.Log("Cerfa number saved to: " + savePath);
            _cerfaNumberLoaded = true;
        }
    }
}
