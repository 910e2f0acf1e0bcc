// Stand-in for OSGeo.GDAL (its WMS driver): the service description and the GetMap request over HTTP.
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace OSGeo.GDAL
{
    // A WMS service as GDAL's GDAL_WMS XML describes it: <Service name="WMS"> (Version, ServerUrl,
    // Layers, Styles, SRS/CRS, ImageFormat, Transparent, BBoxOrder), <DataWindow>, <BandsCount>, <Timeout>.
    internal class WmsService
    {
        static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        const double MercatorMax = 20037508.342789244;

        public string Version = "1.1.1", ServerUrl, Layers = "", Styles = "", Crs = "EPSG:4326",
            ImageFormat = "image/png", Transparent = "FALSE", BBoxOrder;
        public double UpperLeftX, UpperLeftY, LowerRightX, LowerRightY;
        public int SizeX, SizeY, BandsCount = 3, TimeoutSeconds;

        bool UsesCrs  // WMS 1.3 and later name the projection CRS, earlier ones SRS
        {
            get
            {
                var parts = Version.Split('.').Select(p => int.TryParse(p, out int v) ? v : 0).ToArray();
                return parts[0] > 1 || (parts[0] == 1 && parts.Length > 1 && parts[1] >= 3);
            }
        }

        // "https://host/path?SERVICE=WMS&VERSION=...&REQUEST=GetCapabilities&LAYERS=...&CRS=..."
        public static WmsService FromConnectionString(string url)
        {
            var wms = new WmsService();
            int q = url.IndexOf('?');
            var kept = new StringBuilder(q < 0 ? url + "?" : url.Substring(0, q + 1));
            if (q >= 0)
                foreach (var pair in url.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = (eq < 0 ? pair : pair.Substring(0, eq)).ToUpperInvariant();
                    string value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
                    switch (key)
                    {
                        case "SERVICE": case "REQUEST": break;
                        case "VERSION": wms.Version = value; break;
                        case "LAYERS": wms.Layers = value; break;
                        case "STYLES": wms.Styles = value; break;
                        case "CRS": case "SRS": wms.Crs = value; break;
                        case "FORMAT": wms.ImageFormat = value; break;
                        case "TRANSPARENT": wms.Transparent = value; break;
                        default: kept.Append(pair).Append('&'); break;
                    }
                }
            wms.ServerUrl = kept.ToString();
            if (Epsg(wms.Crs) == 3857)
            {
                wms.UpperLeftX = -MercatorMax; wms.UpperLeftY = MercatorMax;
                wms.LowerRightX = MercatorMax; wms.LowerRightY = -MercatorMax;
                wms.SizeX = wms.SizeY = 1 << 30;
            }
            else
            {
                wms.UpperLeftX = -180; wms.UpperLeftY = 90; wms.LowerRightX = 180; wms.LowerRightY = -90;
                wms.SizeX = 1 << 30; wms.SizeY = 1 << 29;
            }
            return wms;
        }

        public static WmsService FromXml(string xml)
        {
            XElement root;
            try { root = XDocument.Parse(xml).Root; }
            catch (Exception e) { throw Gdal.Error(Gdal.CPLE_OpenFailed, "Invalid GDAL_WMS description: " + e.Message); }
            var service = root?.Element("Service");
            if (root?.Name != "GDAL_WMS" || service == null || (string)service.Attribute("name") != "WMS")
                throw Gdal.Error(Gdal.CPLE_OpenFailed, "The stand-in opens GDAL_WMS descriptions of a WMS service only.");
            // Only the elements read below are used; others that GDAL's WMS driver honours, such
            // as Cache, BlockSizeX or UserAgent, are ignored here.
            var wms = new WmsService();
            string Text(XElement parent, string name, string fallback) => parent?.Element(name)?.Value.Trim() ?? fallback;
            double Num(XElement parent, string name) => double.Parse(Text(parent, name, "0"), CultureInfo.InvariantCulture);
            wms.Version = Text(service, "Version", wms.Version);
            wms.ServerUrl = Text(service, "ServerUrl", null) ?? throw Gdal.Error(Gdal.CPLE_OpenFailed, "GDAL_WMS: ServerUrl missing.");
            wms.Layers = Text(service, "Layers", "");
            wms.Styles = Text(service, "Styles", "");
            wms.Crs = Text(service, "CRS", null) ?? Text(service, "SRS", wms.Crs);
            wms.ImageFormat = Text(service, "ImageFormat", wms.ImageFormat);
            wms.Transparent = Text(service, "Transparent", wms.Transparent);
            wms.BBoxOrder = Text(service, "BBoxOrder", null);
            var window = root.Element("DataWindow");
            wms.UpperLeftX = Num(window, "UpperLeftX"); wms.UpperLeftY = Num(window, "UpperLeftY");
            wms.LowerRightX = Num(window, "LowerRightX"); wms.LowerRightY = Num(window, "LowerRightY");
            wms.SizeX = (int)Num(window, "SizeX"); wms.SizeY = (int)Num(window, "SizeY");
            wms.BandsCount = int.Parse(Text(root, "BandsCount", "3"), CultureInfo.InvariantCulture);
            wms.TimeoutSeconds = int.Parse(Text(root, "Timeout", "0"), CultureInfo.InvariantCulture);
            return wms;
        }

        public XDocument ToXml()
        {
            string F(double v) => v.ToString("R", CultureInfo.InvariantCulture);
            return new XDocument(new XElement("GDAL_WMS",
                new XElement("Service", new XAttribute("name", "WMS"),
                    new XElement("Version", Version),
                    new XElement("ServerUrl", ServerUrl),
                    new XElement("Layers", Layers),
                    new XElement(UsesCrs ? "CRS" : "SRS", Crs),
                    new XElement("ImageFormat", ImageFormat),
                    new XElement("Transparent", Transparent),
                    new XElement("BBoxOrder", BBoxOrder ?? DefaultBBoxOrder)),
                new XElement("DataWindow",
                    new XElement("UpperLeftX", F(UpperLeftX)), new XElement("UpperLeftY", F(UpperLeftY)),
                    new XElement("LowerRightX", F(LowerRightX)), new XElement("LowerRightY", F(LowerRightY)),
                    new XElement("SizeX", SizeX), new XElement("SizeY", SizeY)),
                new XElement("BandsCount", BandsCount)));
        }

        // WMS 1.3 gives EPSG:4326 boxes latitude first.
        string DefaultBBoxOrder => UsesCrs && Epsg(Crs) == 4326 ? "yxYX" : "xyXY";

        static int Epsg(string crs)
        {
            int colon = crs?.LastIndexOf(':') ?? -1;
            return colon >= 0 && int.TryParse(crs.Substring(colon + 1), out int code) ? code : 0;
        }

        // Moves a point given in srs (EPSG:4326 as longitude, latitude) into the service's projection.
        public void Transform(string srs, ref double x, ref double y)
        {
            // GDAL reprojects between any pair of systems its PROJ library knows, but this stub
            // converts only EPSG:4326 to EPSG:3857, with the spherical Mercator formula, and
            // throws for every other pair.
            int from = Epsg(srs), to = Epsg(Crs);
            if (from == to) return;
            if (from == 4326 && to == 3857)
            {
                x = x * MercatorMax / 180.0;
                y = Math.Log(Math.Tan((90.0 + y) * Math.PI / 360.0)) * MercatorMax / Math.PI;
                return;
            }
            throw Gdal.Error(Gdal.CPLE_NotSupported, $"The stand-in transforms EPSG:4326 to EPSG:3857 only, not {srs} to {Crs}.");
        }

        // Asks the server for the box at width x height; returns its pixels as RGBA, rows top down.
        public byte[] GetMap(double minX, double minY, double maxX, double maxY, int width, int height)
        {
            string F(double v) => v.ToString("R", CultureInfo.InvariantCulture);
            string order = BBoxOrder ?? DefaultBBoxOrder;
            string bbox = order == "yxYX" ? $"{F(minY)},{F(minX)},{F(maxY)},{F(maxX)}" : $"{F(minX)},{F(minY)},{F(maxX)},{F(maxY)}";
            string url = ServerUrl + (ServerUrl.EndsWith("?") || ServerUrl.EndsWith("&") ? "" : ServerUrl.Contains("?") ? "&" : "?")
                + "SERVICE=WMS&REQUEST=GetMap&VERSION=" + Uri.EscapeDataString(Version)
                + "&LAYERS=" + Uri.EscapeDataString(Layers) + "&STYLES=" + Uri.EscapeDataString(Styles)
                + (UsesCrs ? "&CRS=" : "&SRS=") + Uri.EscapeDataString(Crs) + "&BBOX=" + bbox
                + "&WIDTH=" + width + "&HEIGHT=" + height
                + "&FORMAT=" + Uri.EscapeDataString(ImageFormat) + "&TRANSPARENT=" + Transparent;

            int timeout = TimeoutSeconds > 0 ? TimeoutSeconds
                : int.TryParse(Gdal.GetConfigOption("GDAL_HTTP_TIMEOUT", "120"), out int t) ? t : 120;
            byte[] body;
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeout)))
            {
                string agent = Gdal.GetConfigOption("GDAL_HTTP_USERAGENT", null);
                if (agent != null) request.Headers.TryAddWithoutValidation("User-Agent", agent);
                using (var response = Http.SendAsync(request, cancel.Token).GetAwaiter().GetResult())
                {
                    body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                        throw Gdal.Error(Gdal.CPLE_HttpResponse, $"HTTP error code : {(int)response.StatusCode} for {url}");
                }
            }

            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(body, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception)
            {
                string text = Encoding.UTF8.GetString(body, 0, Math.Min(body.Length, 300));
                throw Gdal.Error(Gdal.CPLE_AppDefined, "WMS GetMap did not return an image: " + text);
            }
            if (image.Width == width && image.Height == height) return image.Data;

            var scaled = new byte[width * height * 4];  // nearest pixel when the server sent another size
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    Buffer.BlockCopy(image.Data, ((y * image.Height / height) * image.Width + x * image.Width / width) * 4,
                        scaled, (y * width + x) * 4, 4);
            return scaled;
        }
    }
}
