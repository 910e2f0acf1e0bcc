// Stand-in for the geolocation services: the Géoplateforme geocoding search (municipalities by postal
// code, parcels by commune, section and number) answering from Data/geo/*.json, and the WMS GetMap of
// the orthophoto (/wms-r) and of the cadastre (/scpc/<citycode>.wms): a generated PNG of the asked size
// drawn from the asked window. Each GetMap asked is kept in WmsRequests, as a server's access log.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace Server
{
    public static partial class Services
    {
        /// <summary>The path and query of each WMS request received, oldest first.</summary>
        public static readonly ConcurrentQueue<string> WmsRequests = new ConcurrentQueue<string>();

        const string NoFeatures = "{\"type\":\"FeatureCollection\",\"features\":[]}";

        /// <summary>/geocodage/search?q=POSTCODE&amp;type=municipality, or index=parcel with the parcel's codes:
        /// Data/geo/municipality_POSTCODE.json, Data/geo/parcel_DEPT+COMMUNE_SECTION_NUMBER.json, else no features.</summary>
        [Route("/geocodage/search")]
        static void GeoSearch(HttpListenerContext context)
        {
            var q = context.Request.QueryString;
            string name = q["index"] == "parcel"
                ? $"parcel_{q["departmentcode"]}{q["municipalitycode"]}_{q["section"]}_{q["number"]}.json"
                : $"municipality_{q["q"]}.json";
            string path = Path.Combine(DataFolder, "geo", Path.GetFileName(name));
            Reply(context, 200, "application/json", File.Exists(path) ? File.ReadAllText(path) : NoFeatures);
        }

        [Route("/wms-r")]
        static void Orthophoto(HttpListenerContext context) => WmsGetMap(context, 40, 120, 50);

        [Route("/scpc/")]
        static void Cadastre(HttpListenerContext context) => WmsGetMap(context, 250, 245, 235);

        // A WIDTH x HEIGHT PNG of the layer's colour over the BBOX window (minX,minY,maxX,maxY, top row at maxY),
        // with a dark grid line on every multiple of GridStep in the window's units (100 m in EPSG:3857).
        const double GridStep = 100;

        static void WmsGetMap(HttpListenerContext context, byte r, byte g, byte b)
        {
            WmsRequests.Enqueue(context.Request.Url.PathAndQuery);
            var q = context.Request.QueryString;
            var box = (q["BBOX"] ?? "").Split(',');
            var w = new double[4];
            if (!"GetMap".Equals(q["REQUEST"], StringComparison.OrdinalIgnoreCase)
                || !int.TryParse(q["WIDTH"], out int width) || !int.TryParse(q["HEIGHT"], out int height) || width <= 0 || height <= 0
                || box.Length != 4 || !Array.TrueForAll(new[] { 0, 1, 2, 3 }, i => double.TryParse(box[i], NumberStyles.Float, CultureInfo.InvariantCulture, out w[i])))
            {
                Reply(context, 400, "text/plain", "GetMap with BBOX, WIDTH and HEIGHT expected");
                return;
            }
            double dx = (w[2] - w[0]) / width, dy = (w[3] - w[1]) / height;
            bool Crosses(double from, double to) => Math.Floor(from / GridStep) != Math.Floor(to / GridStep);
            var raw = new byte[(width * 3 + 1) * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = y * (width * 3 + 1) + 1 + x * 3;
                    bool line = Crosses(w[0] + x * dx, w[0] + (x + 1) * dx) || Crosses(w[3] - y * dy, w[3] - (y + 1) * dy);
                    raw[i] = line ? (byte)30 : r; raw[i + 1] = line ? (byte)30 : g; raw[i + 2] = line ? (byte)30 : b;
                }
            Reply(context, 200, "image/png", Png(width, height, raw));
        }

        // PNG of 8-bit RGB rows, each already led by its filter byte (0).
        static byte[] Png(int width, int height, byte[] rows)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height);
            header[8] = 8; header[9] = 2;
            Chunk(png, "IHDR", header);
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78); zlib.WriteByte(0x01);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Fastest, true)) deflate.Write(rows, 0, rows.Length);
            uint a = 1, s = 0;
            foreach (byte v in rows) { a = (a + v) % 65521; s = (s + a) % 65521; }
            var adler = new byte[4];
            BigEndian(adler, 0, (s << 16) | a);
            zlib.Write(adler, 0, 4);
            Chunk(png, "IDAT", zlib.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var bytes = new byte[12 + data.Length];
            BigEndian(bytes, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) bytes[4 + i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, bytes, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= bytes[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BigEndian(bytes, 8 + data.Length, ~crc);
            png.Write(bytes, 0, bytes.Length);
        }

        static void BigEndian(byte[] buffer, int offset, uint value)
        {
            for (int i = 0; i < 4; i++) buffer[offset + i] = (byte)(value >> (24 - 8 * i));
        }
    }
}
