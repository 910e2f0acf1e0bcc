/*
 * Keeps every value of the project in static fields, so all screens share the same state through
 * paired static Set and Get methods without needing a reference to a DataContainer instance. When
 * Unity starts an instance, Start resets that state to defaults and creates the two-slot toggle
 * arrays that loading later fills in place, so an instance must have started before
 * FormatDataFromBinary runs. FormatDataToBinary writes every field in one fixed order with no
 * header or field tags. FormatDataFromBinary reads the fields back in exactly that order, so the
 * two methods must always change together. Vectors are stored as 12-byte arrays made by the
 * FormatVector3ToBytes helpers, and images and documents as an int length followed by their raw
 * bytes.
 */
using System.IO;
using UnityEngine;
using TMPro;

/// <summary>
/// Unity does not serialize static fields, so none of the state below is stored with the scene or
/// shown in the Inspector; it lives only in memory and in the binary file.
/// </summary>
[System.Serializable]
public class DataContainer : MonoBehaviour
{
    /// <summary>
    /// Position, rotation and size of an on-screen element, each held as a 12-byte array of three
    /// floats in the FormatVector3ToBytes layout. The reader always takes exactly 12 bytes for
    /// each, so an array of any other length here shifts every later value in the file.
    /// </summary>
    public struct UiShapeTransform
    {
        public byte[] position;
        public byte[] rotation;
        public byte[] sizeDelta;
    }

    /// <summary>
    /// Entry type for circleShapesDP2: a transform plus a color array, which the reader also takes
    /// back as exactly 12 bytes, so an entry is always 48 bytes in the file.
    /// </summary>
    public struct StandardShapeData
    {
        public UiShapeTransform transformData;
        public byte[] color;
    }

    /// <summary>
    /// In the file, showMeasurement is written as a single byte between the transform and the
    /// color, which differs from the declaration order; the file order is the one that matters.
    /// </summary>
    public struct RectangleShapeData
    {
        public UiShapeTransform transformData;
        public bool showMeasurement;
        public byte[] color;
    }

    /// <summary>
    /// The points field is a jagged array whose inner arrays are 12 bytes each, and their count is
    /// written before them. Example: a line with three points takes 36 transform + 12 color + 4
    /// thickness + 4 count + 36 points = 92 bytes.
    /// </summary>
    public struct LineShapeData
    {
        public UiShapeTransform transformData;
        public byte[] color;
        public float thickness;
        public byte[][] points;
    }

    /// <summary>
    /// Laid out like LineShapeData but with no thickness, so three points give 36 + 12 + 4 + 36 =
    /// 88 bytes.
    /// </summary>
    public struct FreeFormShapeData
    {
        public UiShapeTransform transformData;
        public byte[] color;
        public byte[][] points;
    }

    /// <summary>
    /// Saved in field order: 12-byte position, 12-byte rotation, the text as a length-prefixed
    /// string, then a 12-byte color.
    /// </summary>
    public struct PointOfViewData
    {
        public byte[] position;
        public byte[] rotation;
        public string text;
        public byte[] color;
    }

    /// <summary>
    /// Three 12-byte vectors, so each arrow is a fixed 36 bytes after the list count.
    /// </summary>
    public struct MeasuringArrowData
    {
        public byte[] position;
        public byte[] leftArrowPosition;
        public byte[] rightArrowPosition;
    }

    /// <summary>
    /// In the file, position is followed by isOn and then sliderValue, not by the declaration
    /// order.
    /// </summary>
    public struct CompassDp2Data
    {
        public byte[] position;
        public float sliderValue;
        public bool isOn;
    }

    /// <summary>
    /// The file holds bottomText, imageLength, image, pageIndex and then the floating texts, so
    /// pageIndex comes after the image bytes. imageLength must equal image.Length, because the
    /// writer emits the image with no prefix and the reader takes exactly imageLength bytes.
    /// </summary>
    public struct AdditionalPageData
    {
        public string bottomText;
        public int pageIndex;
        public int imageLength;
        public byte[] image;
        public FloatingTextData[] floatingTexts;
    }

    /// <summary>
    /// colorIndex is a plain int and the transform three 12-byte arrays. With text "AB", one entry
    /// takes 36 + 1 + 2 + 4 = 43 bytes, where the 1 is the string's length prefix.
    /// </summary>
    public struct FloatingTextData
    {
        public UiShapeTransform transformData;
        public string text;
        public int colorIndex;
    }

    /// <summary>
    /// Client and address fields. BinaryWriter.Write(string) throws on null, and Start sets each of
    /// these to an empty string, so a save right after start-up has a value for every one.
    /// </summary>
    static string day, month, year, houseNumber, postalCode, clientName, streetName, region, cityName;

    /// <summary>
    /// Text shown with the logo; Start gives it a default label.
    /// </summary>
    static string logoText;

    /// <summary>
    /// lengthLogo is written just before the logo bytes and is read back as the number of bytes
    /// that belong to the logo, so it has to equal logo.Length.
    /// </summary>
    static int dropdown2, lengthLogo;
    static byte[] logo;

    /// <summary>
    /// Postal code from the location screen, kept apart from the client postalCode field.
    /// </summary>
    static string geoPostalCode;
    static int townDropDown;
    static string parcelSection, parcelNumber;
    /// <summary>
    /// Selected indexes of four dropdowns, saved as plain ints.
    /// </summary>
    static int scaleDropDownDp1, viewDropDownDp1, scaleDropDownDp2, viewDropDownDp2;

    /// <summary>
    /// These initializers run once per app domain. Start resets customImageToggleDP1 again but
    /// leaves circleToggleDP1 and bottomTextDp1 as they are.
    /// </summary>
    static bool circleToggleDP1 = true;
    static string bottomTextDp1 = "";
    static bool customImageToggleDP1 = true;
    /// <summary>
    /// Map positions as 12-byte packed vectors. The writer emits them raw and the reader takes 12
    /// bytes each.
    /// </summary>
    static byte[] mapPositionDp1, mapPositionDp2;
    /// <summary>
    /// Byte count for pdf1; the same length-then-bytes rule as the logo applies.
    /// </summary>
    static int lengthPDF1;
    static byte[] pdf1;
    /// <summary>
    /// Circle slider value and circle position for DP1; the position is saved raw and read back as
    /// 12 bytes.
    /// </summary>
    static float sliderCircleDP1;
    static byte[] positionCircleDP1;

    /// <summary>
    /// Optional custom image for DP1, stored as a length plus raw bytes.
    /// </summary>
    static int customImageLengthDP1;
    static byte[] customImageDP1;

    /// <summary>
    /// Start creates it empty; SetPointOfViewDP1 replaces it.
    /// </summary>
    static PointOfViewData[] pointOfViewDP1;

    /// <summary>
    /// Byte count and bytes of pdf2, kept under the same length rule.
    /// </summary>
    static int lengthPDF2;
    static byte[] pdf2;
    /// <summary>
    /// Annotation lists for DP2. Start creates them empty; their setters replace them.
    /// </summary>
    static FloatingTextData[] floatingTextsDP2;
    static StandardShapeData[] circleShapesDP2;
    static RectangleShapeData[] rectangleShapesDP2;
    static LineShapeData[] lineShapesDP2;
    static FreeFormShapeData[] freeFormShapesDP2;
    static PointOfViewData[] pointOfViewDP2;
    static MeasuringArrowData[] measuringArrowDP2;
    /// <summary>
    /// This is a struct, so assigning it copies its value fields, but the copy still shares the
    /// same position array.
    /// </summary>
    static CompassDp2Data compassDp2;
    /// <summary>
    /// Pool toggle default; Start sets it to false again.
    /// </summary>
    static bool togglePoolDP2 = false;
    static string bottomTextDp2 = "";
    static bool customImageToggleDP2 = true;
    static float sliderPoolDP2;
    /// <summary>
    /// Pool position and rotation as packed vectors; Start gives rotation a valid 12-byte zero
    /// vector.
    /// </summary>
    static byte[] positionPoolDP2, rotationPoolDP2;
    static int customImageLengthDP2;
    static byte[] customImageDP2;

    /// <summary>
    /// Input texts for DP3, all empty by default, so they can be written before the user fills them
    /// in.
    /// </summary>
    static string areaTextDP3 = "", tn1FrontDP3 = "", tn2FrontDP3 = "", tn1SideDP3 = "", tn2SideDP3 = "";
    static string bottomTextFrontDp3 = "", bottomTextSideDp3 = "";
    /// <summary>
    /// Floating texts for the front and side views of DP3; Start creates them empty.
    /// </summary>
    static FloatingTextData[] floatingTextsFrontDP3, floatingTextsSideDP3;

    /// <summary>
    /// Exactly two entries are saved and loaded. The loader writes into this array instead of
    /// creating a new one, so it must already exist with at least two slots, which Start or
    /// SetAdditionalPagesDP3 provides.
    /// </summary>
    static bool[] toggleAdditionalPagesDP3;
    /// <summary>
    /// Extra pages for DP3, saved as a counted list after the two toggles.
    /// </summary>
    static AdditionalPageData[] additionalPageDataDP3;

