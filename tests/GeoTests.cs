using System.IO;
using RentaRa.Managers;
using RentaRa.Mode2d.GeoLocation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GeoTests
{
    GeoLocationView view;
    TMP_InputField postalCode, section, number;
    TMP_Dropdown town, dp1Scale, dp2Scale, dp1View, dp2View;
    Button search, seeDp1;
    GeoMapUiController mainDp1, mainDp2, dp1Map, dp2Map;

    // The 2D mode's geolocation panel with its inputs, the DP1/DP2 controls and the four map views.
    void BuildGeoPanel()
    {
        new GameObject("AppSettings", typeof(AppSettingsLoader));
        var canvas = TestScene.Canvas();
        var panel = TestScene.UI("GeoLocation", canvas, 0, 0, 800, 600, typeof(GeoLocationView));
        view = panel.GetComponent<GeoLocationView>();
        T Field<T>(string field, params System.Type[] types) where T : Component
        {
            var c = TestScene.UI(field, panel.transform, components: types).GetComponent<T>();
            TestScene.Set(view, field, c);
            return c;
        }
        Field<TMP_Text>("headerText", typeof(TextMeshProUGUI));
        Field<RectTransform>("mapRect");
        search = Field<Button>("searchButton", typeof(Image), typeof(Button));
        ((RectTransform)search.transform).anchoredPosition = new Vector2(340, 270);
        postalCode = Field<TMP_InputField>("postalCodeInput", typeof(TMP_InputField));
        town = Field<TMP_Dropdown>("townDropDown", typeof(TMP_Dropdown));
        section = Field<TMP_InputField>("parcelSectionInput", typeof(TMP_InputField));
        number = Field<TMP_InputField>("parcelNumberInput", typeof(TMP_InputField));
        mainDp1 = Map(panel.transform, "mainMenuGeoControllerDp1");
        mainDp2 = Map(panel.transform, "mainMenuGeoControllerDp2");
        dp1Map = Map(panel.transform, "dp1GeoMapUiController");
        dp2Map = Map(panel.transform, "dp2GeoMapUiController");
        TestScene.Set(view, "loadingIndicator", TestScene.UI("Loading", panel.transform));
        Field<Slider>("loadingSlider", typeof(Slider));
        Field<TMP_Text>("loadingText", typeof(TextMeshProUGUI));
        dp1Scale = Field<TMP_Dropdown>("dp1ScaleDropdown", typeof(TMP_Dropdown));
        dp1View = Field<TMP_Dropdown>("dp1ViewDropdown", typeof(TMP_Dropdown));
        seeDp1 = Field<Button>("seeDp1Button", typeof(Button));
        TestScene.Set(view, "selectedDp1Indicator", TestScene.UI("Dp1Selected", panel.transform));
        dp2Scale = Field<TMP_Dropdown>("dp2ScaleDropdown", typeof(TMP_Dropdown));
        dp2View = Field<TMP_Dropdown>("dp2ViewDropdown", typeof(TMP_Dropdown));
        Field<Button>("seeDp2Button", typeof(Button));
        TestScene.Set(view, "selectedDp2Indicator", TestScene.UI("Dp2Selected", panel.transform));
    }

    GeoMapUiController Map(Transform parent, string field)
    {
        var container = TestScene.UI(field, parent, 0, 0, 400, 300, typeof(GeoMapUiController));
        var image = TestScene.UI("Map", container.transform, 0, 0, 400, 300, typeof(RawImage));
        var map = container.GetComponent<GeoMapUiController>();
        TestScene.Set(map, "mapContainer", (RectTransform)container.transform);
        TestScene.Set(map, "mapRect", (RectTransform)image.transform);
        TestScene.Set(map, "rawImage", image.GetComponent<RawImage>());
        TestScene.Set(view, field, map);
        return map;
    }

    static Server.HttpServer LoadWithServer(System.Action build)
    {
        TestScene.Load(() => { });
        var server = TestScene.StartServer(out string url);
        TestScene.SetSetting("Geo.SearchUrl", url + "/geocodage");
        TestScene.SetSetting("Geo.OrthophotoWmsUrl", url + "/wms-r");
        TestScene.SetSetting("Geo.CadastreWmsUrl", url + "/scpc");
        TestScene.Reload(build);
        return server;
    }

    void SearchParcel()
    {
        postalCode.TypeText("13100");
        Assert.True(EngineHost.RunUntil(() => town.options.Count == 2, 200000));
        section.TypeText("ab\n");
        number.TypeText("0042\n");
        TestScene.Click(search.gameObject);
    }

    static bool Loaded(GeoMapUiController map) => map.GetImageTexture() != null;

    [Fact]
    public void PostalCode_ListsItsTowns()
    {
        using (LoadWithServer(BuildGeoPanel))
        {
            postalCode.TypeText("13100");
            Assert.True(EngineHost.RunUntil(() => town.options.Count > 0, 200000));
            Assert.Equal(new[] { "Aix-en-Provence", "Le Tholonet" }, town.options.ConvertAll(o => o.text));
        }
    }

    [Fact]
    public void ParcelSearch_LoadsTheDp1SatelliteAndDp2CadastreMaps()
    {
        using (LoadWithServer(BuildGeoPanel))
        {
            SearchParcel();
            Assert.True(EngineHost.RunUntil(() => Loaded(mainDp1) && Loaded(dp1Map) && Loaded(dp2Map), 200000));
            var dp1 = (Texture2D)dp1Map.GetImageTexture();
            var dp2 = (Texture2D)dp2Map.GetImageTexture();
            Assert.Equal((2191, 2375), (dp1.width, dp1.height));
            Assert.Equal((2191, 2375), (dp2.width, dp2.height));
            Assert.Equal(new Color32(40, 120, 50, 255), (Color32)dp1.GetPixel(25, 25));
            Assert.Equal(new Color32(250, 245, 235, 255), (Color32)dp2.GetPixel(25, 25));
            Assert.Same(dp1, mainDp1.GetImageTexture());
            Assert.True(seeDp1.interactable);
        }
    }

    [Fact]
    public void SavedInputs_AreClearedThenLoadedAndSearchedAgain()
    {
        using (LoadWithServer(BuildGeoPanel))
        {
            postalCode.TypeText("13100");
            Assert.True(EngineHost.RunUntil(() => town.options.Count == 2, 200000));
            section.TypeText("ab\n");
            number.TypeText("0042\n");
            dp2Scale.value = 2;
            view.Save();

            view.Clear();
            Assert.Equal(("", "", ""), (postalCode.text, section.text, number.text));
            Assert.Empty(town.options);
            Assert.Equal(300, view.GetCurrentDp2Scale());

            view.Load();
            Assert.Equal(("13100", "ab", "0042"), (postalCode.text, section.text, number.text));
            Assert.Equal(200, view.GetCurrentDp2Scale());
            Assert.True(EngineHost.RunUntil(() => Loaded(dp1Map) && Loaded(dp2Map), 200000));
            Assert.Equal("Aix-en-Provence", town.options[town.value].text);
        }
    }

    [Fact]
    public void LoadedMap_IsPannedByDraggingInsideItsContainer()
    {
        using (LoadWithServer(BuildGeoPanel))
        {
            SearchParcel();
            Assert.True(EngineHost.RunUntil(() => Loaded(mainDp1), 200000));
            var corners = new Vector3[4];
            ((RectTransform)mainDp1.transform).GetWorldCorners(corners);
            var centre = (Vector2)((corners[0] + corners[2]) * 0.5f);
            EngineHost.SetMousePosition(centre);
            EngineHost.SetMouseButton(0, true);
            EngineHost.RunFrames(1);
            EngineHost.SetMousePosition(centre + new Vector2(50, -30));
            EngineHost.RunFrames(1);
            EngineHost.SetMouseButton(0, false);
            EngineHost.RunFrames(1);
            Assert.Equal(new Vector2(50, -30), (Vector2)mainDp1.GetImageRect().localPosition);
        }
    }

    [Fact]
    public void SearchWithoutSection_IsRefusedAndLoadsNoMap()
    {
        using (LoadWithServer(BuildGeoPanel))
        {
            postalCode.TypeText("13100");
            Assert.True(EngineHost.RunUntil(() => town.options.Count == 2, 200000));
            number.TypeText("0042\n");
            TestScene.Click(search.gameObject);
            EngineHost.RunFrames(100);
            Assert.False(seeDp1.interactable);
            Assert.Null(dp1Map.GetImageTexture());
        }
    }
}
