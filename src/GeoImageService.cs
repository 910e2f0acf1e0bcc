/*
 * Downloads a georeferenced raster for a map window from a WMS server through GDAL and turns it
 * into a Unity texture. InitSettings sets process-wide GDAL options and creates a fresh
 * GeoImageModel. GetCadastreXml has GDAL describe the chosen WMS service as XML and keeps that XML
 * with the map type and postal code it was built for. OpenGeoPortalDatasetSource opens the XML as
 * a read-only source, and LoadGeoPortalWmsData crops and resamples the source into an in-memory
 * GeoTIFF using the options held in _gdalTranslateOptions, retrying on GDAL errors.
 * LoadGeoImagesAsync chains these steps and reuses the XML and source while the request key is
 * unchanged; GetGeoImagesAsync expects the source to be open already and stores its result in
 * GeoImageModel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GeographicLib;
using MaxRev.Gdal.Core;
using OSGeo.GDAL;
using Polly;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class GeoImageService
{
    private readonly string AppName = "Montage";
    private readonly string GeoImageCacheFolder = "GeoImageCache";
    /// <summary>
    /// Cache size in gibibytes. InitSettings multiplies it by 1024³ in int arithmetic, so 1 gives
    /// 1,073,741,824 bytes, and 2 or more would exceed int's range.
    /// </summary>
    private readonly int UserGeoImageCacheSize = 1;
    /// <summary>
    /// Roots the WMS tile cache in Unity's per-application writable folder.
    /// </summary>
    private string UserDocumentHomeFolder = Application.persistentDataPath;
    private string _gdalCachePath;
    private int _gdalCacheSize;
    /// <summary>
    /// WMS service description built by GetCadastreXml and used as the dataset name by
    /// OpenGeoPortalDatasetSource; with _wmsGeoMapType and _wmsPostalCode it forms the reuse key
    /// checked in LoadGeoImagesAsync.
    /// </summary>
    private string _wmsXml;
    private int _wmsGeoMapType;
    private string _wmsPostalCode;
    /// <summary>
    /// Written by GetGeoImagesAsync or LoadGeoImagesAsync and read inside LoadGeoPortalWmsData, so
    /// it must be set before that method runs.
    /// </summary>
    private string[] _gdalTranslateOptions;
    /// <summary>
    /// Joined with commas into the cadastre service's Layers parameter.
    /// </summary>
    private List<string> CadastreLayerList { get; } = new List<string> { "AMORCES_CAD", "LIEUDIT", "CP.CadastralParcel", "SUBFISCAL", "CLOTURE", "DETAIL_TOPO", "HYDRO", "VOIE_COMMUNICATION", "BU.Building", "BORNE_REPERE" };
    private Dataset GeoPortalDatasetSource { get; set; }
    private Dataset ResultDataset { get; set; }
    public List<double> GeoCoordinatesCenter { get; set; }
    public GeoImageModel GeoImageModel { get; set; }
    public int GeoScale { get; set; }

    /// <summary>
    /// Config options are global to GDAL, so calling this again resets them for every dataset. It
    /// also disposes the current model and replaces it with an empty one, discarding any earlier
    /// bounding box. If GDAL setup fails, it logs and returns false instead of throwing.
    /// </summary>
    public bool InitSettings()
    {
        Debug.Log("Gdal - Init");
        _gdalCachePath = Path.Combine(UserDocumentHomeFolder, AppName, GeoImageCacheFolder);
        Debug.Log($"Gdal - Cache Path: {_gdalCachePath}");
        _gdalCacheSize = UserGeoImageCacheSize * 1024 * 1024 * 1024;
        Debug.Log($"Gdal - Cache Size: {_gdalCacheSize}Bytes");
        try
        {
            // The cache path and enable flag are set before any WMS dataset is opened, so tiles
            // fetched by the driver land in the application folder.
            Gdal.SetConfigOption("GDAL_DEFAULT_WMS_CACHE_PATH", _gdalCachePath);
            Gdal.SetConfigOption("GDAL_ENABLE_WMS_CACHE", "YES");
            Gdal.SetConfigOption("GDAL_ERROR_ON_LIBJPEG_WARNING", "TRUE");
            Gdal.SetConfigOption("GDAL_HTTP_RETRY", "3");
            Gdal.SetConfigOption("GDAL_HTTP_CONNECTTIMEOUT", "60");
            Gdal.SetConfigOption("GDAL_HTTP_RETRY_DELAY", "5");
            Gdal.SetConfigOption("GDAL_HTTP_TCP_KEEPALIVE", "YES");
            Gdal.SetConfigOption("GDAL_HTTP_VERSION", "2");
            Gdal.SetConfigOption("GDAL_HTTP_MULTIPLEX", "YES");
            Gdal.SetConfigOption("GDAL_HTTP_USERAGENT",
                "Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:104.0) Gecko/20100101 Firefox/104.0");
            Gdal.SetConfigOption("GDAL_PAM_ENABLED", "NO");
            Gdal.SetConfigOption("CPL_CURL_VERBOSE", "OFF");
            Gdal.SetConfigOption("CPL_DEBUG", "OFF");
            Gdal.SetConfigOption("CPL_LOG_ERRORS", "OFF");
            Gdal.SetConfigOption("GDAL_NUM_THREADS", "ALL_CPUS");
            Gdal.SetCacheMax(_gdalCacheSize);
            
            // Runs after the options above so that driver registration sees them.
            GdalBase.ConfigureAll();
            
            GeoImageModel?.Dispose();
            GeoImageModel = new GeoImageModel();
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"Gdal - Init Failed: {e.Message}");
            if (e.InnerException != null) Debug.LogError($"Inner Exception: {e.InnerException.Message}");
            Debug.LogError($"Stack Trace: {e.StackTrace}");
            return false;
        }
    }

    /// <summary>
    /// Requires _wmsXml from GetCadastreXml, because GDAL accepts the XML text itself as the WMS
    /// dataset name. On an exception the property keeps its previous value and false is returned.
    /// </summary>
    public bool OpenGeoPortalDatasetSource()
    {
        try
        {
            var stopwatch = Stopwatch.StartNew();

            GeoPortalDatasetSource = Gdal.Open(_wmsXml, Access.GA_ReadOnly);

            stopwatch.Stop();
            Debug.Log($"Gdal - Data source open in {stopwatch.ElapsedMilliseconds}ms");
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"Gdal - Data source opening Failed:{e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Copies the service's centre and scale into the model, computes the window, and crops the
    /// already opened source to it at the model's paper-derived size of 2191 × 2375 pixels. Throws
    /// if InitSettings has not created a model.
    /// </summary>
    public async Task GetGeoImagesAsync(bool isPanning, IProgress<double> progressReporter = null)
    {
        if (GeoImageModel == null)
        {
            throw new InvalidOperationException("GeoImageModel cannot be null.");
        }

        GeoImageModel.GeoCoordinatesCenter = GeoCoordinatesCenter;
        GeoImageModel.GeoScale = GeoScale;
        GeoImageModel.ComputeBbox(isPanning);
        Debug.Log("NotifyProjectStateChanged");

        // -projwin_srs EPSG:4326 tells GDAL the window is in longitude/latitude degrees, while the
        // source itself is requested in EPSG:3857.
        _gdalTranslateOptions = new[]
        {
            "-strict",
            "-q",
            "-projwin", GeoImageModel.BoundingBoxToString[0], // upper left corner x,
            GeoImageModel.BoundingBoxToString[1], // upper left corner y,
            GeoImageModel.BoundingBoxToString[2], // lower right corner x,
            GeoImageModel.BoundingBoxToString[3], // lower right corner y
            "-projwin_srs", "EPSG:4326",
            "-outsize", $"{GeoImageModel.ImageOutputSize["X"]}", $"{GeoImageModel.ImageOutputSize["Y"]}",
            "-of", "GTiff",
            "-co", "NUM_THREADS=4",
            "-r", "BILINEAR"
        };
        Debug.Log("GDAL - Translate: " + string.Join(" ", _gdalTranslateOptions));

        // The translate blocks, retry waits included, so it runs on the thread pool; a null result
        // on failure is stored as is.
        ResultDataset = await Task.Run(() => LoadGeoPortalWmsData(progressReporter));
        GeoImageModel.Dataset = ResultDataset;

        // Ajuster la Bbox afin de compenser la valeur de la taille du panoramique en Bbox geographique et non en valeur pixel 
        if (isPanning)
        {
            // Passing !isPanning (false) recomputes the one-sheet window, so BoundingBox and
            // PixelRatio describe the central area while Dataset still covers the fourfold panning
            // area.
            GeoImageModel.ComputeBbox(!isPanning);
            Debug.Log("NotifyProjectStateChanged");
        }
    }

    /// <summary>
    /// Returns null when no source is open or every attempt fails; otherwise returns the translated
    /// GeoTIFF held in GDAL's in-memory file system, which the caller then owns.
    /// </summary>
    private Dataset LoadGeoPortalWmsData(IProgress<double> progressReporter = null)
    {
        var totalStopwatch = Stopwatch.StartNew();
        if (GeoPortalDatasetSource == null)
        {
            Debug.LogError("Geo Portal Dataset Source is null");
            return null;
        }

        // Only ApplicationException, the way the GDAL bindings surface errors here, is retried.
        // Four retries allow at most five translate attempts, each retry preceded by a wait of
        // Random.Next(1, 5) whole seconds, that is 1 to 4.
        var retryPolicy = Policy.Handle<ApplicationException>()
            .WaitAndRetry(4, // Retry 4 times
                attempt => TimeSpan.FromSeconds(new System.Random().Next(1, 5)), // Random delay between 1 and 5 seconds
                (exception, timeSpan, retryCount, context) =>
                {
                    var message = exception.Message;
                    // GDAL messages can span several lines; only the first line is logged per
                    // retry.
                    var nlIndex = message.IndexOf('\n');
                    if (nlIndex != -1) message = message.Substring(0, nlIndex);
                    Debug.Log(
                        $"Retry {retryCount} encountered an error: {message}. Waiting {timeSpan} before next retry.");
                }
            );

        // Replaces GDAL's default error output with just the numeric error code.
        void CustomErrorHandler(int eErrClass, int errNo, IntPtr userData)
        {
            Debug.LogError($"GDAL Error {errNo}"); // only print out the error code
        }

        Dataset result = null;
        try
        {
            var stopwatch = Stopwatch.StartNew();
            // call in a wrapper to catch ApplicationException
            Gdal.SetErrorHandler(CustomErrorHandler, null);
            // Execute sleeps the current thread between attempts, which is why callers run this
            // method through Task.Run.
            result = retryPolicy.Execute(() => Gdal.wrapper_GDALTranslate(
                "/vsimem/in_memory_output.tiff",
                GeoPortalDatasetSource,
                new GDALTranslateOptions(_gdalTranslateOptions),
                GenerateProgressFunc(progressReporter),
                null));
            Gdal.SetErrorHandler(null, null);

            stopwatch.Stop();
            Debug.Log($"GDAL - Translate: {stopwatch.ElapsedMilliseconds}ms");
        }
        catch (ApplicationException e)
        {
            Debug.LogError("Failed to load Geo Portal data after retries: " + e.Message);
            return null;
        }

        // A null result returned without an exception ends here, before FlushCache.
        if (result == null) return null;

        // Writes pending raster blocks into the in-memory file before the dataset is handed back.
        result.FlushCache();
        totalStopwatch.Stop();
        Debug.Log(
            $"Geo Portal data downloaded in: {totalStopwatch.ElapsedMilliseconds:F4}ms");

        return result;
    }

    /// <summary>
    /// Writes the dataset as a JPEG at quality 90 to outputPath; failures are logged and not
    /// rethrown.
    /// </summary>
    private void ExportDatasetToJpeg(Dataset dataset, string outputPath)
    {
        try
        {
            // Create GDALTranslateOptions for JPG export
            GDALTranslateOptions translateOptions = new GDALTranslateOptions(new[]
            {
                "-of", "JPEG", // Output format JPEG
                "-co", "QUALITY=90" // Compression quality, adjust if necessary
            });

            // Convert Dataset to JPG
            using (Dataset jpgDataset = Gdal.wrapper_GDALTranslate(outputPath, dataset, translateOptions,
                       null,
                       null))
            {
                // The using block closes the JPEG dataset after FlushCache, finishing the file on
                // disk.
                if (jpgDataset == null)
                {
                    Debug.LogError("Failed to create JPEG dataset");
                    return;
                }

                // Flush to disk
                jpgDataset.FlushCache();
            }

            Debug.Log("Dataset exported to JPEG: " + outputPath);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error exporting dataset to JPEG: " + ex.Message);
        }
    }

    /// <summary>
    /// GDAL passes complete as a fraction from 0 to 1: 0.25 is logged as 25% and forwarded
    /// unchanged to progressReporter. Returning 1 tells GDAL to continue, whereas 0 would abort.
    /// </summary>
    private Gdal.GDALProgressFuncDelegate GenerateProgressFunc(IProgress<double> progressReporter = null)
    {
        return (complete, message, data) =>
        {
            Debug.Log($"Processing ... {complete * 100:F0}% Completed.");
            progressReporter?.Report(complete);
            return 1;
        };
    }

    /// <summary>
    /// Each resource is released in its own try, so an exception from one does not stop the others,
    /// and references are cleared so a second call does nothing. The model goes last; its Dataset
    /// can be the same object as ResultDataset after GetGeoImagesAsync.
    /// </summary>
    public void Dispose()
    {
        // Dispose Result Dataset
        try
        {
            if (ResultDataset != null)
            {
                Debug.Log("Dispose Geo Memory: ResultDataset");
                ResultDataset.Dispose();
                ResultDataset = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception during disposing ResultDataset: " + e.Message);
        }

        // Dispose Source Dataset
        try
        {
            if (GeoPortalDatasetSource != null)
            {
                Debug.Log("Dispose Geo Memory: GeoPortalDatasetSource");
                GeoPortalDatasetSource.Dispose();
                GeoPortalDatasetSource = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception during disposing GeoPortalDatasetSource: " + e.Message);
        }

        // Dispose ImageModel
        try
        {
            if (GeoImageModel != null)
            {
                Debug.Log("Dispose Geo Memory: GeoImageModel");
                GeoImageModel.Dispose();
                GeoImageModel = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception during disposing GeoImageModel: " + e.Message);
        }
    }

    /// <summary>
    /// Map type 2 selects the orthophoto service; any other value selects the cadastre service,
    /// whose URL puts currentPostalCode in the path. Every failure returns early and leaves _wmsXml
    /// and its key untouched.
    /// </summary>
    public void GetCadastreXml(int currentGeoMapType, string currentPostalCode = "",
        IProgress<double> progressReporter = null)
    {
        string inputString;
        if (currentGeoMapType == 2)
        {
            // WMS GeoPlataform
            inputString =
                $"WMS:{RentaRa.Managers.AppSettingsLoader.GetAppSetting("Geo.OrthophotoWmsUrl") ?? "https://data.geopf.fr/wms-r"}?SERVICE=WMS&VERSION=1.3.0&REQUEST=GetCapabilities&LAYERS=HR.ORTHOIMAGERY.ORTHOPHOTOS&CRS=EPSG:3857";
        }
        else
        {
            // WMS Cadastre
            var layers = string.Join(",", CadastreLayerList);
            // Both requests ask for GetCapabilities in EPSG:3857; when GetAppSetting returns null,
            // the literal base URL is used.
            inputString =
                $"WMS:{RentaRa.Managers.AppSettingsLoader.GetAppSetting("Geo.CadastreWmsUrl") ?? "https://inspire.cadastre.gouv.fr/scpc"}/{currentPostalCode}.wms?service=wms&version=1.3&request=GetCapabilities&Layers={layers}&CRS=EPSG:3857";
        }

        // Gdal Translate Options
        var gdalTranslateOptions = new GDALTranslateOptions(new[] { "-of", "WMS" });

        // Open Gdal Dataset
        var dataset = Gdal.Open(inputString, Access.GA_ReadOnly);
        // A null dataset is treated as a failed request, and nothing is stored.
        if (dataset == null)
        {
            Debug.LogError("Failed to open WMS URL.");
            return;
        }

        // Create temporary GDALTranslate file
        var tempFilePath = Path.GetTempFileName();
        // Translating to the WMS format writes a GDAL WMS service description XML, not pixels,
        // into the temp file; that XML is what later opens the raster source.
        try
        {
            // Translate to temporary GDALTranslate file
            var translateDest =
                Gdal.wrapper_GDALTranslate(tempFilePath, dataset, gdalTranslateOptions, null, null);
            if (translateDest == null)
            {
                Debug.LogError("Failed to translate CADASTRE WMS URL.");
                return;
            }

            // Read and parse the generated XML
            var resultXmlString = File.ReadAllText(tempFilePath);
            Debug.Log("Downloaded GDAL XML");
            // Parsing and printing through XDocument reformats the text, and a second parse then
            // appends the cache and connection settings before the XML is stored.
            _wmsXml = XDocument.Parse(resultXmlString).ToString();

            _wmsXml = AddXmlConfig(XDocument.Parse(_wmsXml)).ToString();
            // Recording the type and postal code lets LoadGeoImagesAsync detect that the XML
            // belongs to a different request.
            _wmsGeoMapType = currentGeoMapType;
            _wmsPostalCode = currentPostalCode;
            translateDest.Dispose();
        }
        finally
        {
            // The finally closes the capabilities dataset and deletes the file that
            // Path.GetTempFileName created, even after an early return.
            dataset.Dispose();

            // Remove the temporary file if it exists
            if (File.Exists(tempFilePath))
            {
                File.Delete(tempFilePath);
            }
        }
    }

    /// <summary>
    /// Appends GDAL WMS driver options to the root: a two-level on-disk tile cache, up to 8
    /// connections with a 60-second timeout, and blank blocks for tiles answered with HTTP 204 or
    /// 400 or a server exception. A document with no root comes back unchanged.
    /// </summary>
    private static XDocument AddXmlConfig(XDocument xmlContent)
    {
        var cacheElement = new XElement("Cache",
            new XElement("Depth", "2"),
            new XElement("Type", "file"),
            new XElement("Expire", "7200"), // 2 hours
            new XElement("CleanTimeout", "600") // 10 minutes
        );
        xmlContent.Root?.Add(cacheElement);
        xmlContent.Root?.Add(
            new XElement("MaxConnections", 8),
            new XElement("Timeout", 60),
            new XElement("AdviseRead", true),
            new XElement("VerifyAdviseRead", true),
            new XElement("ZeroBlockHttpCodes", "204,400"),
            new XElement("ZeroBlockOnServerException", true)
        );
        return xmlContent;
    }

    /// <summary>
    /// Reads geoModel["BoundingBox"] as built by GeoImageModel.ComputeBBox, so a null model from an
    /// empty centre throws here. Output is fixed at 2048 × 2048 pixels regardless of the paper
    /// size.
    /// </summary>
    public async Task<Texture2D> LoadGeoImagesAsync(bool isPanning, Dictionary<string, List<double>> geoModel,
        int geoMapType, string postalCode, IProgress<double> progressReporter)
    {
        _gdalTranslateOptions = new[]
        {
            "-strict",
            "-q",
            "-projwin", geoModel["BoundingBox"][0].ToString(CultureInfo.InvariantCulture), // upper left corner x,
            geoModel["BoundingBox"][1].ToString(CultureInfo.InvariantCulture), // upper left corner y,
            geoModel["BoundingBox"][2].ToString(CultureInfo.InvariantCulture), // lower right corner x,
            geoModel["BoundingBox"][3].ToString(CultureInfo.InvariantCulture), // lower right corner y
            "-projwin_srs", "EPSG:4326",
            "-outsize", "2048", "2048",
            "-of", "GTiff",
            "-co", "NUM_THREADS=4",
            "-r", "BILINEAR"
        };

        // init settings
        if (!InitSettings()) return null;

        // Get Geoplateform XML
        if (!string.IsNullOrEmpty(_wmsXml) && (_wmsGeoMapType != geoMapType || _wmsPostalCode != postalCode))
        {
            // The stored XML belongs to another map type or postal code, so both it and the source
            // opened from it are dropped and rebuilt below.
            _wmsXml = null;
            GeoPortalDatasetSource?.Dispose();
            GeoPortalDatasetSource = null;
        }
        // Fetches the XML only when none is kept and opens the source only when none is open, so
        // repeated calls with the same type and postal code reuse both.
        if (string.IsNullOrEmpty(_wmsXml)) GetCadastreXml(geoMapType, postalCode);
        if (GeoPortalDatasetSource == null)
            if (!OpenGeoPortalDatasetSource())
                return null;

        Debug.Log("GDAL - Translate: " + string.Join(" ", _gdalTranslateOptions));

        // This local shadows the ResultDataset property, so neither the property nor Dispose sees
        // it; the using block disposes it once its pixels are copied into the texture.
        var ResultDataset = await Task.Run(() => LoadGeoPortalWmsData(progressReporter));
        if (ResultDataset == null) return null;

        using (ResultDataset) return CreateTextureFromDataset(ResultDataset);
    }

    /// <summary>
    /// Needs at least three bands, read as red, green and blue bytes; further bands are ignored and
    /// alpha is fixed at 1. Each band buffer holds width × height bytes, 4,194,304 for a 2048 ×
    /// 2048 image.
    /// </summary>
    public Texture2D CreateTextureFromDataset(Dataset dataset)
    {
        Debug.Log("creating texture");
        if (dataset.RasterCount < 3)
            throw new Exception("The provided dataset does not have the necessary number of bands for RGBA display.");

        int width = dataset.RasterXSize;
        int height = dataset.RasterYSize;
        int bands = dataset.RasterCount;

        Band bandRed = dataset.GetRasterBand(1);
        Band bandGreen = dataset.GetRasterBand(2);
        Band bandBlue = dataset.GetRasterBand(3);

        byte[] bufferRed = new byte[width * height];
        byte[] bufferGreen = new byte[width * height];
        byte[] bufferBlue = new byte[width * height];

        // Pixel and line spacing of 0 make GDAL pack rows tightly, so index i is column i % width
        // of row i / width.
        bandRed.ReadRaster(0, 0, width, height, bufferRed, width, height, 0, 0);
        bandGreen.ReadRaster(0, 0, width, height, bufferGreen, width, height, 0, 0);
        bandBlue.ReadRaster(0, 0, width, height, bufferBlue, width, height, 0, 0);

        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        Color[] colors = new Color[width * height];

        // Dividing by 255 maps bytes 0–255 onto Unity's 0–1 colour range; 128 becomes about 0.502.
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = new Color(
                bufferRed[i] / 255.0f,
                bufferGreen[i] / 255.0f,
                bufferBlue[i] / 255.0f,
                1f
            );
        }

        texture.SetPixels(colors);
        // Uploads the pixel array to the GPU; until then the texture renders without the new
        // colours.
        texture.Apply();

        return texture;
    }
}
