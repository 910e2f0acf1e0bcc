// Stand-in for ExifLib: only the members the project calls; the EXIF fields are read with MetadataExtractor.
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Jpeg;

namespace ExifLib
{
    // What a JPEG's EXIF block says; Orientation is the EXIF value (1..8), 0 and Model null when absent.
    public class JpegInfo
    {
        public string FileName;
        public bool IsValid;
        public int Orientation;
        public string Model;
    }

    public static class ExifReader
    {
        // Reads the EXIF block of JPEG bytes; data that is not a JPEG gives an invalid, empty JpegInfo.
        public static JpegInfo ReadJpeg(byte[] fileData, string fileName)
        {
            var info = new JpegInfo { FileName = fileName };
            try
            {
                var directories = JpegMetadataReader.ReadMetadata(new MemoryStream(fileData));
                info.IsValid = true;
                var ifd0 = directories.OfType<ExifIfd0Directory>().FirstOrDefault();
                if (ifd0 != null)
                {
                    if (ifd0.TryGetInt32(ExifDirectoryBase.TagOrientation, out int orientation)) info.Orientation = orientation;
                    info.Model = ifd0.GetString(ExifDirectoryBase.TagModel)?.Trim();
                }
            }
            catch (ImageProcessingException) { }
            catch (IOException) { }
            return info;
        }
    }
}