    /// <summary>
    /// Simulation toggle and image for DP6. Its setter derives the length from the array, so length
    /// and bytes always agree.
    /// </summary>
    static bool simulationToggleDp6 = true;
    static int simulationImageLengthDP6;
    static byte[] simulationImageDP6;

    /// <summary>
    /// Second DP6 image with its own toggle, saved right after the simulation image.
    /// </summary>
    static bool photoOriginalToggleDp6 = true;
    static int photoOriginalImageLengthDP6;
    static byte[] photoOriginalImageDP6;

    /// <summary>
    /// Bottom text and floating texts for DP6, saved before the page toggles.
    /// </summary>
    static string bottomTextDp6 = "";
    static FloatingTextData[] floatingTextsDP6;

    /// <summary>
    /// Two-slot toggle array for DP6; the same in-place loading rule as DP3 applies.
    /// </summary>
    static bool[] toggleAdditionalPagesDP6;
    static AdditionalPageData[] additionalPageDataDP6;

    /// <summary>
    /// Toggle and image for DP7; the length comes from the array in SetImageDP7.
    /// </summary>
    static bool simulationToggleDp7 = true;
    static int imageLengthDP7;
    static byte[] imageDP7;

    /// <summary>
    /// Bottom text and floating texts for DP7.
    /// </summary>
    static string bottomTextDp7 = "";
    static FloatingTextData[] floatingTextsDP7;

    /// <summary>
    /// Two-slot toggles and extra pages for DP7, following the DP3 rules.
    /// </summary>
    static bool[] toggleAdditionalPagesDP7;
    static AdditionalPageData[] additionalPageDataDP7;

    /// <summary>
    /// Image for DP8, saved without a toggle before it.
    /// </summary>
    static int imageLengthDP8;
    static byte[] imageDP8;

    /// <summary>
    /// Bottom text and floating texts for DP8.
    /// </summary>
    static string bottomTextDp8 = "";
    static FloatingTextData[] floatingTextsDP8;

    /// <summary>
    /// Two-slot toggles and extra pages for DP8, the last data in the file.
    /// </summary>
    static bool[] toggleAdditionalPagesDP8;
    static AdditionalPageData[] additionalPageDataDP8;

