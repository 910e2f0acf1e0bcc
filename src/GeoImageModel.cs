/*
 * Turns a map centre and a scale into the geographic window covered by a fixed paper area, along
 * with the pixel size and degrees-per-pixel of the image that fills it. The paper size in
 * centimetres times the scale gives ground metres. Half of that distance is walked north, south,
 * east and west from the centre on the WGS84 ellipsoid, and the four end points give the latitude
 * and longitude bounds. ComputeBbox reads GeoCoordinatesCenter and GeoScale and stores BoundingBox
 * and PixelRatio, so both inputs must be set first. ComputeBBox does the same arithmetic from its
 * arguments and returns the result without changing the instance.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using GeographicLib;
using MaxRev.Gdal.Core;
using OSGeo.GDAL;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class GeoImageModel
    {
        private Dataset _dataset;
        private List<double> _boundingBox;
        private List<double> _geoCoordinatesCenter;
        private List<double> _pixelRatio;
        private int _geoScale;

        private const double DpiValue = 300.0;
        /// <summary>
        /// Centimetres-to-inches factor (1 / 2.54), so centimetres × 300 dpi × this gives pixels.
        /// </summary>
        private const double InchValue = 0.39370078740157477;

        /// <summary>
        /// Both the ground extent (through the scale) and the output pixel size (through 300 dpi)
        /// derive from this paper area.
        /// </summary>
        private static readonly Dictionary<string, double> PdfOutputCadastreSizeCm = new()
            { { "X", 18.55 }, { "Y", 20.11 } };

        public Dictionary<string, int> ImageOutputSize { get; }

        public List<double> GeoCoordinatesCenter
        {
            get => _geoCoordinatesCenter;
            set => SetProperty(ref _geoCoordinatesCenter, value);
        }

        /// <summary>
        /// Plain assignment, with no validation or change notification.
        /// </summary>
        private void SetProperty<T>(ref T originalValue, T newValue)
        {
            originalValue = newValue;
        }

        public List<double> PixelRatio
        {
            get => _pixelRatio;
            private set => SetProperty(ref _pixelRatio, value);
        }

        public Dataset Dataset
        {
            get => _dataset;
            set => SetProperty(ref _dataset, value);
        }

        public List<double> BoundingBox
        {
            get => _boundingBox;
            private set => SetProperty(ref _boundingBox, value);
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator, so the strings stay valid GDAL
        /// arguments whatever the device locale.
        /// </summary>
        public List<string> BoundingBoxToString => BoundingBox.Select(box =>
            box.ToString(CultureInfo.InvariantCulture))
            .ToList();

        public int GeoScale
        {
            get => _geoScale;
            set => SetProperty(ref _geoScale, value);
        }

        public void Dispose()
        {
            Dataset?.Dispose();
        }

        /// <summary>
        /// Reads GeoCoordinatesCenter as [longitude, latitude], so the list needs at least two
        /// elements; the empty list set by the constructor makes the indexer throw.
        /// </summary>
        public void ComputeBbox(bool isPanning)
        {
            var geoCenterLon = GeoCoordinatesCenter[0];
            var geoCenterLat = GeoCoordinatesCenter[1];

            double geoCadastreX;
            double geoCadastreY;

            // Dividing by 100 turns paper centimetres times scale into ground metres: at scale
            // 1000, X is 18.55 × 1000 / 100 = 185.5 m, and panning widens it fourfold to 742 m.
            if (isPanning)
            {
                geoCadastreX = PdfOutputCadastreSizeCm["X"] * GeoScale / 100.0 * 4;
                geoCadastreY = PdfOutputCadastreSizeCm["Y"] * GeoScale / 100.0 * 4;
            }
            else
            {
                geoCadastreX = PdfOutputCadastreSizeCm["X"] * GeoScale / 100.0;
                geoCadastreY = PdfOutputCadastreSizeCm["Y"] * GeoScale / 100.0;
            }

            var radiusX = geoCadastreX / 2.0;
            var radiusY = geoCadastreY / 2.0;

            // Direct takes latitude, longitude, azimuth in degrees and distance in metres, and
            // returns the end point; north and south give the latitude bounds, east and west the
            // longitude bounds.
            var geod = Geodesic.WGS84;
            var latInitialN = geod.Direct(geoCenterLat, geoCenterLon, 0, radiusY, GeodesicFlags.All);
            var latInitialS = geod.Direct(geoCenterLat, geoCenterLon, 180, radiusY, GeodesicFlags.All);
            var lonInitialE = geod.Direct(geoCenterLat, geoCenterLon, 90, radiusX, GeodesicFlags.All);
            var lonInitialW = geod.Direct(geoCenterLat, geoCenterLon, 270, radiusX, GeodesicFlags.All);

            var minLat = latInitialS.Latitude;
            var maxLat = latInitialN.Latitude;
            var minLon = lonInitialW.Longitude;
            var maxLon = lonInitialE.Longitude;

            // Degrees of longitude and latitude covered by one output pixel, spreading the extent
            // over ImageOutputSize pixels.
            var incrementX = (maxLon - minLon) / ImageOutputSize["X"];
            var incrementY = (maxLat - minLat) / ImageOutputSize["Y"];
            PixelRatio = new List<double> { incrementX, incrementY };
            // The order matches GDAL's -projwin arguments (upper-left x, upper-left y, lower-right
            // x, lower-right y), which the service passes through unchanged.
            BoundingBox = new List<double>
            {
                minLon, // upper left corner x,
                maxLat, // upper left corner y,
                maxLon, // lower right corner x,
                minLat // lower right corner y
            };
        }

        // compute Geo pixel ratio
        public Dictionary<string, List<double>> ComputeBBox(bool isPanning, double geoScale, double[] geoCenter)
        {
            // An empty centre yields null; a single-element array still throws on the latitude
            // index.
            if (geoCenter.Count() == 0)
            {
                return null;
            }

            var geoCenterLon = geoCenter[0];
            var geoCenterLat = geoCenter[1];

            double geoCadastreX;
            double geoCadastreY;

            if (isPanning)
            {
                geoCadastreX = PdfOutputCadastreSizeCm["X"] * geoScale / 100.0 * 4;
                geoCadastreY = PdfOutputCadastreSizeCm["Y"] * geoScale / 100.0 * 4;
            }
            else
            {
                geoCadastreX = PdfOutputCadastreSizeCm["X"] * geoScale / 100.0;
                geoCadastreY = PdfOutputCadastreSizeCm["Y"] * geoScale / 100.0;
            }

            var radiusX = geoCadastreX / 2.0;
            var radiusY = geoCadastreY / 2.0;

            var geod = Geodesic.WGS84;
            var latInitialN = geod.Direct(geoCenterLat, geoCenterLon, 0, radiusY, GeodesicFlags.All);
            var latInitialS = geod.Direct(geoCenterLat, geoCenterLon, 180, radiusY, GeodesicFlags.All);
            var lonInitialE = geod.Direct(geoCenterLat, geoCenterLon, 90, radiusX, GeodesicFlags.All);
            var lonInitialW = geod.Direct(geoCenterLat, geoCenterLon, 270, radiusX, GeodesicFlags.All);

            var minLat = latInitialS.Latitude;
            var maxLat = latInitialN.Latitude;
            var minLon = lonInitialW.Longitude;
            var maxLon = lonInitialE.Longitude;

            var incrementX = (maxLon - minLon) / ImageOutputSize["X"];
            var incrementY = (maxLat - minLat) / ImageOutputSize["Y"];
            var pixelRatio = new List<double> { incrementX, incrementY };
            var boundingBox = new List<double>
            {
                minLon, // upper left corner x,
                maxLat, // upper left corner y,
                maxLon, // lower right corner x,
                minLat // lower right corner y
            };
            // Callers read these keys by name; the service reads "BoundingBox".
            var result = new Dictionary<string, List<double>> { { "PixelRatio", pixelRatio }, { "BoundingBox", boundingBox } };
            return result;
        }

        public GeoImageModel()
        {
            _boundingBox = new List<double>();
            _geoCoordinatesCenter = new List<double>();
            _pixelRatio = new List<double>();
            // 18.55 cm × 300 / 2.54 ≈ 2190.9, rounded to 2191 pixels; 20.11 cm gives ≈ 2375.2,
            // rounded to 2375.
            ImageOutputSize = new Dictionary<string, int>
            {
                { "X", (int)Math.Round(PdfOutputCadastreSizeCm["X"] * DpiValue * InchValue) },
                { "Y", (int)Math.Round(PdfOutputCadastreSizeCm["Y"] * DpiValue * InchValue) }
            };
        }
    }
