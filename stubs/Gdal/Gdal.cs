// Stand-in for OSGeo.GDAL and MaxRev.Gdal.Core: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MaxRev.Gdal.Core
{
    public static class GdalBase
    {
        // Nothing native to set up: registers the (only) WMS and image drivers.
        public static void ConfigureAll() => OSGeo.GDAL.Gdal.AllRegister();
    }
}

namespace OSGeo.GDAL
{
    public enum Access { GA_ReadOnly = 0, GA_Update = 1 }

    public enum CPLErr { CE_None = 0, CE_Failure = 3 }

    // The arguments of a gdal_translate command line.
    public class GDALTranslateOptions
    {
        internal readonly string[] Args;
        public GDALTranslateOptions(string[] options) { Args = options ?? new string[0]; }
    }

    // Opens WMS services (a "WMS:" url or a GDAL_WMS service description) and, on Translate with a
    // projection window and an output size, fetches that GetMap image over HTTP and holds its bands.
    // Outputs: the service description (-of WMS), in-memory rasters (/vsimem/), JPEG and PNG files.
    public static class Gdal
    {
        public delegate int GDALProgressFuncDelegate(double complete, IntPtr message, IntPtr data);
        public delegate void GDALErrorHandlerDelegate(int eErrClass, int errNo, IntPtr message);

        internal const int CPLE_AppDefined = 1, CPLE_OpenFailed = 4, CPLE_IllegalArg = 5, CPLE_NotSupported = 6, CPLE_HttpResponse = 11;

        internal static readonly Dictionary<string, string> ConfigOptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static long cacheMax;
        static GDALErrorHandlerDelegate errorHandler;
        static bool registered;

        public static void SetConfigOption(string key, string value)
        {
            lock (ConfigOptions)
            {
                if (value == null) ConfigOptions.Remove(key);
                else ConfigOptions[key] = value;
            }
        }

        internal static string GetConfigOption(string key, string defaultValue)
        {
            lock (ConfigOptions) return ConfigOptions.TryGetValue(key, out var v) ? v : defaultValue;
        }

        /// <summary>
        /// The value is only stored and nothing reads it, whereas in GDAL it sets the size of the
        /// raster block cache.
        /// </summary>
        public static void SetCacheMax(int bytes) { cacheMax = bytes; }

        public static void AllRegister() { registered = true; }

        /// <summary>
        /// Returns the same fixed text for any request, whereas GDAL answers a request such as
        /// "VERSION_NUM" with its version.
        /// </summary>
        public static string VersionInfo(string request) => "GDAL stand-in (WMS over HTTP, JPEG/PNG)";

        public static void SetErrorHandler(GDALErrorHandlerDelegate handler, string userData) { errorHandler = handler; }

        // Reports the error to the handler set, then throws it as GDAL's bindings do.
        internal static ApplicationException Error(int errNo, string message)
        {
            // The handler gets a zero message pointer, so it cannot read the text, whereas GDAL
            // passes the message string.
            errorHandler?.Invoke((int)CPLErr.CE_Failure, errNo, IntPtr.Zero);
            return new ApplicationException(message);
        }

        /// <summary>
        /// eAccess is ignored and only WMS descriptions open here, whereas GDAL also opens files
        /// and the names its other drivers accept.
        /// </summary>
        public static Dataset Open(string utf8_path, Access eAccess)
        {
            string text = utf8_path?.Trim() ?? "";
            if (text.StartsWith("WMS:", StringComparison.OrdinalIgnoreCase))
                return new Dataset(WmsService.FromConnectionString(text.Substring(4)));
            if (text.StartsWith("<"))
                return new Dataset(WmsService.FromXml(text));
            throw Error(CPLE_OpenFailed, $"'{utf8_path}' not recognized as a supported dataset name.");
        }

        public static Dataset wrapper_GDALTranslate(string dest, Dataset dataset, GDALTranslateOptions options,
            GDALProgressFuncDelegate callback, string callback_data)
        {
            if (dataset == null) throw new ArgumentNullException(nameof(dataset));
            var args = ParseArgs(options?.Args ?? new string[0]);
            string format = args.TryGetValue("-of", out var of) ? of[0] : "GTiff";
            Progress(callback, 0);

            Dataset result;
            if (format.Equals("WMS", StringComparison.OrdinalIgnoreCase))
            {
                if (dataset.Wms == null) throw Error(CPLE_NotSupported, "The WMS driver only copies WMS services.");
                File.WriteAllText(dest, dataset.Wms.ToXml().ToString());
                result = new Dataset(dataset.Wms);
            }
            else
            {
                result = dataset.Wms != null ? FetchWindow(dataset.Wms, args) : CopyRaster(dataset, args);
                Write(result, dest, format, args);
            }

            Progress(callback, 1);
            return result;
        }