    /// <summary>
    /// Writes every static field to buf: plain values directly, strings with their length prefix,
    /// byte arrays raw after an explicit length or at a fixed 12 bytes, and lists as an int count
    /// followed by their entries. Nothing marks where sections begin, so FormatDataFromBinary must
    /// mirror this sequence field for field. Only UnityException is caught. A null string, null
    /// array or null list makes the writer or the Length access throw another exception type, which
    /// reaches the caller after part of the data has already been written.
    /// </summary>
    public static void FormatDataToBinary(BinaryWriter buf)
    {
        try
        {
            //sceneOne
            buf.Write(day);
            // The nine client fields go out in the order SetUserInfo takes them. Each is a
            // 7-bit-encoded byte length followed by UTF-8 bytes, so an empty string costs one
            // byte.
            buf.Write(month);
            buf.Write(year);
            buf.Write(houseNumber);
            buf.Write(postalCode);
            buf.Write(clientName);
            buf.Write(streetName);
            buf.Write(region);
            buf.Write(cityName);

            buf.Write(logoText);

            buf.Write(dropdown2);
            // The length goes before the logo bytes because Write(byte[]) adds no prefix of its
            // own; the reader has no other way to know where the logo ends.
            buf.Write(lengthLogo);
            buf.Write(logo);

            //sceneTwo
            buf.Write(geoPostalCode);
            // Location inputs follow in the same order SetGeoLocationInputs takes them, with
            // strings and ints mixed.
            buf.Write(townDropDown);
            buf.Write(parcelSection);
            buf.Write(parcelNumber);
            buf.Write(scaleDropDownDp1);
            buf.Write(viewDropDownDp1);
            buf.Write(scaleDropDownDp2);
            buf.Write(viewDropDownDp2);
            // Written raw with no length in front. The reader assumes 12 bytes each, which is the
            // size FormatVector3ToBytesStatic produces.
            buf.Write(mapPositionDp1);
            buf.Write(mapPositionDp2);
            
            //scene_3(1page_del)
            buf.Write(lengthPDF1);
            // pdf1 follows its length in the same way as the logo.
            buf.Write(pdf1);
            buf.Write(sliderCircleDP1);
            // Written raw and read back as 12 bytes, so SetDP1 must have received a packed 12-byte
            // vector.
            buf.Write(positionCircleDP1);
            buf.Write(bottomTextDp1);
            buf.Write(circleToggleDP1);
            buf.Write(customImageToggleDP1);

            // The custom image length goes before its bytes; the two toggles above are single
            // bytes.
            buf.Write(customImageLengthDP1);
            buf.Write(customImageDP1);

            // The count comes first so the reader can size its array. Each point of view then
            // takes 12 + 12 bytes, its text and 12 more bytes.
            buf.Write(pointOfViewDP1.Length);
            for (int i = 0; i < pointOfViewDP1.Length; i++)
            {
                buf.Write(pointOfViewDP1[i].position);
                buf.Write(pointOfViewDP1[i].rotation);
                buf.Write(pointOfViewDP1[i].text);
                buf.Write(pointOfViewDP1[i].color);
            }

            //scene_4(page_deux)
            buf.Write(lengthPDF2);
            // pdf2 is written raw after lengthPDF2.
            buf.Write(pdf2);

            // Floating texts for DP2: count, then per entry three 12-byte arrays, the string and
            // the int colorIndex.
            buf.Write(floatingTextsDP2.Length);
            for (int i = 0; i < floatingTextsDP2.Length; i++)
            {
                buf.Write(floatingTextsDP2[i].transformData.position);
                buf.Write(floatingTextsDP2[i].transformData.rotation);
                buf.Write(floatingTextsDP2[i].transformData.sizeDelta);
                buf.Write(floatingTextsDP2[i].text);
                buf.Write(floatingTextsDP2[i].colorIndex);
            }

            // Circles: count, then four 12-byte arrays each, 48 bytes per circle.
            buf.Write(circleShapesDP2.Length);
            for (int i = 0; i < circleShapesDP2.Length; i++)
            {
                buf.Write(circleShapesDP2[i].transformData.position);
                buf.Write(circleShapesDP2[i].transformData.rotation);
                buf.Write(circleShapesDP2[i].transformData.sizeDelta);
                buf.Write(circleShapesDP2[i].color);
            }

            // Rectangles place the one-byte showMeasurement between the transform and the color.
            buf.Write(rectangleShapesDP2.Length);
            for (int i = 0; i < rectangleShapesDP2.Length; i++)
            {
                buf.Write(rectangleShapesDP2[i].transformData.position);
                buf.Write(rectangleShapesDP2[i].transformData.rotation);
                buf.Write(rectangleShapesDP2[i].transformData.sizeDelta);
                buf.Write(rectangleShapesDP2[i].showMeasurement);
                buf.Write(rectangleShapesDP2[i].color);
            }

            // Lines nest a second count inside each entry for its points.
            buf.Write(lineShapesDP2.Length);
            for (int i = 0; i < lineShapesDP2.Length; i++)
            {
                buf.Write(lineShapesDP2[i].transformData.position);
                buf.Write(lineShapesDP2[i].transformData.rotation);
                buf.Write(lineShapesDP2[i].transformData.sizeDelta);
                buf.Write(lineShapesDP2[i].color);
                buf.Write(lineShapesDP2[i].thickness);
                // Lines can have different numbers of points, so each one carries its own count;
                // the reader uses it to create the inner jagged array.
                buf.Write(lineShapesDP2[i].points.Length);
                for (int j = 0; j < lineShapesDP2[i].points.Length; j++)
                {
                    buf.Write(lineShapesDP2[i].points[j]);
                }
            }

            // Free-form shapes use the same nesting as lines, but with no thickness.
            buf.Write(freeFormShapesDP2.Length);
            for (int i = 0; i < freeFormShapesDP2.Length; i++)
            {
                buf.Write(freeFormShapesDP2[i].transformData.position);
                buf.Write(freeFormShapesDP2[i].transformData.rotation);
                buf.Write(freeFormShapesDP2[i].transformData.sizeDelta);
                buf.Write(freeFormShapesDP2[i].color);
                buf.Write(freeFormShapesDP2[i].points.Length);
                for (int j = 0; j < freeFormShapesDP2[i].points.Length; j++)
                {
                    buf.Write(freeFormShapesDP2[i].points[j]);
                }
            }

            // Second point-of-view list, laid out the same way as DP1's.
            buf.Write(pointOfViewDP2.Length);
            for (int i = 0; i < pointOfViewDP2.Length; i++)
            {
                buf.Write(pointOfViewDP2[i].position);
                buf.Write(pointOfViewDP2[i].rotation);
                buf.Write(pointOfViewDP2[i].text);
                buf.Write(pointOfViewDP2[i].color);
            }

            // Measuring arrows: count, then 36 bytes each.
            buf.Write(measuringArrowDP2.Length);
            for (int i = 0; i < measuringArrowDP2.Length; i++)
            {
                buf.Write(measuringArrowDP2[i].position);
                buf.Write(measuringArrowDP2[i].leftArrowPosition);
                buf.Write(measuringArrowDP2[i].rightArrowPosition);
            }

            // Here the toggle comes before the image length and bytes, unlike DP1, where the
            // custom image toggle sits earlier among the circle values.
            buf.Write(customImageToggleDP2);
            buf.Write(customImageLengthDP2);
            buf.Write(customImageDP2);

            // The compass is written as position, isOn, sliderValue, and the reader follows that
            // order.
            buf.Write(compassDp2.position);
            buf.Write(compassDp2.isOn);
            buf.Write(compassDp2.sliderValue);

            
            // Pool toggle (1 byte), slider (4 bytes) and two raw 12-byte vectors, then the DP2
            // bottom text.
            buf.Write(togglePoolDP2);
            buf.Write(sliderPoolDP2);
            buf.Write(positionPoolDP2);
            buf.Write(rotationPoolDP2);
            buf.Write(bottomTextDp2);
            //scene_5
            buf.Write(areaTextDP3);
            // The DP3 input strings go out in the same order SetInputFieldsTextDP3 takes them.
            buf.Write(tn1FrontDP3);
            buf.Write(tn2FrontDP3);
            buf.Write(tn1SideDP3);
            buf.Write(tn2SideDP3);

            // Each view writes its bottom text first and then its counted floating texts.
            buf.Write(bottomTextFrontDp3);
            buf.Write(floatingTextsFrontDP3.Length);
            for (int i = 0; i < floatingTextsFrontDP3.Length; i++)
            {
                buf.Write(floatingTextsFrontDP3[i].transformData.position);
                buf.Write(floatingTextsFrontDP3[i].transformData.rotation);
                buf.Write(floatingTextsFrontDP3[i].transformData.sizeDelta);
                buf.Write(floatingTextsFrontDP3[i].text);
                buf.Write(floatingTextsFrontDP3[i].colorIndex);
            }

            // Side view: same layout as the front view.
            buf.Write(bottomTextSideDp3);
            buf.Write(floatingTextsSideDP3.Length);
            for (int i = 0; i < floatingTextsSideDP3.Length; i++)
            {
                buf.Write(floatingTextsSideDP3[i].transformData.position);
                buf.Write(floatingTextsSideDP3[i].transformData.rotation);
                buf.Write(floatingTextsSideDP3[i].transformData.sizeDelta);
                buf.Write(floatingTextsSideDP3[i].text);
                buf.Write(floatingTextsSideDP3[i].colorIndex);
            }

            // Only indexes 0 and 1 are saved, so any further entries are lost. An array with fewer
            // than two entries throws IndexOutOfRangeException.
            buf.Write(toggleAdditionalPagesDP3[0]);
            buf.Write(toggleAdditionalPagesDP3[1]);

            // Example: a page with an empty bottom text, a 1000-byte image and no floating texts
            // takes 1 + 4 + 1000 + 4 + 4 = 1013 bytes.
            buf.Write(additionalPageDataDP3.Length);
            for (int i = 0; i < additionalPageDataDP3.Length; i++)
            {
                buf.Write(additionalPageDataDP3[i].bottomText);
                buf.Write(additionalPageDataDP3[i].imageLength);
                buf.Write(additionalPageDataDP3[i].image);
                buf.Write(additionalPageDataDP3[i].pageIndex);
                buf.Write(additionalPageDataDP3[i].floatingTexts.Length);
                // Each page carries its own counted list of floating texts, in the same per-entry
                // layout as the other lists.
                for (int j = 0; j < additionalPageDataDP3[i].floatingTexts.Length; j++)
                {
                    buf.Write(additionalPageDataDP3[i].floatingTexts[j].transformData.position);
                    buf.Write(additionalPageDataDP3[i].floatingTexts[j].transformData.rotation);
                    buf.Write(additionalPageDataDP3[i].floatingTexts[j].transformData.sizeDelta);
                    buf.Write(additionalPageDataDP3[i].floatingTexts[j].text);
                    buf.Write(additionalPageDataDP3[i].floatingTexts[j].colorIndex);
                }
            }

            //scene_6
            buf.Write(simulationToggleDp6);
            // Each DP6 image is written as toggle, length and raw bytes, simulation image first.
            buf.Write(simulationImageLengthDP6);
            buf.Write(simulationImageDP6);
            buf.Write(photoOriginalToggleDp6);
            buf.Write(photoOriginalImageLengthDP6);
            buf.Write(photoOriginalImageDP6);

            buf.Write(bottomTextDp6);
            // DP6 floating texts, counted, same per-entry layout.
            buf.Write(floatingTextsDP6.Length);
            for (int i = 0; i < floatingTextsDP6.Length; i++)
            {
                buf.Write(floatingTextsDP6[i].transformData.position);
                buf.Write(floatingTextsDP6[i].transformData.rotation);
                buf.Write(floatingTextsDP6[i].transformData.sizeDelta);
                buf.Write(floatingTextsDP6[i].text);
                buf.Write(floatingTextsDP6[i].colorIndex);
            }

            // DP6 toggles; the same two-slot rule as DP3.
            buf.Write(toggleAdditionalPagesDP6[0]);
            buf.Write(toggleAdditionalPagesDP6[1]);

            // DP6 extra pages, laid out like DP3's.
            buf.Write(additionalPageDataDP6.Length);
            for (int i = 0; i < additionalPageDataDP6.Length; i++)
            {
                buf.Write(additionalPageDataDP6[i].bottomText);
                buf.Write(additionalPageDataDP6[i].imageLength);
                buf.Write(additionalPageDataDP6[i].image);
                buf.Write(additionalPageDataDP6[i].pageIndex);
                buf.Write(additionalPageDataDP6[i].floatingTexts.Length);
                for (int j = 0; j < additionalPageDataDP6[i].floatingTexts.Length; j++)
                {
                    buf.Write(additionalPageDataDP6[i].floatingTexts[j].transformData.position);
                    buf.Write(additionalPageDataDP6[i].floatingTexts[j].transformData.rotation);
                    buf.Write(additionalPageDataDP6[i].floatingTexts[j].transformData.sizeDelta);
                    buf.Write(additionalPageDataDP6[i].floatingTexts[j].text);
                    buf.Write(additionalPageDataDP6[i].floatingTexts[j].colorIndex);
                }
            }

            //scene_7
            buf.Write(simulationToggleDp7);
            // DP7 image follows its toggle and length.
            buf.Write(imageLengthDP7);
            buf.Write(imageDP7);

            buf.Write(bottomTextDp7);
            // DP7 floating texts.
            buf.Write(floatingTextsDP7.Length);
            for (int i = 0; i < floatingTextsDP7.Length; i++)
            {
                buf.Write(floatingTextsDP7[i].transformData.position);
                buf.Write(floatingTextsDP7[i].transformData.rotation);
                buf.Write(floatingTextsDP7[i].transformData.sizeDelta);
                buf.Write(floatingTextsDP7[i].text);
                buf.Write(floatingTextsDP7[i].colorIndex);
            }

            // DP7 toggles; only the first two are saved.
            buf.Write(toggleAdditionalPagesDP7[0]);
            buf.Write(toggleAdditionalPagesDP7[1]);

            // DP7 extra pages, same layout.
            buf.Write(additionalPageDataDP7.Length);
            for (int i = 0; i < additionalPageDataDP7.Length; i++)
            {
                buf.Write(additionalPageDataDP7[i].bottomText);
                buf.Write(additionalPageDataDP7[i].imageLength);
                buf.Write(additionalPageDataDP7[i].image);
                buf.Write(additionalPageDataDP7[i].pageIndex);
                buf.Write(additionalPageDataDP7[i].floatingTexts.Length);
                for (int j = 0; j < additionalPageDataDP7[i].floatingTexts.Length; j++)
                {
                    buf.Write(additionalPageDataDP7[i].floatingTexts[j].transformData.position);
                    buf.Write(additionalPageDataDP7[i].floatingTexts[j].transformData.rotation);
                    buf.Write(additionalPageDataDP7[i].floatingTexts[j].transformData.sizeDelta);
                    buf.Write(additionalPageDataDP7[i].floatingTexts[j].text);
                    buf.Write(additionalPageDataDP7[i].floatingTexts[j].colorIndex);
                }
            }

            //scene_9
            buf.Write(imageLengthDP8);
            // DP8 writes its image length and bytes with no toggle in front.
            buf.Write(imageDP8);

            buf.Write(bottomTextDp8);
            // DP8 floating texts.
            buf.Write(floatingTextsDP8.Length);
            for (int i = 0; i < floatingTextsDP8.Length; i++)
            {
                buf.Write(floatingTextsDP8[i].transformData.position);
                buf.Write(floatingTextsDP8[i].transformData.rotation);
                buf.Write(floatingTextsDP8[i].transformData.sizeDelta);
                buf.Write(floatingTextsDP8[i].text);
                buf.Write(floatingTextsDP8[i].colorIndex);
            }

            // DP8 toggles, two entries.
            buf.Write(toggleAdditionalPagesDP8[0]);
            buf.Write(toggleAdditionalPagesDP8[1]);

            // DP8 extra pages close the file; nothing follows them.
            buf.Write(additionalPageDataDP8.Length);
            for (int i = 0; i < additionalPageDataDP8.Length; i++)
            {
                buf.Write(additionalPageDataDP8[i].bottomText);
                buf.Write(additionalPageDataDP8[i].imageLength);
                buf.Write(additionalPageDataDP8[i].image);
                buf.Write(additionalPageDataDP8[i].pageIndex);
                buf.Write(additionalPageDataDP8[i].floatingTexts.Length);
                for (int j = 0; j < additionalPageDataDP8[i].floatingTexts.Length; j++)
                {
                    buf.Write(additionalPageDataDP8[i].floatingTexts[j].transformData.position);
                    buf.Write(additionalPageDataDP8[i].floatingTexts[j].transformData.rotation);
                    buf.Write(additionalPageDataDP8[i].floatingTexts[j].transformData.sizeDelta);
                    buf.Write(additionalPageDataDP8[i].floatingTexts[j].text);
                    buf.Write(additionalPageDataDP8[i].floatingTexts[j].colorIndex);
                }
            }
        }
        catch (UnityException e)
        {
            // Only UnityException lands here; exceptions from BinaryWriter or from null members
            // are of other types and pass through.
            Debug.LogError("error saving data :" + e.ToString());
        }
    }

