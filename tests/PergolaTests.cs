using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PergolaTests
{
    // A part of the pergola prefab (beam, corner, foot, gizmo): a mesh of 0.1 m.
    static GameObject Part(string name, float size = 0.1f)
    {
        var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        go.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-size / 2, -0.05f, -0.05f), new Vector3(size / 2, 0.05f, 0.05f) } };
        go.GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();
        go.SetActive(false);
        return go;
    }

    // The pergola as the library prefab holds it: the configurator and its "Frame" colour function.
    static FunctionConf_PergolaAutoFeet Pergola(string name)
    {
        var go = new GameObject(name);
        var paf = go.AddComponent<FunctionConf_PergolaAutoFeet>();
        paf.MeshBeam = Part("beam");
        paf.MeshCorner = Part("corner");
        paf.MeshFeet = Part("feet");
        paf.MeshGizmo = Part("gizmo");
        paf.MatFrame = new Material(Shader.Find("Standard")) { name = "matFrame" };
        paf.WidthMin = 1; paf.WidthMax = 10; paf.DepthMin = 1; paf.HeightMin = 1; paf.HeightMax = 3;
        paf.beamSizeW = 0.1f; paf.beamSizeH = 0.2f; paf.feetSize = 0.1f;
        go.AddComponent<ObjData>();
        var pd = go.AddComponent<Function_PergolaDesigner>();
        pd.FunctionName = "Frame";
        return paf;
    }

    static FunctionConf_PergolaAutoFeet first, second;

    static void BuildScene()
    {
        new GameObject("MainScene");
        new GameObject("ObjInteraction", typeof(ObjInteraction));
        first = Pergola("Pergola(Clone)");
        second = Pergola("Pergola(Clone)");
    }

    [Fact]
    public void SaveLoad_PergolaComesBackFromTheProjectFile()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        Assert.Single(first.BaysDict);
        var bay = first.GetBayByIndex(0);
        Assert.NotNull(first.RootFrame.Find(bay.Name + "_beam_N"));

        first.CreateEastBay(bay);
        first.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
        first.Height = 2.8f;
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        var stream = new MemoryStream();
        first.Save(new BinaryWriter(stream));
        stream.Position = 0;
        second.Load(new BinaryReader(stream));
        EngineHost.RunFrames(3);

        Assert.Equal(FunctionConf_PergolaAutoFeet.PergolaMode.Expert, second.Mode);
        Assert.Equal(2.8f, second.Height);
        Assert.Equal(2, second.BaysDict.Count);
        Assert.Equal(first.FeetsDict.Keys, second.FeetsDict.Keys);
        foreach (var b in second.BaysDict.Values)
            Assert.NotNull(second.RootFrame.Find(b.Name + "_beam_N"));
    }

    [Fact]
    public void CopyConfiguration_OtherPergolaTakesBaysFeetAndHeight()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        first.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
        first.CreateNorthBay(first.GetBayByIndex(0));
        first.Height = 2.2f;
        first.GenerateCR(true);
        EngineHost.RunFrames(3);
        var foot = first.FeetsDict.Values.First();
        foot.Hidden = true;
        foot.Elevation = 0.3f;

        var config = first.GetComponent<ObjData>().GetFunctionsConfiguration();
        second.GetComponent<ObjData>().ApplyFunctionsConfiguration(config);
        EngineHost.RunFrames(3);

        Assert.Equal(FunctionConf_PergolaAutoFeet.PergolaMode.Expert, second.Mode);
        Assert.Equal(2.2f, second.Height);
        Assert.Equal(first.BaysDict.Keys.OrderBy(k => k), second.BaysDict.Keys.OrderBy(k => k));
        Assert.True(second.FeetsDict[foot.Name].Hidden);
        Assert.Equal(0.3f, second.FeetsDict[foot.Name].Elevation);
        Assert.Same(first.MatFrame, second.MatFrame);
    }

    [Fact]
    public void Frame_WidthOfAColumnSizesItsBaysAndPlacesTheNextColumn()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        first.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
        var bay = first.GetBayByIndex(0);
        var east = first.CreateEastBay(bay);
        first.ResizeWidthInDepth(bay.PosW, 4.2f);
        first.ResizeDepthInWidth(bay.PosD, 3.0f);
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        Assert.Equal(4.2f, bay.Width);
        Assert.Equal(3.0f, east.Depth);
        Assert.Equal(4.2f, east.Pos3D.x - bay.Pos3D.x, 3);
        var beam = first.RootFrame.Find(bay.Name + "_beam_N");
        Assert.Equal((4.2f - 2 * first.beamSizeW) * 10, beam.localScale.x, 1);
        Assert.Equal(13, first.FeetsDict.Count);
    }

    [Fact]
    public void ColorCharts_AreReadFromTheLibraryConfiguration()
    {
        TestScene.Load(() =>
        {
            BuildScene();
            var library = new OSLib(1, "1", "", "pergolas", Path.Combine(TestScene.DataPath, "StreamingAssets", "os3d_pergola"));
            first.GetComponent<ObjData>().ObjectModel = new OSLibObject(7, "pergola", "", "", library, null, null, null, false);
            first.GetComponent<Function_PergolaDesigner>().ConfigurationName = "Pergola_conf";
        });
        var frame = first.GetFuncPD("Frame");
        EngineHost.RunUntil(() => frame.ColorChart != null, 20);

        Assert.Equal(3, frame.ColorChartNbColors);
        Assert.Equal(1, frame.ColorChartNbMaterials);
        var frostmatt = frame.GetColorChart("frostmatt");
        Assert.Equal(new[] { 1, 2 }, frostmatt.Select(c => c.ID));
        Assert.Equal("Gris anthracite 7016", frostmatt[1].Title);
        Assert.Equal(new Color32(56, 62, 66, 255), (Color32)frame.ColorChart[2].Color);
        Assert.Equal("Corten", frame.GetColorChart("architectural").Single().Title);
        Assert.Equal("matCorten", frame.ColorChart[10].FileName);
    }

    [Fact]
    public void Load_RefusesANewerSaveVersionAndKeepsThePergola()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(2.0f);
        writer.Write((int)FunctionConf_PergolaAutoFeet.PergolaMode.Expert);
        stream.Position = 0;

        first.Load(new BinaryReader(stream));

        Assert.Equal(FunctionConf_PergolaAutoFeet.PergolaMode.SingleBay, first.Mode);
        Assert.Single(first.BaysDict);
        Assert.Equal(4, stream.Position);
    }

    [Fact]
    public void Blades_TurnWithThe90ButtonAndTakeTheOpening()
    {
        Blade_PAF blades = null;
        TestScene.Load(() =>
        {
            BuildScene();
            blades = first.gameObject.AddComponent<Blade_PAF>();
            blades.meshRefS = Part("bladeS");
            blades.meshRefP = Part("bladeP");
            blades.refMat = new Material(Shader.Find("Standard")) { name = "matBlade" };
            blades.bladeS = 4.5f; blades.bladeP = 4.5f; blades.bladeW = 0.2f;
            blades.angleOpenMin = 0; blades.angleOpenMax = 120;
            first.gameObject.AddComponent<Function_PergolaDesigner>().FunctionName = "Blade";
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        var root = first.RootPivot.Find("blade");
        Assert.Equal(Mathf.FloorToInt((3.55f - 0.1f) / 0.2f), root.childCount);

        blades.BladesOrientation = !blades.BladesOrientation;
        PergolaAutoFeetEvents.FireBladesDirChange(blades.BladesOrientation);
        blades.BladesOpening = 45;
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        Assert.Equal(Mathf.FloorToInt((3.25f - 0.1f) / 0.2f), root.childCount);
        var blade = root.Find(bay.Name + "_blade_00");
        Assert.Equal(45, blade.localEulerAngles.x, 2);
        Assert.Equal(3.45f, blade.localScale.x, 3);
    }

    [Fact]
    public void Feet_MiddleFootShownRaisedAndMovedAlongItsSide()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        var north = first.GetFeetBySide(bay, FunctionConf_PergolaAutoFeet.NorthSide);
        var nw = first.GetFeetBySide(bay, FunctionConf_PergolaAutoFeet.NorthWestSide);
        var ne = first.GetFeetBySide(bay, FunctionConf_PergolaAutoFeet.NorthEastSide);
        Assert.True(north.Hidden);
        Assert.False(north.go3D.GetComponent<Renderer>().enabled);

        north.Hidden = false;
        north.Elevation = 0.5f;
        north.DeltaPosition = 0.25f;
        first.GenerateCR(false);
        EngineHost.RunFrames(3);
        float x25 = north.go3D.transform.localPosition.x;
        north.DeltaPosition = 0.75f;
        first.GenerateCR(false);
        EngineHost.RunFrames(3);

        Assert.True(north.go3D.GetComponent<Renderer>().enabled);
        Assert.Equal((first.Height - 0.5f) * 10, north.go3D.transform.localScale.y, 3);
        float span = ne.go3D.transform.localPosition.x - nw.go3D.transform.localPosition.x - 2 * first.feetSize;
        Assert.Equal(span * 0.5f, north.go3D.transform.localPosition.x - x25, 3);
    }

    [Fact]
    public void Fanlight_BuiltInSegmentsOnAFreeSideAndDroppedWhenTheSideIsTooLong()
    {
        Fanlight_PAF fanlight = null;
        TestScene.Load(() =>
        {
            BuildScene();
            fanlight = first.gameObject.AddComponent<Fanlight_PAF>();
            fanlight.meshRef = Part("fanlight", 1f);
            fanlight.meshRef.SetActive(true);
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        Assert.True(fanlight.TestFanlightSide(bay, FunctionConf_PergolaAutoFeet.NorthSide));

        fanlight.SetFanlightData(bay, FunctionConf_PergolaAutoFeet.NorthSide, new Fanlight_PAF.PergolaFanlightData { Active = true });
        first.GenerateCR(true);
        EngineHost.RunFrames(3);
        var root = first.RootPivot.Find("fanlight");
        Assert.Equal(4, root.childCount);
        Assert.Equal((3.55f - 2 * first.feetSize) / 4, root.Find(bay.Name + "_N0").localScale.x, 3);

        first.ResizeWidthInDepth(bay.PosW, 7f);
        first.GenerateCR(true);
        EngineHost.RunFrames(3);
        Assert.Equal(0, root.childCount);
        Assert.False(fanlight.GetFanlightData(bay, FunctionConf_PergolaAutoFeet.NorthSide).Active);
    }

    [Fact]
    public void Blind_OnOneSideBuiltAndSavedWithThePergola()
    {
        Blind_PAF blind = null;
        TestScene.Load(() =>
        {
            BuildScene();
            foreach (var p in new[] { first, second })
            {
                var b = p.gameObject.AddComponent<Blind_PAF>();
                b.meshRef = Part("blind", 1f); b.extensionRef = Part("box"); b.ballastRef = Part("ballast");
                b.trackIntRef = Part("trackInt"); b.trackExtRef = Part("trackExt");
                b.meshRef.SetActive(true);
                b.MatBlind = new Material(Shader.Find("Standard")) { name = "matBlind" };
                b.unwinderH = 0.2f; b.widthMax = 6; b.widthMinT = 0.5f; b.widthMinC = 0.5f; b.heightMax = 3;
                p.gameObject.AddComponent<Function_PergolaDesigner>().FunctionName = "Blind";
                if (p == first) blind = b;
            }
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        blind.SetBlindData(bay, FunctionConf_PergolaAutoFeet.SouthSide, new Blind_PAF.PergolaBlindData { Active = true, Opening = 0.5f });
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        var panel = first.RootPivot.Find("blind").Find(bay.Name + "_S");
        Assert.NotNull(panel);
        Assert.Equal((first.Height - 0.2f) * 0.5f, panel.localScale.y, 3);

        var stream = new MemoryStream();
        first.Save(new BinaryWriter(stream));
        stream.Position = 0;
        second.Load(new BinaryReader(stream));
        EngineHost.RunFrames(3);
        var bay2 = second.GetBayByIndex(0);
        Assert.True(second.GetComponent<Blind_PAF>().GetBlindData(bay2, FunctionConf_PergolaAutoFeet.SouthSide).Active);
        Assert.NotNull(second.RootPivot.Find("blind").Find(bay2.Name + "_S"));
    }

    [Fact]
    public void TubeSpots_SwitchedOnWithTheNightMode()
    {
        TubeSpot_PAF spots = null;
        TestScene.Load(() =>
        {
            BuildScene();
            new GameObject("Montage", typeof(MontageController), typeof(SceneControl));
            var blades = first.gameObject.AddComponent<Blade_PAF>();
            blades.meshRefS = Part("bladeS");
            blades.meshRefP = Part("bladeP");
            blades.bladeS = 4.5f; blades.bladeP = 4.5f; blades.bladeW = 0.2f;
            spots = first.gameObject.AddComponent<TubeSpot_PAF>();
            spots.MeshBeam = Part("tube");
            spots.MeshSpot = Part("spot");
            spots.MeshSpot.SetActive(true);
            new GameObject("light", typeof(Light)).transform.parent = spots.MeshSpot.transform;
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        spots.SetTubeSpotData(bay, new TubeSpot_PAF.PergolaTubeSpotData { Active = true });
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        var lights = spots.RootTubeSpot.GetComponentsInChildren<Light>(true);
        Assert.Equal(3, lights.Length);
        Assert.All(lights, l => Assert.False(l.enabled));

        UsefullEvents.FireNightMode(true);
        Assert.All(lights, l => Assert.True(l.enabled));
    }
}
