/*
 * Wraps a parcel feature so that a view can select it, and computes the parcel's surface area from
 * its truegeometry. IsSelected raises PropertyChanged only when its value really changes. Area
 * reads the geometry type and parses the JSON coordinates either as several polygons, whose areas
 * are summed, or as one polygon. CalculateArea treats the first ring as the outer shell and any
 * later rings as holes. It projects every point from WGS84 longitude/latitude into one UTM zone
 * and returns the shell area minus the hole areas, in the projection's square metres.
 */
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

public sealed class ParcelModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Returning early on an unchanged value keeps listeners from hearing repeated
            // assignments.
            if (_isSelected == value) return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public double Area
    {
        // Area is recomputed on every read. A MultiPolygon token is read as polygons, each a list
        // of rings of [x, y] points, and the per-polygon areas are added up. Any other type is
        // read as the rings of one polygon, and a null token on that path gives 0.
        get => Parcel.properties.truegeometry.type == "MultiPolygon"
            ? Parcel.properties.truegeometry.coordinates.ToObject<List<List<List<List<double>>>>>().Sum(CalculateArea)
            : CalculateArea(Parcel.properties.truegeometry.coordinates?.ToObject<List<List<List<double>>>>());
    }

    public override string ToString()
    {
        return Parcel.properties.id ;
    }

    public ParcelFeature Parcel { get; set; } = new ParcelFeature();

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Assigns the field and raises PropertyChanged only when the new value differs by default
    /// equality, and returns whether it changed.
    /// </summary>
    private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Each point is read as x = point[0] and y = point[1] in WGS84 degrees.
    /// </summary>
    private double CalculateArea(List<List<List<double>>> coordinatesInput)
    {
        if (coordinatesInput == null) return 0;

        List<Coordinate> coord = new List<Coordinate>();
        List<List<Coordinate>> holes = new List<List<Coordinate>>();

        foreach (var data in coordinatesInput)
        {
            List<Coordinate> ring = data.Select(point => new Coordinate(point[0], point[1])).ToList();
            // The first ring that adds points becomes the shell, so an empty first ring lets the
            // next ring take that role.
            if (coord.Count == 0)
            {
                coord.AddRange(ring);
            }
            else
            {
                // An open ring is closed by repeating its first point, because NetTopologySuite
                // polygon rings must start and end on the same coordinate.
                if (!ring[0].Equals(ring[ring.Count - 1]))
                {
                    ring.Add(new Coordinate(ring[0].X, ring[0].Y));//loop
                }
                holes.Add(ring);
            }
        }

        if (!coord[0].Equals(coord[coord.Count - 1]))
        {
            coord.Add(new Coordinate(coord[0].X, coord[0].Y));//loop
        }

        // Determine UTM zone based on the first coordinate
        GeographicCoordinateSystem wgs84 = GeographicCoordinateSystem.WGS84;
        // UTM zones are 6 degrees wide, counted from -180. For example, x = 2.35 gives
        // floor(182.35 / 6) + 1 = 30 + 1 = 31. The whole parcel, holes included, is projected in
        // the zone of this one point.
        int utmZone = (int)Math.Floor((coord[0].X + 180) / 6) + 1;
        // A point on the equator (y = 0) counts as northern.
        bool isNorthernHemisphere = coord[0].Y >= 0;
        ProjectedCoordinateSystem utmProjection = ProjectedCoordinateSystem.WGS84_UTM(utmZone, isNorthernHemisphere);

        CoordinateTransformationFactory ctFactory = new CoordinateTransformationFactory();
        ICoordinateTransformation transformation = ctFactory.CreateFromCoordinateSystems(wgs84, utmProjection);

        Coordinate[] utmCoordinates = new Coordinate[coord.Count];
        for (int i = 0; i < coord.Count; i++)
        {
            double[] wgs84Coord = new double[] { coord[i].X, coord[i].Y };
            double[] utmCoord = transformation.MathTransform.Transform(wgs84Coord);
            utmCoordinates[i] = new Coordinate(utmCoord[0], utmCoord[1]);
        }

        GeometryFactory geometryFactory = new GeometryFactory();

        double holeArea = 0;
        foreach (var hole in holes)
        {
            Coordinate[] utmHole = hole.Select(c =>
            {
                double[] utmCoord = transformation.MathTransform.Transform(new double[] { c.X, c.Y });
                return new Coordinate(utmCoord[0], utmCoord[1]);
            }).ToArray();
            // Each hole becomes its own polygon, and its absolute area is collected for
            // subtraction.
            holeArea += Math.Abs(geometryFactory.CreatePolygon(utmHole).Area);
        }

        // The shell is built without holes, so their area is subtracted here. For example, a 100
        // m² shell with one 20 m² hole yields 80.
        return Math.Abs(geometryFactory.CreatePolygon(utmCoordinates).Area) - holeArea;
    }
}