    /// <summary>
    /// Rebuilds every static field from buf, reading in the order FormatDataToBinary wrote them.
    /// Lists are re-created at the size read from the stream: a stored count of zero gives an empty
    /// array, and a negative one throws OverflowException. A fixed-size read past the end, such as
    /// ReadInt32, throws EndOfStreamException, which is not caught here. In that case the fields
    /// read so far keep their new values and the rest keep their old ones.
    /// </summary>
    public static void FormatDataFromBinary(BinaryReader buf)
    {
        try
        {
            //sceneOne
            day = buf.ReadString();
            // The nine client strings are read in the order they were saved.
            month = buf.ReadString();
            year = buf.ReadString();
            houseNumber = buf.ReadString();
            postalCode = buf.ReadString();
            clientName = buf.ReadString();
            streetName = buf.ReadString();
            region = buf.ReadString();
            cityName = buf.ReadString();

            logoText = buf.ReadString();

            dropdown2 = buf.ReadInt32();
            lengthLogo = buf.ReadInt32();
            // Takes exactly lengthLogo bytes. Zero gives an empty array, and if the stream ends
            // first, ReadBytes returns a shorter array without throwing.
            logo = buf.ReadBytes(lengthLogo);

            //sceneTwo
            geoPostalCode = buf.ReadString();
            // Ints and strings of the location screen, in saved order.
            townDropDown = buf.ReadInt32();
            parcelSection = buf.ReadString();
            parcelNumber = buf.ReadString();
            scaleDropDownDp1 = buf.ReadInt32();
            viewDropDownDp1 = buf.ReadInt32();
            scaleDropDownDp2 = buf.ReadInt32();
            viewDropDownDp2 = buf.ReadInt32();
            mapPositionDp1 = buf.ReadBytes(12);
            // 12 bytes each, with no length stored in the file, matching the size of a packed
            // vector.
            mapPositionDp2 = buf.ReadBytes(12);

            //scene_3
            lengthPDF1 = buf.ReadInt32();
            // pdf1 uses the length just read; a mismatch with what was written shifts every later
            // field.
            pdf1 = buf.ReadBytes(lengthPDF1);
            sliderCircleDP1 = buf.ReadSingle();

            // Circle position is a fixed 12 bytes; the text and two toggles follow.
            positionCircleDP1 = buf.ReadBytes(12);
            bottomTextDp1 = buf.ReadString();
            circleToggleDP1 = buf.ReadBoolean();
            customImageToggleDP1 = buf.ReadBoolean();

            customImageLengthDP1 = buf.ReadInt32();
            // Custom image bytes, sized by the int just read.
            customImageDP1 = buf.ReadBytes(customImageLengthDP1);

            // The stored count sizes the new array, and the loop fills each struct in place
            // through its index. This works because an array element of struct type is a variable,
            // not a copy; switching to a List would need a copy-modify-assign.
            pointOfViewDP1 = new PointOfViewData[buf.ReadInt32()];
            for (int i = 0; i < pointOfViewDP1.Length; i++)
            {
                pointOfViewDP1[i].position = buf.ReadBytes(12);
                pointOfViewDP1[i].rotation = buf.ReadBytes(12);
                pointOfViewDP1[i].text = buf.ReadString();
                pointOfViewDP1[i].color = buf.ReadBytes(12);
            }

            lengthPDF2 = buf.ReadInt32();
            // pdf2 bytes, sized by lengthPDF2.
            pdf2 = buf.ReadBytes(lengthPDF2);

            // DP2 floating texts: allocate from the count, then three 12-byte arrays, the text and
            // the colorIndex per entry.
            floatingTextsDP2 = new FloatingTextData[buf.ReadInt32()];
            for (int i = 0; i < floatingTextsDP2.Length; i++)
            {
                floatingTextsDP2[i].transformData.position = buf.ReadBytes(12);
                floatingTextsDP2[i].transformData.rotation = buf.ReadBytes(12);
                floatingTextsDP2[i].transformData.sizeDelta = buf.ReadBytes(12);
                floatingTextsDP2[i].text = buf.ReadString();
                floatingTextsDP2[i].colorIndex = buf.ReadInt32();
            }

            // Circles are read as four 12-byte arrays each.
            circleShapesDP2 = new StandardShapeData[buf.ReadInt32()];
            for (int i = 0; i < circleShapesDP2.Length; i++)
            {
                circleShapesDP2[i].transformData.position = buf.ReadBytes(12);
                circleShapesDP2[i].transformData.rotation = buf.ReadBytes(12);
                circleShapesDP2[i].transformData.sizeDelta = buf.ReadBytes(12);
                circleShapesDP2[i].color = buf.ReadBytes(12);
            }

            // showMeasurement is read between sizeDelta and color, mirroring the writer.
            rectangleShapesDP2 = new RectangleShapeData[buf.ReadInt32()];
            for (int i = 0; i < rectangleShapesDP2.Length; i++)
            {
                rectangleShapesDP2[i].transformData.position = buf.ReadBytes(12);
                rectangleShapesDP2[i].transformData.rotation = buf.ReadBytes(12);
                rectangleShapesDP2[i].transformData.sizeDelta = buf.ReadBytes(12);
                rectangleShapesDP2[i].showMeasurement = buf.ReadBoolean();
                rectangleShapesDP2[i].color = buf.ReadBytes(12);
            }

            // Lines: fixed fields first, then a nested point list.
            lineShapesDP2 = new LineShapeData[buf.ReadInt32()];
            for (int i = 0; i < lineShapesDP2.Length; i++)
            {
                lineShapesDP2[i].transformData.position = buf.ReadBytes(12);
                lineShapesDP2[i].transformData.rotation = buf.ReadBytes(12);
                lineShapesDP2[i].transformData.sizeDelta = buf.ReadBytes(12);
                lineShapesDP2[i].color = buf.ReadBytes(12);
                lineShapesDP2[i].thickness = buf.ReadSingle();
                // Creates only the outer array of the jagged points; each inner 12-byte array
                // comes from ReadBytes in the loop.
                lineShapesDP2[i].points = new byte[buf.ReadInt32()][];
                for (int j = 0; j < lineShapesDP2[i].points.Length; j++)
                {
                    lineShapesDP2[i].points[j] = buf.ReadBytes(12);
                }
            }

            // Free-form shapes follow the line pattern, but with no thickness read.
            freeFormShapesDP2 = new FreeFormShapeData[buf.ReadInt32()];
            for (int i = 0; i < freeFormShapesDP2.Length; i++)
            {
                freeFormShapesDP2[i].transformData.position = buf.ReadBytes(12);
                freeFormShapesDP2[i].transformData.rotation = buf.ReadBytes(12);
                freeFormShapesDP2[i].transformData.sizeDelta = buf.ReadBytes(12);
                freeFormShapesDP2[i].color = buf.ReadBytes(12);
                freeFormShapesDP2[i].points = new byte[buf.ReadInt32()][];
                for (int j = 0; j < freeFormShapesDP2[i].points.Length; j++)
                {
                    freeFormShapesDP2[i].points[j] = buf.ReadBytes(12);
                }
            }

            // Second point-of-view list, read like DP1's.
            pointOfViewDP2 = new PointOfViewData[buf.ReadInt32()];
            for (int i = 0; i < pointOfViewDP2.Length; i++)
            {
                pointOfViewDP2[i].position = buf.ReadBytes(12);
                pointOfViewDP2[i].rotation = buf.ReadBytes(12);
                pointOfViewDP2[i].text = buf.ReadString();
                pointOfViewDP2[i].color = buf.ReadBytes(12);
            }

            // Arrows are three 12-byte vectors each.
            measuringArrowDP2 = new MeasuringArrowData[buf.ReadInt32()];
            for (int i = 0; i < measuringArrowDP2.Length; i++)
            {
                measuringArrowDP2[i].position = buf.ReadBytes(12);
                measuringArrowDP2[i].leftArrowPosition = buf.ReadBytes(12);
                measuringArrowDP2[i].rightArrowPosition = buf.ReadBytes(12);
            }
            
            // Toggle, length, then bytes, matching the DP2 write order.
            customImageToggleDP2 = buf.ReadBoolean();
            customImageLengthDP2 = buf.ReadInt32();
            customImageDP2 = buf.ReadBytes(customImageLengthDP2);

            // A new struct replaces the old value; then its three members are read in saved order.
            compassDp2 = new CompassDp2Data();
            compassDp2.position = buf.ReadBytes(12);
            compassDp2.isOn = buf.ReadBoolean();
            compassDp2.sliderValue = buf.ReadSingle();

            // Pool values and the DP2 bottom text finish the DP2 section.
            togglePoolDP2 = buf.ReadBoolean();
            sliderPoolDP2 = buf.ReadSingle();
            positionPoolDP2 = buf.ReadBytes(12);
            rotationPoolDP2 = buf.ReadBytes(12);
            bottomTextDp2 = buf.ReadString();
            //scene_5
            areaTextDP3 = buf.ReadString();
            // DP3 input strings.
            tn1FrontDP3 = buf.ReadString();
            tn2FrontDP3 = buf.ReadString();
            tn1SideDP3 = buf.ReadString();
            tn2SideDP3 = buf.ReadString();

            // Front view: bottom text, then counted floating texts.
            bottomTextFrontDp3 = buf.ReadString();
            floatingTextsFrontDP3 = new FloatingTextData[buf.ReadInt32()];
            for (int i = 0; i < floatingTextsFrontDP3.Length; i++)
            {
                floatingTextsFrontDP3[i].transformData.position = buf.ReadBytes(12);
                floatingTextsFrontDP3[i].transformData.rotation = buf.ReadBytes(12);
                floatingTextsFrontDP3[i].transformData.sizeDelta = buf.ReadBytes(12);
                floatingTextsFrontDP3[i].text = buf.ReadString();
                floatingTextsFrontDP3[i].colorIndex = buf.ReadInt32();
            }
            // Side view, same layout.
            bottomTextSideDp3 = buf.ReadString();
            floatingTextsSideDP3 = new FloatingTextData[buf.ReadInt32()];
            for (int i = 0; i < floatingTextsSideDP3.Length; i++)
            {
                floatingTextsSideDP3[i].transformData.position = buf.ReadBytes(12);
                floatingTextsSideDP3[i].transformData.rotation = buf.ReadBytes(12);
                floatingTextsSideDP3[i].transformData.sizeDelta = buf.ReadBytes(12);
                floatingTextsSideDP3[i].text = buf.ReadString();
                floatingTextsSideDP3[i].colorIndex = buf.ReadInt32();
            }

            // Written into the existing array rather than a new one, so this throws if the array
            // is null or has fewer than two slots; it depends on Start or a setter having run
            // first.
            toggleAdditionalPagesDP3[0] = buf.ReadBoolean();
            toggleAdditionalPagesDP3[1] = buf.ReadBoolean();
            // Extra pages, each with its own image length and nested list.
            additionalPageDataDP3 = new AdditionalPageData[buf.ReadInt32()];
            for (int i = 0; i < additionalPageDataDP3.Length; i++)
            {
                additionalPageDataDP3[i].bottomText = buf.ReadString();
                additionalPageDataDP3[i].imageLength = buf.ReadInt32();
                // Each page's image is read using the length stored just before it.
                additionalPageDataDP3[i].image = buf.ReadBytes(additionalPageDataDP3[i].imageLength);
                additionalPageDataDP3[i].pageIndex = buf.ReadInt32();
                // Nested floating texts, sized by their own count.
                additionalPageDataDP3[i].floatingTexts = new FloatingTextData[buf.ReadInt32()];
                for (int j = 0; j < additionalPageDataDP3[i].floatingTexts.Length; j++)
                {
                    additionalPageDataDP3[i].floatingTexts[j].transformData.position = buf.ReadBytes(12);
                    additionalPageDataDP3[i].floatingTexts[j].transformData.rotation = buf.ReadBytes(12);
                    additionalPageDataDP3[i].floatingTexts[j].transformData.sizeDelta = buf.ReadBytes(12);
                    additionalPageDataDP3[i].floatingTexts[j].text = buf.ReadString();
                    additionalPageDataDP3[i].floatingTexts[j].colorIndex = buf.ReadInt32();
                }
            }

            //scene_6
            simulationToggleDp6 = buf.ReadBoolean();
            // The simulation image and then the original photo, each as toggle, length and bytes.
            simulationImageLengthDP6 = buf.ReadInt32();
            simulationImageDP6 = buf.ReadBytes(simulationImageLengthDP6);
            photoOriginalToggleDp6 = buf.ReadBoolean();
            photoOriginalImageLengthDP6 = buf.ReadInt32();
            photoOriginalImageDP6 = buf.ReadBytes(photoOriginalImageLengthDP6);

            bottomTextDp6 = buf.ReadString();
            // DP6 floating texts.
            floatingTextsDP6 = new FloatingTextData[buf.ReadInt32()];
            for (int i = 0; i < floatingTextsDP6.Length; i++)
            {
                floatingTextsDP6[i].transformData.position = buf.ReadBytes(12);
                floatingTextsDP6[i].transformData.rotation = buf.ReadBytes(12);
                floatingTextsDP6[i].transformData.sizeDelta = buf.ReadBytes(12);
                floatingTextsDP6[i].text = buf.ReadString();
                floatingTextsDP6[i].colorIndex = buf.ReadInt32();
            }

            // In-place toggles again; the array must already exist.
            toggleAdditionalPagesDP6[0] = buf.ReadBoolean();
            toggleAdditionalPagesDP6[1] = buf.ReadBoolean();
            // DP6 extra pages.
            additionalPageDataDP6 = new AdditionalPageData[buf.ReadInt32()];
            for (int i = 0; i < additionalPageDataDP6.Length; i++)
            {
                additionalPageDataDP6[i].bottomText = buf.ReadString();
                additionalPageDataDP6[i].imageLength = buf.ReadInt32();
                additionalPageDataDP6[i].image = buf.ReadBytes(additionalPageDataDP6[i].imageLength);
                additionalPageDataDP6[i].pageIndex = buf.ReadInt32();
                additionalPageDataDP6[i].floatingTexts = new FloatingTextData[buf.ReadInt32()];
                for (int j = 0; j < additionalPageDataDP6[i].floatingTexts.Length; j++)
                {
                    additionalPageDataDP6[i].floatingTexts[j].transformData.position = buf.ReadBytes(12);
                    additionalPageDataDP6[i].floatingTexts[j].transformData.rotation = buf.ReadBytes(12);
                    additionalPageDataDP6[i].floatingTexts[j].transformData.sizeDelta = buf.ReadBytes(12);
                    additionalPageDataDP6[i].floatingTexts[j].text = buf.ReadString();
                    additionalPageDataDP6[i].floatingTexts[j].colorIndex = buf.ReadInt32();
                }
            }

            //scene_7
            simulationToggleDp7 = buf.ReadBoolean();
            // DP7 image, sized by its stored length.
            imageLengthDP7 = buf.ReadInt32();
            imageDP7 = buf.ReadBytes(imageLengthDP7);

            bottomTextDp7 = buf.ReadString();
            // DP7 floating texts.
            floatingTextsDP7 = new FloatingTextData[buf.ReadInt32()];
            for (int i = 0; i < floatingTextsDP7.Length; i++)
            {
                floatingTextsDP7[i].transformData.position = buf.ReadBytes(12);
                floatingTextsDP7[i].transformData.rotation = buf.ReadBytes(12);
                floatingTextsDP7[i].transformData.sizeDelta = buf.ReadBytes(12);
                floatingTextsDP7[i].text = buf.ReadString();
                floatingTextsDP7[i].colorIndex = buf.ReadInt32();
            }

            // DP7 toggles, filled in place.
            toggleAdditionalPagesDP7[0] = buf.ReadBoolean();
            toggleAdditionalPagesDP7[1] = buf.ReadBoolean();
            // DP7 extra pages.
            additionalPageDataDP7 = new AdditionalPageData[buf.ReadInt32()];
            for (int i = 0; i < additionalPageDataDP7.Length; i++)
            {
                additionalPageDataDP7[i].bottomText = buf.ReadString();
                additionalPageDataDP7[i].imageLength = buf.ReadInt32();
                additionalPageDataDP7[i].image = buf.ReadBytes(additionalPageDataDP7[i].imageLength);
                additionalPageDataDP7[i].pageIndex = buf.ReadInt32();
                additionalPageDataDP7[i].floatingTexts = new FloatingTextData[buf.ReadInt32()];
                for (int j = 0; j < additionalPageDataDP7[i].floatingTexts.Length; j++)
                {
                    additionalPageDataDP7[i].floatingTexts[j].transformData.position = buf.ReadBytes(12);
                    additionalPageDataDP7[i].floatingTexts[j].transformData.rotation = buf.ReadBytes(12);
                    additionalPageDataDP7[i].floatingTexts[j].transformData.sizeDelta = buf.ReadBytes(12);
                    additionalPageDataDP7[i].floatingTexts[j].text = buf.ReadString();
                    additionalPageDataDP7[i].floatingTexts[j].colorIndex = buf.ReadInt32();
                }
            }

            //scene_9
            imageLengthDP8 = buf.ReadInt32();
            // DP8 image, with no toggle before it.
            imageDP8 = buf.ReadBytes(imageLengthDP8);

            bottomTextDp8 = buf.ReadString();
            // DP8 floating texts.
            floatingTextsDP8 = new FloatingTextData[buf.ReadInt32()];
            for (int i = 0; i < floatingTextsDP8.Length; i++)
            {
                floatingTextsDP8[i].transformData.position = buf.ReadBytes(12);
                floatingTextsDP8[i].transformData.rotation = buf.ReadBytes(12);
                floatingTextsDP8[i].transformData.sizeDelta = buf.ReadBytes(12);
                floatingTextsDP8[i].text = buf.ReadString();
                floatingTextsDP8[i].colorIndex = buf.ReadInt32();
            }

            // DP8 toggles, filled in place.
            toggleAdditionalPagesDP8[0] = buf.ReadBoolean();
            toggleAdditionalPagesDP8[1] = buf.ReadBoolean();
            // DP8 extra pages, the last block read.
            additionalPageDataDP8 = new AdditionalPageData[buf.ReadInt32()];
            for (int i = 0; i < additionalPageDataDP8.Length; i++)
            {
                additionalPageDataDP8[i].bottomText = buf.ReadString();
                additionalPageDataDP8[i].imageLength = buf.ReadInt32();
                additionalPageDataDP8[i].image = buf.ReadBytes(additionalPageDataDP8[i].imageLength);
                additionalPageDataDP8[i].pageIndex = buf.ReadInt32();
                additionalPageDataDP8[i].floatingTexts = new FloatingTextData[buf.ReadInt32()];
                for (int j = 0; j < additionalPageDataDP8[i].floatingTexts.Length; j++)
                {
                    additionalPageDataDP8[i].floatingTexts[j].transformData.position = buf.ReadBytes(12);
                    additionalPageDataDP8[i].floatingTexts[j].transformData.rotation = buf.ReadBytes(12);
                    additionalPageDataDP8[i].floatingTexts[j].transformData.sizeDelta = buf.ReadBytes(12);
                    additionalPageDataDP8[i].floatingTexts[j].text = buf.ReadString();
                    additionalPageDataDP8[i].floatingTexts[j].colorIndex = buf.ReadInt32();
                }
            }
        }
        catch (UnityException e)
        {
            // Only UnityException is logged; stream errors such as EndOfStreamException reach the
            // caller.
            Debug.Log("error loading data :" + e.ToString());
        }
    }

