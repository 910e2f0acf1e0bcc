using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShelterTests
{
    static Function_ShelterDesigner shelter;

    /// <summary>The montage objects the shelter needs: "MainScene" with the designer UI, the designer menus' holder,
    /// and a shelter placed from the library (ObjData with its model, Function_ShelterDesigner set as in its prefab).</summary>
    static void BuildShelterScene() => BuildShelterScene("Abri");

    static void BuildShelterScene(string configuration)
    {
        new GameObject("MainScene").AddComponent<NewShelterDesignerUI>();
        var mainWithLibs = new GameObject("MainWithLibs");
        var menus = new GameObject("NewGUIMenus");
        menus.transform.SetParent(mainWithLibs.transform);
        new GameObject("ShelterDesigner").transform.SetParent(menus.transform);

        var library = new OSLib(7, "1", "1", "Shelters", Path.Combine(Application.streamingAssetsPath, "os3d_shelter_designer"));
        var model = new OSLibObject(70, "dynamicShelter", "Valsara", "", library, null, new OSLibModules("Valsara"),
            new OSLibCategory(1, null, true, 1, ""), false);
        var limit = new GameObject("Limit");
        limit.SetActive(false);
        var go = new GameObject("Abri");
        go.AddComponent<ObjData>().ObjectModel = model;
        shelter = go.AddComponent<Function_ShelterDesigner>();
        TestScene.Set(shelter, "ConfigurationName", configuration);
        TestScene.Set(shelter, "Limit", limit);
        TestScene.Set(shelter, "Id", 3);
    }

    static void WaitGenerated()
    {
        EngineHost.RunUntil(() => UsefullData.k_InitializingObject == 0 && !shelter.IsGenerating
            && shelter.Shelter.Count > 0 && shelter.Shelter.All(se => se.go3D != null), 200);
        EngineHost.RunFrames(2);
    }

    static string Modules(Function_ShelterDesigner f) => string.Join(" ", f.Shelter.Select(se => se.Type + se.Size + "." + se.Style));

    [Fact]
    public void Start_ReadsTheLibraryConfigurationAndBuildsTheModules()
    {
        TestScene.Load(BuildShelterScene);
        WaitGenerated();

        Assert.Equal("f1.1 b1.1 b1.1 f1.2", Modules(shelter));
        Assert.All(shelter.Shelter, se => Assert.Equal(shelter.transform, se.go3D.transform.parent));
        Assert.Equal("f_01_01_Valsara", shelter.Shelter[0].go3D.name.Replace("(Clone)", ""));
        Assert.Equal("Door", shelter.ThumbnailsFrontsTitles["f_xx_02_Valsara"]);
        Assert.Equal("Classic", shelter.ThumbnailsElementsTitles["b_xx_01_Valsara"]);
        Assert.Equal(new[] { "01_01_Valsara", "01_02_Valsara" }, shelter.FacadesFileNames[1]);
        Assert.Equal(new[] { "02", "02" }, shelter.BlocsTitles[2]);
        Assert.Equal(180f, shelter.SELimitRight.go3D.transform.localEulerAngles.y, 3);
        Assert.Equal(shelter.transform, shelter.SELimitLeft.go3D.transform.parent);
        Assert.Equal(0, UsefullData.k_InitializingObject);
    }

    [Fact]
    public void SaveThenLoad_RestoresTheModulesAndTheAnimation()
    {
        TestScene.Load(BuildShelterScene);
        WaitGenerated();
        shelter.AddShelterElement(1, "Valsara", "b", 2, 2);
        WaitGenerated();
        shelter.Shelter[3].LockedToPrevious = true;
        shelter.PosAnimation = 0.25f;
        var stream = new MemoryStream();
        shelter.Save(new BinaryWriter(stream));

        TestScene.Reload(BuildShelterScene);
        WaitGenerated();
        Assert.Equal("f1.1 b1.1 b1.1 f1.2", Modules(shelter));
        stream.Position = 0;
        shelter.Load(new BinaryReader(stream));
        WaitGenerated();

        Assert.Equal("f1.1 b1.1 b1.1 f1.2 b2.2", Modules(shelter));
        Assert.True(shelter.Shelter[3].LockedToPrevious);
        Assert.Equal(0.25f, shelter.PosAnimation);
        Assert.Equal("b_02_02_Valsara", shelter.Shelter[4].go3D.name.Replace("(Clone)", ""));
        Assert.Equal(5, shelter.transform.Cast<Transform>().Count(t => t.name.Contains("_Valsara")));
        Assert.Equal("LeftLimit", shelter.SELimitLeft.Type);
        Assert.NotNull(shelter.SELimitLeft.go3D);
    }

    [Fact]
    public void Start_WithoutConfigurationInTheLibrary_LeavesAnEmptyShelterAndEndsTheInitialisation()
    {
        TestScene.Load(() => BuildShelterScene("Pergola"));
        EngineHost.RunFrames(20);

        Assert.Empty(shelter.Shelter);
        Assert.Empty(shelter.ThumbnailsFrontsTitles);
        Assert.Equal(0, UsefullData.k_InitializingObject);
        Assert.Equal(shelter.transform, shelter.SELimitRight.go3D.transform.parent);
    }
}