        static void Progress(GDALProgressFuncDelegate callback, double complete)
        {
            if (callback != null && callback(complete, IntPtr.Zero, IntPtr.Zero) == 0)
                throw Error(CPLE_AppDefined, "User terminated");
        }

        // "-name value..." pairs; -projwin takes 4 values, -outsize 2, the flags none; -co may repeat.
        static Dictionary<string, List<string>> ParseArgs(string[] argv)
        {
            var counts = new Dictionary<string, int> { { "-projwin", 4 }, { "-outsize", 2 }, { "-strict", 0 }, { "-q", 0 } };
            var result = new Dictionary<string, List<string>>();
            for (int i = 0; i < argv.Length; i++)
            {
                string name = argv[i];
                int n = counts.TryGetValue(name, out var c) ? c : 1;
                if (i + n >= argv.Length)
                    throw Error(CPLE_AppDefined, $"Option {name} needs {n} value(s).");
                if (!result.TryGetValue(name, out var values)) result[name] = values = new List<string>();
                for (int k = 1; k <= n; k++) values.Add(argv[i + k].Trim());
                i += n;
            }
            return result;
        }

        static double Number(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        static Dataset FetchWindow(WmsService wms, Dictionary<string, List<string>> args)
        {
            if (!args.TryGetValue("-projwin", out var win) || !args.TryGetValue("-outsize", out var size))
                throw Error(CPLE_NotSupported, "The stand-in reads a WMS service through -projwin and -outsize only.");
            string winSrs = args.TryGetValue("-projwin_srs", out var s) ? s[0] : wms.Crs;
            double ulx = Number(win[0]), uly = Number(win[1]), lrx = Number(win[2]), lry = Number(win[3]);
            wms.Transform(winSrs, ref ulx, ref uly);
            wms.Transform(winSrs, ref lrx, ref lry);
            int width = (int)Number(size[0]), height = (int)Number(size[1]);
            if (width <= 0 || height <= 0) throw Error(CPLE_AppDefined, "-outsize must be positive.");

            byte[] rgba;
            try
            {
                rgba = wms.GetMap(Math.Min(ulx, lrx), Math.Min(uly, lry), Math.Max(ulx, lrx), Math.Max(uly, lry), width, height);
            }
            catch (Exception e) when (!(e is ApplicationException))
            {
                throw Error(CPLE_HttpResponse, "WMS GetMap failed: " + (e.InnerException?.Message ?? e.Message));
            }
            return Dataset.FromRgba(rgba, width, height, wms.BandsCount);
        }

        static Dataset CopyRaster(Dataset source, Dictionary<string, List<string>> args)
        {
            if (args.ContainsKey("-projwin") || args.ContainsKey("-outsize") || args.ContainsKey("-srcwin"))
                throw Error(CPLE_NotSupported, "The stand-in copies a raster whole only.");
            return source.Copy();
        }

        // /vsimem/ outputs stay in memory; JPEG and PNG outputs are written to their file.
        static void Write(Dataset raster, string dest, string format, Dictionary<string, List<string>> args)
        {
            // Nothing is kept under the /vsimem/ path: the raster lives only in the returned
            // Dataset, and Open on that path throws, unlike GDAL's in-memory file system.
            if (dest.StartsWith("/vsimem/", StringComparison.Ordinal)) return;
            int quality = 75;
            if (args.TryGetValue("-co", out var creation))
                foreach (var co in creation)
                    if (co.StartsWith("QUALITY=", StringComparison.OrdinalIgnoreCase)) quality = (int)Number(co.Substring(8));
            byte[] bytes;
            if (format.Equals("JPEG", StringComparison.OrdinalIgnoreCase)) bytes = raster.Encode(false, quality);
            else if (format.Equals("PNG", StringComparison.OrdinalIgnoreCase)) bytes = raster.Encode(true, 0);
            else throw Error(CPLE_NotSupported, $"The stand-in writes {format} to /vsimem/ only (files: JPEG, PNG, WMS).");
            File.WriteAllBytes(dest, bytes);
        }
    }
}