    #region Initialization
    /// <summary>
    /// Runs when Unity starts this component and overwrites the shared static state with defaults,
    /// so an instance that starts later resets anything entered or loaded earlier. Every default
    /// writes and reads back: placeholder images are one byte with length 1, vectors 12 bytes and
    /// lists empty.
    /// </summary>
    void Start()
    {
        day = "";
        month = "";
        year = "";
        houseNumber = "";
        postalCode = "";
        clientName = "";
        streetName = "";
        region = "";
        cityName = "";

        // Default label shown with the logo until the user types one.
        logoText = "Nom de la piscine";
        dropdown2 = 0;
        lengthLogo = 1;
        logo = new byte[1];
        geoPostalCode = parcelSection = parcelNumber = "";

        lengthPDF1 = 1;
        pdf1 = new byte[1];
        sliderCircleDP1 = 0f;
        positionCircleDP1 = FormatVector3ToBytes(Vector3.zero);
        customImageToggleDP1 = true;

        customImageLengthDP1 = 1;
        customImageDP1 = new byte[1];

        mapPositionDp1 = FormatVector3ToBytes(Vector3.zero);
        mapPositionDp2 = FormatVector3ToBytes(Vector3.zero);

        lengthPDF2 = 1;
        pdf2 = new byte[1];
        pointOfViewDP1 = pointOfViewDP2 = new PointOfViewData[0];
        floatingTextsDP2 = floatingTextsFrontDP3 = floatingTextsSideDP3 = floatingTextsDP6 = floatingTextsDP7 = floatingTextsDP8 = new FloatingTextData[0];
        circleShapesDP2 = new StandardShapeData[0];
        rectangleShapesDP2 = new RectangleShapeData[0];
        lineShapesDP2 = new LineShapeData[0];
        freeFormShapesDP2 = new FreeFormShapeData[0];
        measuringArrowDP2 = new MeasuringArrowData[0];
        additionalPageDataDP3 = additionalPageDataDP6 = additionalPageDataDP7 = additionalPageDataDP8 = new AdditionalPageData[0];
        simulationImageDP6 = photoOriginalImageDP6 = imageDP7 = imageDP8 = new byte[1];
        simulationImageLengthDP6 = photoOriginalImageLengthDP6 = imageLengthDP7 = imageLengthDP8 = 1;

        togglePoolDP2 = false;
        sliderPoolDP2 = 0f;
        positionPoolDP2 = FormatVector3ToBytes(Vector3.zero);
        // The pool rotation defaults to the zero vector packed as 12 bytes, so it can be written
        // and read back before SetPoolObjDP2 runs.
        rotationPoolDP2 = FormatVector3ToBytes(new Vector3(0, 0, 0));

        customImageToggleDP2 = true;
        customImageLengthDP2 = 1;
        customImageDP2 = new byte[1];

        compassDp2 = new CompassDp2Data();
        // The Vector2 converts implicitly to a Vector3 with z = 0, so the stored position is 12
        // bytes: x, y and a zero z.
        compassDp2.position = FormatVector3ToBytes(new Vector2(214.1f, 237.7f));
        compassDp2.isOn = true;
        // The compass starts visible with its slider at 0.5.
        compassDp2.sliderValue = 0.5f;

        // Each page gets a two-slot toggle array here because the loader fills these arrays in
        // place and the writer reads indexes 0 and 1.
        toggleAdditionalPagesDP3 = new bool[2];
        toggleAdditionalPagesDP3[0] = false;
        toggleAdditionalPagesDP3[1] = false;

        toggleAdditionalPagesDP6 = new bool[2];
        toggleAdditionalPagesDP6[0] = false;
        toggleAdditionalPagesDP6[1] = false;

        toggleAdditionalPagesDP7 = new bool[2];
        toggleAdditionalPagesDP7[0] = false;
        toggleAdditionalPagesDP7[1] = false;

        toggleAdditionalPagesDP8 = new bool[2];
        toggleAdditionalPagesDP8[0] = false;
        toggleAdditionalPagesDP8[1] = false;
    }
    #endregion
    #region SceneOne
    /// <summary>
    /// Stores the nine client fields in the order they are later written to the file. Null values
    /// are accepted here but make saving throw.
    /// </summary>
    public static void SetUserInfo(string _day, string _month, string _year, string _houseNumber, string _postalCode, string _clientName, string _streetName, string _region, string _cityName)
    {
        day = _day;
        month = _month;
        year = _year;
        houseNumber = _houseNumber;
        postalCode = _postalCode;
        clientName = _clientName;
        streetName = _streetName;
        region = _region;
        cityName = _cityName;
    }

