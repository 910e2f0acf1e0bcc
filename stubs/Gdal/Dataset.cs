// Stand-in for OSGeo.GDAL (Dataset, Band): only the members the project calls.
using System;
using System.IO;

namespace OSGeo.GDAL
{
    // Either a WMS service (its size is the service's data window) or a raster held in memory,
    // one byte array per band, rows top down.
    public class Dataset : IDisposable
    {
        internal readonly WmsService Wms;
        byte[][] bands;
        readonly int width, height;

        internal Dataset(WmsService wms)
        {
            Wms = wms;
            width = wms.SizeX;
            height = wms.SizeY;
            bands = new byte[wms.BandsCount][];
        }

        Dataset(byte[][] bands, int width, int height)
        {
            this.bands = bands;
            this.width = width;
            this.height = height;
        }

        // Splits interleaved RGBA pixels into the first bandCount bands (R, G, B, A).
        internal static Dataset FromRgba(byte[] rgba, int width, int height, int bandCount)
        {
            var bands = new byte[bandCount][];
            for (int b = 0; b < bandCount; b++)
            {
                var band = bands[b] = new byte[width * height];
                for (int i = 0; i < band.Length; i++) band[i] = rgba[i * 4 + b];
            }
            return new Dataset(bands, width, height);
        }

        internal Dataset Copy() => new Dataset((byte[][])Bands.Clone(), width, height);

        byte[][] Bands => bands ?? throw new ObjectDisposedException(nameof(Dataset));

        public int RasterXSize => width;
        public int RasterYSize => height;
        public int RasterCount => Bands.Length;

        public Band GetRasterBand(int nBand)
        {
            if (nBand < 1 || nBand > Bands.Length)
                throw Gdal.Error(Gdal.CPLE_IllegalArg, $"Illegal band #{nBand}");
            return new Band(this, nBand - 1);
        }

        internal byte[] Pixels(int band)
        {
            if (Wms != null)
                throw Gdal.Error(Gdal.CPLE_NotSupported, "The stand-in reads a WMS service only through Translate (-projwin, -outsize).");
            return Bands[band];
        }

        // The raster as a JPEG (grey or RGB) or PNG (grey, RGB or RGBA) file's bytes.
        internal byte[] Encode(bool png, int quality)
        {
            var b = Bands;
            int n = png ? Math.Min(b.Length, 4) : (b.Length >= 3 ? 3 : 1);
            if (n == 2) n = 1;
            var data = new byte[width * height * n];
            for (int i = 0; i < width * height; i++)
                for (int c = 0; c < n; c++) data[i * n + c] = b[c][i];
            var components = n == 1 ? StbImageWriteSharp.ColorComponents.Grey
                : n == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
            using (var ms = new MemoryStream())
            {
                var writer = new StbImageWriteSharp.ImageWriter();
                if (png) writer.WritePng(data, width, height, components, ms);
                else writer.WriteJpg(data, width, height, components, ms, quality);
                return ms.ToArray();
            }
        }

        public void FlushCache() { }

        public void Dispose() { bands = null; }
    }

    public class Band
    {
        readonly Dataset dataset;
        readonly int index;

        internal Band(Dataset dataset, int index)
        {
            this.dataset = dataset;
            this.index = index;
        }

        // Reads the window (xOff, yOff, xSize, ySize) into buffer at bufXSize x bufYSize (nearest pixel
        // when the sizes differ); pixelSpace and lineSpace 0 mean packed bytes.
        public CPLErr ReadRaster(int xOff, int yOff, int xSize, int ySize, byte[] buffer, int buf_xSize, int buf_ySize,
            int pixelSpace, int lineSpace)
        {
            byte[] pixels = dataset.Pixels(index);
            int w = dataset.RasterXSize, h = dataset.RasterYSize;
            if (xOff < 0 || yOff < 0 || xSize <= 0 || ySize <= 0 || xOff + xSize > w || yOff + ySize > h)
                throw Gdal.Error(Gdal.CPLE_IllegalArg, $"Access window out of range: {xOff},{yOff} {xSize}x{ySize} in {w}x{h}.");
            if (pixelSpace == 0) pixelSpace = 1;
            if (lineSpace == 0) lineSpace = buf_xSize * pixelSpace;
            for (int y = 0; y < buf_ySize; y++)
            {
                int sy = yOff + (int)((y + 0.5) * ySize / buf_ySize);
                for (int x = 0; x < buf_xSize; x++)
                {
                    int sx = xOff + (int)((x + 0.5) * xSize / buf_xSize);
                    buffer[y * lineSpace + x * pixelSpace] = pixels[sy * w + sx];
                }
            }
            return CPLErr.CE_None;
        }
    }
}