    /// <summary>
    /// Returns a tuple whose last element is a nested pair of region and city, so callers reach
    /// them through Item8 or by nested deconstruction.
    /// </summary>
    public static (string, string, string, string, string, string, string, (string, string)) GetUserInfo()
    {
        return (day, month, year, houseNumber, postalCode, clientName, streetName, (region, cityName));
    }

    /// <summary>
    /// Sets the logo label that Start initialized.
    /// </summary>
    public static void SetLogoInfo(string _logoText)
    {
        logoText = _logoText;
    }

    public static string GetLogoInfo()
    {
        return logoText;
    }

    /// <summary>
    /// Stores a dropdown index that is saved as an int right after the logo text.
    /// </summary>
    public static void SetDropdown2 (int dropdown2Value)
    {
        dropdown2 = dropdown2Value;
    }

    public static int GetDropdown2 ()
    {
        return dropdown2;
    }

    /// <summary>
    /// The length is kept apart from the array, so the caller must pass _logo.Length; the file
    /// stores this number and the reader takes exactly that many bytes.
    /// </summary>
    public static void SetLogo(int _lengthLogo, byte[] _logo)
    {
        lengthLogo = _lengthLogo;
        logo = _logo;
    }

    /// <summary>
    /// Returns the stored array itself, so changes the caller makes to it show up in the next save.
    /// </summary>
    public static byte[] GetLogo()
    {
        return logo;
    }
    #endregion

    #region SceneTwo
    /// <summary>
    /// The postalCode parameter fills geoPostalCode, not the client postalCode set by SetUserInfo.
    /// </summary>
    public static void SetGeoLocationInputs(string postalCode, int town, string section, string number, int scaleDp1, int viewDp1, int scaleDp2, int viewDp2)
    {
        geoPostalCode = postalCode;
        townDropDown = town;
        parcelSection = section;
        parcelNumber = number;
        scaleDropDownDp1 = scaleDp1;
        viewDropDownDp1 = viewDp1;
        scaleDropDownDp2 = scaleDp2;
        viewDropDownDp2 = viewDp2;
    }

    /// <summary>
    /// Packs both positions into 12-byte arrays. Example: (1, 2, 0) puts x at bytes 0–3, y at 4–7
    /// and z at 8–11, each as a float in the machine's byte order.
    /// </summary>
    public static void SetMapLocations(Vector3 positionDp1, Vector3 positionDp2)
    {
        mapPositionDp1 = FormatVector3ToBytesStatic(positionDp1);
        mapPositionDp2 = FormatVector3ToBytesStatic(positionDp2);
    }

    /// <summary>
    /// Returns the location inputs in the same order the setter takes them.
    /// </summary>
    public static (string, int, string, string, int, int, int, int) GetGeoLocationInputs()
    {
        return (geoPostalCode, townDropDown, parcelSection, parcelNumber, scaleDropDownDp1, viewDropDownDp1, scaleDropDownDp2, viewDropDownDp2);
    }

    /// <summary>
    /// Unpacks the two stored positions. Each array needs at least 12 bytes or
    /// BitConverter.ToSingle throws, so SetMapLocations or a load must have run first.
    /// </summary>
    public static (Vector3, Vector3) GetMapLocations()
    {
        return (FormatBytesToVector3Static(mapPositionDp1), FormatBytesToVector3Static(mapPositionDp2));
    }
    #endregion

    #region SceneThree
    /// <summary>
    /// Stores the length and document bytes together; the length must equal _pdf1.Length for the
    /// file to read back aligned.
    /// </summary>
    public static void SetPDF1(int _lengthPDF1, byte[] _pdf1)
    {
        lengthPDF1 = _lengthPDF1;
        pdf1 = _pdf1;
    }

    /// <summary>
    /// Returns the stored pdf1 array, not a copy.
    /// </summary>
    public static byte[] GetDPF1()
    {
        return pdf1;
    }

    /// <summary>
    /// The byte array becomes positionCircleDP1, which is saved raw and read back as 12 bytes, so
    /// it must be a packed 12-byte vector.
    /// </summary>
    public static void SetDP1(byte[] _positionPoolDP1, float _sliderCircleDP1, string bottomText, bool circleToggle, bool customToggle)
    {
        positionCircleDP1 = _positionPoolDP1;
        sliderCircleDP1 = _sliderCircleDP1;
        bottomTextDp1 = bottomText;
        circleToggleDP1 = circleToggle;
        customImageToggleDP1 = customToggle;
    }

    /// <summary>
    /// Returns the DP1 values in the same order the setter takes them.
    /// </summary>
    public static (byte[], float, string, bool, bool) GetDP1()
    {
        return (positionCircleDP1, sliderCircleDP1, bottomTextDp1, circleToggleDP1, customImageToggleDP1);
    }

    /// <summary>
    /// The length must match the array length for the file to stay aligned.
    /// </summary>
    public static void SetCustomImageDp1(int _imageLength, byte[] _image)
    {
        customImageLengthDP1 = _imageLength;
        customImageDP1 = _image;
    }

    /// <summary>
    /// Returns the stored custom image array itself.
    /// </summary>
    public static byte[] GetCustomImageDp1()
    {
        return customImageDP1;
    }


    /// <summary>
    /// Stores the caller's array; later changes to its elements appear in the next save.
    /// </summary>
    public static void SetPointOfViewDP1(PointOfViewData[] _pointOfView)
    {
        pointOfViewDP1 = _pointOfView;
    }

    public static PointOfViewData[] GetPointOfViewDP1()
    {
        return pointOfViewDP1;
    }

    #endregion SceneThree

    #region SceneFour
    /// <summary>
    /// Same length rule as SetPDF1.
    /// </summary>
    public static void SetPDF2(int _lengthPDF2, byte[] _pdf2)
    {
        lengthPDF2 = _lengthPDF2;
        pdf2 = _pdf2;
    }

    public static byte[] GetDPF2()
    {
        return pdf2;
    }

    
    /// <summary>
    /// Sets toggle, length and image together; _imageLength must equal _image.Length for the file
    /// to read back aligned.
    /// </summary>
    public static void SetCustomImageDp2(int _imageLength, byte[] _image, bool customImageToggle)
    {
        customImageToggleDP2 = customImageToggle;
        customImageLengthDP2 = _imageLength;
        customImageDP2 = _image;
    }

    /// <summary>
    /// Returns the toggle with the image so callers can decide whether to show it.
    /// </summary>
    public static (bool, byte[]) GetCustomImageDp2()
    {
        return (customImageToggleDP2, customImageDP2);
    }

    /// <summary>
    /// Must be called, even with an empty array, before saving.
    /// </summary>
    public static void SetFloatingTextsDP2(FloatingTextData[] _floatingTexts)
    {
        floatingTextsDP2 = _floatingTexts;
    }

    public static FloatingTextData[] GetFloatingTextsDP2()
    {
        return floatingTextsDP2;
    }

    /// <summary>
    /// Circles and rectangles are set together but saved as two separate counted lists, circles
    /// first.
    /// </summary>
    public static void SetStandardShapesDP2(StandardShapeData[] _circleShapes, RectangleShapeData[] _rectangleShapes)
    {
        circleShapesDP2 = _circleShapes;
        rectangleShapesDP2 = _rectangleShapes;
    }
    
    public static (StandardShapeData[], RectangleShapeData[]) GetStandardShapesDP2()
    {
        return (circleShapesDP2, rectangleShapesDP2);
    }

    /// <summary>
    /// Stores the line list; every point array inside it must be 12 bytes long.
    /// </summary>
    public static void SetLineShapeDP2(LineShapeData[] _lineShapes)
    {
        lineShapesDP2 = _lineShapes;
    }

    public static LineShapeData[] GetLineShapeDP2()
    {
        return lineShapesDP2;
    }

    /// <summary>
    /// Stores the free-form list, under the same 12-byte rule for points.
    /// </summary>
    public static void SetFreeFormShapesDP2(FreeFormShapeData[] _freeFormShapes)
    {
        freeFormShapesDP2 = _freeFormShapes;
    }

    public static FreeFormShapeData[] GetFreeFormShapesDP2()
    {
        return freeFormShapesDP2;
    }

    /// <summary>
    /// Stores the DP2 point-of-view list; it must not be null when saving.
    /// </summary>
    public static void SetPointOfViewDP2(PointOfViewData[] _pointOfView)
    {
        pointOfViewDP2 = _pointOfView;
    }

    public static PointOfViewData[] GetPointOfViewDP2()
    {
        return pointOfViewDP2;
    }
    
    /// <summary>
    /// Stores the arrow list; each of its three vectors must be 12 bytes.
    /// </summary>
    public static void SetMeasuringArrowDP2(MeasuringArrowData[] _measuringArrowData)
    {
        measuringArrowDP2 = _measuringArrowData;
    }
    
    public static MeasuringArrowData[] GetMeasuringArrowDP2()
    {
        return measuringArrowDP2;
    }

    /// <summary>
    /// Copies the struct value; only its position array is still shared with the caller.
    /// </summary>
    public static void SetCompassDp2(CompassDp2Data compassDp2Data)
    {
        compassDp2 = compassDp2Data;
    }

    /// <summary>
    /// Returns a copy of the struct, so changing its fields does not change the stored compass.
    /// </summary>
    public static CompassDp2Data GetCompassDp2()
    {
        return compassDp2;
    }
    
    /// <summary>
    /// Sets the pool toggle and slider; the pool position and rotation are set separately by
    /// SetPoolObjDP2.
    /// </summary>
    public static void SetPoolInfoDP2(bool _togglePoolDP2, float _sliderPoolDP2)
    {
        togglePoolDP2 = _togglePoolDP2;
        sliderPoolDP2 = _sliderPoolDP2;
    }
    
    
    public static (bool, float) GetPoolInfoDP2()
    {
        return (togglePoolDP2, sliderPoolDP2);
    }

    /// <summary>
    /// Both arrays are saved raw and read back as 12 bytes each.
    /// </summary>
    public static void SetPoolObjDP2(byte[] _positionPoolDP2, byte[] _rotationPoolDP2)
    {
        positionPoolDP2 = _positionPoolDP2;
        rotationPoolDP2 = _rotationPoolDP2;
    }

    public static (byte[], byte[]) GetPoolObjDP2()
    {
        return (positionPoolDP2, rotationPoolDP2);
    }

    /// <summary>
    /// Saved as the last value of the DP2 section.
    /// </summary>
    public static void SetBottomTextDP2(string value)
    {
        bottomTextDp2 = value;
    }

    public static string GetBottomTextDP2()
    {
        return bottomTextDp2;
    }
    #endregion

    #region SceneFive
    /// <summary>
    /// The five DP3 input strings are saved in this argument order.
    /// </summary>
    public static void SetInputFieldsTextDP3(string areText, string tn1Front, string tn2Front, string tn1Side, string tn2Side)
    {
        areaTextDP3 = areText;
        tn1FrontDP3 = tn1Front;
        tn2FrontDP3 = tn2Front;
        tn1SideDP3 = tn1Side;
        tn2SideDP3 = tn2Side;
    }

    public static (string, string, string, string, string) GetInputFieldsTextDP3()
    {
        return (areaTextDP3, tn1FrontDP3, tn2FrontDP3, tn1SideDP3, tn2SideDP3);
    }

    /// <summary>
    /// Logs both bottom texts and list counts before storing them. A null list throws here at the
    /// Length access, before anything is stored.
    /// </summary>
    public static void SetTextsDP3(string bottomTextFront, FloatingTextData[] floatingTextsFront, string bottomTextSide, FloatingTextData[] floatingTextsSide)
    {
        Debug.Log($"SetTextsDP3: {bottomTextFront} , {floatingTextsFront.Length} : {bottomTextSide} , {floatingTextsSide.Length}");
        bottomTextFrontDp3 = bottomTextFront;
        floatingTextsFrontDP3 = floatingTextsFront;
        bottomTextSideDp3 = bottomTextSide;
        floatingTextsSideDP3 = floatingTextsSide;
    }
    
    public static (string, DataContainer.FloatingTextData[], string, DataContainer.FloatingTextData[]) GetTextsDP3()
    {
        return (bottomTextFrontDp3, floatingTextsFrontDP3, bottomTextSideDp3, floatingTextsSideDP3);
    }

    /// <summary>
    /// Stores the caller's toggle array itself. It needs at least two entries, because saving reads
    /// indexes 0 and 1 and loading writes them into this same array.
    /// </summary>
    public static void SetAdditionalPagesDP3(bool[] toggles, AdditionalPageData[] _additionalPages)
    {
        toggleAdditionalPagesDP3 = toggles;
        additionalPageDataDP3 = _additionalPages;
    }

    /// <summary>
    /// Returns the stored arrays themselves, so a later load updates the toggles the caller holds.
    /// </summary>
    public static (bool[], AdditionalPageData[]) GetAdditionalPagesDP3()
    {
        return (toggleAdditionalPagesDP3, additionalPageDataDP3);
    }
    #endregion

    #region SceneSix
    /// <summary>
    /// Bottom text and floating texts for DP6; the list must be non-null for saving.
    /// </summary>
    public static void SetTextsDP6(string bottomText, FloatingTextData[] floatingTexts)
    {
        bottomTextDp6 = bottomText;
        floatingTextsDP6 = floatingTexts;
    }

    public static (string, FloatingTextData[]) GetTextsDP6()
    {
        return (bottomTextDp6, floatingTextsDP6);
    }

    /// <summary>
    /// Takes the length from the image array itself, so length and bytes always agree. A null image
    /// throws at Length after the toggle has already been stored.
    /// </summary>
    public static void SetSimulationInfoDP6(bool _simulationToggleDp3, byte[] _simulationImageDP3)
    {
        simulationToggleDp6 = _simulationToggleDp3;
        simulationImageLengthDP6 = _simulationImageDP3.Length;
        simulationImageDP6 = _simulationImageDP3;
    }

    public static (bool, byte[]) GetSimulationInfoDP6()
    {
        return (simulationToggleDp6, simulationImageDP6);
    }

    /// <summary>
    /// Same pattern as SetSimulationInfoDP6, for the second image.
    /// </summary>
    public static void SetPhotoOriginalInfoDP6(bool _photoOriginalToggleDp3, byte[] _photoOriginalImageDP3)
    {
        photoOriginalToggleDp6 = _photoOriginalToggleDp3;
        photoOriginalImageLengthDP6 = _photoOriginalImageDP3.Length;
        photoOriginalImageDP6 = _photoOriginalImageDP3;
    }

    public static (bool, byte[]) GetPhotoOriginalInfoDP6()
    {
        return (photoOriginalToggleDp6, photoOriginalImageDP6);
    }

    /// <summary>
    /// Stores the caller's arrays; the two-slot toggle rule applies.
    /// </summary>
    public static void SetAdditionalPagesDP6(bool[] toggles, AdditionalPageData[] _additionalPages)
    {
        toggleAdditionalPagesDP6 = toggles;
        additionalPageDataDP6 = _additionalPages;
    }

    public static (bool[], AdditionalPageData[]) GetAdditionalPagesDP6()
    {
        return (toggleAdditionalPagesDP6, additionalPageDataDP6);
    }
    #endregion

    #region SceneSeven
    /// <summary>
    /// Bottom text and floating texts for DP7.
    /// </summary>
    public static void SetTextsDP7(string bottomText, FloatingTextData[] floatingTexts)
    {
        bottomTextDp7 = bottomText;
        floatingTextsDP7 = floatingTexts;
    }

    public static (string, FloatingTextData[]) GetTextsDP7()
    {
        return (bottomTextDp7, floatingTextsDP7);
    }

    /// <summary>
    /// Length comes from _image.Length; a null image throws after the toggle is set.
    /// </summary>
    public static void SetImageDP7(bool toggle, byte[] _image)
    {
        simulationToggleDp7 = toggle;
        imageLengthDP7 = _image.Length;
        imageDP7 = _image;
    }

    public static (bool, byte[]) GetImageDP7()
    {
        return (simulationToggleDp7, imageDP7);
    }

    /// <summary>
    /// Stores the caller's arrays; the toggle array needs at least two slots.
    /// </summary>
    public static void SetAdditionalPagesDP7(bool[] toggles, AdditionalPageData[] _additionalPages)
    {
        toggleAdditionalPagesDP7 = toggles;
        additionalPageDataDP7 = _additionalPages;
    }

    public static (bool[], AdditionalPageData[]) GetAdditionalPagesDP7()
    {
        return (toggleAdditionalPagesDP7, additionalPageDataDP7);
    }
    #endregion

    #region SceneNine
    /// <summary>
    /// Bottom text and floating texts for DP8.
    /// </summary>
    public static void SetTextsDP8(string bottomText, FloatingTextData[] floatingTexts)
    {
        bottomTextDp8 = bottomText;
        floatingTextsDP8 = floatingTexts;
    }

    public static (string, FloatingTextData[]) GetTextsDP8()
    {
        return (bottomTextDp8, floatingTextsDP8);
    }

    /// <summary>
    /// Length comes from the array, so a null image throws before anything is stored.
    /// </summary>
    public static void SetImageDP8( byte[] _image)
    {
        imageLengthDP8 = _image.Length;
        imageDP8 = _image;
    }

    public static byte[] GetImageDP8()
    {
        return imageDP8;
    }

    /// <summary>
    /// Same rules as the other additional-page setters.
    /// </summary>
    public static void SetAdditionalPagesDP8(bool[] toggles, AdditionalPageData[] _additionalPages)
    {
        toggleAdditionalPagesDP8 = toggles;
        additionalPageDataDP8 = _additionalPages;
    }

    public static (bool[], AdditionalPageData[]) GetAdditionalPagesDP8()
    {
        return (toggleAdditionalPagesDP8, additionalPageDataDP8);
    }

    public static void SetImages(int[] _lengthImage, byte[][] _images)
    {
        
    }

    public static byte[][] GetImages()
    {
        return null;
    }
    #endregion

    /// <summary>
    /// Packs a Vector3 into 12 bytes, with x at offset 0, y at 4 and z at 8, in BitConverter's
    /// machine byte order; Start uses it for its defaults. Example: (1, 0, 0) on a little-endian
    /// machine gives 00 00 80 3F followed by eight zero bytes.
    /// </summary>
    byte[] FormatVector3ToBytes(Vector3 vector3)
    {
        byte[] xBytes = System.BitConverter.GetBytes(vector3.x);
        byte[] yBytes = System.BitConverter.GetBytes(vector3.y);
        byte[] zBytes = System.BitConverter.GetBytes(vector3.z);
        byte[] bytes = new byte[12];
        System.Buffer.BlockCopy(xBytes, 0, bytes, 0, 4);
        System.Buffer.BlockCopy(yBytes, 0, bytes, 4, 4);
        System.Buffer.BlockCopy(zBytes, 0, bytes, 8, 4);
        return bytes;
    }

    /// <summary>
    /// Same layout as the instance helper, callable from static code such as SetMapLocations.
    /// </summary>
    public static byte[] FormatVector3ToBytesStatic(Vector3 vector3)
    {
        byte[] xBytes = System.BitConverter.GetBytes(vector3.x);
        byte[] yBytes = System.BitConverter.GetBytes(vector3.y);
        byte[] zBytes = System.BitConverter.GetBytes(vector3.z);
        byte[] bytes = new byte[12];
        System.Buffer.BlockCopy(xBytes, 0, bytes, 0, 4);
        System.Buffer.BlockCopy(yBytes, 0, bytes, 4, 4);
        System.Buffer.BlockCopy(zBytes, 0, bytes, 8, 4);
        return bytes;
    }

    /// <summary>
    /// Reverses the packing by reading floats at offsets 0, 4 and 8; an array shorter than 12 bytes
    /// makes BitConverter.ToSingle throw.
    /// </summary>
    Vector3 FormatBytesToVector3(byte[] bytes)
    {
        return new Vector3(System.BitConverter.ToSingle(bytes, 0),
                System.BitConverter.ToSingle(bytes, 4),
                System.BitConverter.ToSingle(bytes, 8));
    }

    /// <summary>
    /// Static form of the same unpacking, used by GetMapLocations.
    /// </summary>
    public static Vector3 FormatBytesToVector3Static(byte[] bytes)
    {
        return new Vector3(System.BitConverter.ToSingle(bytes, 0),
                System.BitConverter.ToSingle(bytes, 4),
                System.BitConverter.ToSingle(bytes, 8));
    }
}
