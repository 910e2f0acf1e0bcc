/*
 * Drives the project browser end to end in a built test scene. Each test builds the game manager
 * and the modals, and most also build the montage scene. It then opens the browser in save, load
 * or custom-pool mode, clicks its rows and boxes, and checks the files on disk and which windows
 * are open. BuildModals sets every serialized reference before it activates the manager, so the
 * manager's startup sees a complete set. Row waits for a named row and places the rows by hand so
 * clicks hit the right one, and Dispose removes every file the four tests can write.
 */
using System;
using System.IO;
using System.Reflection;
using RentaRa;
using RentaRa.Managers;
using RentaRa.Scriptables;
using RentaRa.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnorel.Global;

/// <summary>The project browser (ExplorerWindow) with its rows, rename box and the modals it opens.</summary>
public class ExplorerTests : IDisposable
{
    /// <summary>The save and custom-pool folders are the application's (fixed at first use): leave them as found.</summary>
    public void Dispose()
    {
        // The list holds one path for each file written by a test here: the saved montage, the
        // autosave, and both names of the renamed pool.
        foreach (var path in new[] { StaticStrings.saveFolderPath + "Garden.cub", StaticStrings.autoSaveFilePath,
            StaticStrings.customPoolSaveFilePath + "Kidney.bin", StaticStrings.customPoolSaveFilePath + "Oval.bin" })
            File.Delete(path);
    }

    static T Fill<T>(T c) where T : Component => AppShellTests.Fill(c);

    /// <summary>
    /// The object is deactivated before AddComponent, so the modal starts hidden and Unity holds
    /// back its Awake until something opens it.
    /// </summary>
    static T Modal<T>(Transform canvas, string name) where T : Component
    {
        var go = TestScene.UI(name, canvas, 0, 0, 1900, 1060);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    /// <summary>The modals manager with the browser (a row prefab, its rename box), the info and confirm boxes.</summary>
    static void BuildModals()
    {
        AppShellTests.cell = 0;
        // The montage scene may already hold a Canvas, and it is reused if so. Either way every
        // modal ends up under the object named Canvas, which is where Part looks for them.
        var canvas = GameObject.Find("Canvas")?.transform ?? TestScene.Canvas();
        var managerGo = new GameObject("ModalsManager");
        // The manager stays inactive while its references are set below, so its Awake cannot run
        // against empty fields.
        managerGo.SetActive(false);
        var manager = managerGo.AddComponent<ModalsManager>();
        var prefabs = new GameObject("Prefabs");
        // The prefab holder is inactive, so the row template exists only to be cloned and never
        // shows or takes clicks.
        prefabs.SetActive(false);
        var row = Fill(TestScene.UI("ExplorerSaveItem", prefabs.transform, 0, 0, 600, 100, typeof(ExplorerSaveItem)).GetComponent<ExplorerSaveItem>());
        var window = Modal<ExplorerWindow>(canvas, "ExplorerWindow");
        TestScene.Set(window, "explorerSaveItemPrefab", row);
        TestScene.Set(window, "explorerSpawnParent", TestScene.UI("Rows", window.transform, 0, -250, 600, 100).transform);
        var rename = Fill(Modal<ExplorerRenameModal>(canvas, "ExplorerRenameModal"));
        // The rename box and the browser hold references to each other, and both links are set
        // here.
        TestScene.Set(rename, "explorerWindow", window);
        TestScene.Set(window, "explorerRenameModal", rename);
        TestScene.Set(window, "autoSaveItem", Fill(TestScene.UI("AutoSaveItem", window.transform, 0, -400, 600, 100, typeof(ExplorerSaveItem)).GetComponent<ExplorerSaveItem>()));
        TestScene.Set(manager, "explorerModal", Fill(window));
        TestScene.Set(manager, "infoModal", Fill(Modal<InfoBoxModal>(canvas, "InfoBoxModal")));
        TestScene.Set(manager, "confirmCancelModal", Fill(Modal<ConfirmCancelModal>(canvas, "ConfirmCancelModal")));
        // Activation comes last, after the browser, info box and confirm box are all assigned.
        managerGo.SetActive(true);
    }

    static void Montage()
    {
        MontageTests.BuildMontageScene();
        // The background image stops catching raycasts, so it does not swallow clicks meant for
        // the browser's buttons drawn above it.
        GameObject.Find("backgroundImage").GetComponent<RawImage>().raycastTarget = false;
        BuildModals();
    }

    static void StartMontage()
    {
        TestScene.Load(() => MontageTests.BuildGameManager());
        // Registering the builder lets any later load of the Montage scene, including one
        // triggered by opening a project, rebuild the same objects.
        EngineHost.RegisterScene(StaticStrings.SceneNames.Montage, Montage);
        TestScene.Reload(Montage);
        // The 64 by 48 photo gives the saved project a background whose width the load test checks
        // afterward.
        MontageController.sm.SetBackground(MontageTests.Photo(64, 48), false, "/photos/garden.jpg");
    }

    static Transform Window => ModalsManager.Instance.ExplorerWindow.transform;

    static Transform Part(string path) => GameObject.Find("Canvas").transform.Find(path);

    /// <summary>Waits until the browser lists the row of that name (other tests' projects may share the folder).</summary>
    static Transform Row(string name)
    {
        Transform row = null;
        // The wait fails the test if no row with that exact name shows up within the limit of 300.
        Assert.True(EngineHost.RunUntil(() => (row = FindRow(name)) != null, 300));
        EngineHost.RunFrames(30);
        var rows = Window.Find("Rows");
        for (int i = 0; i < rows.childCount; i++)
            ((RectTransform)rows.GetChild(i)).anchoredPosition = new Vector2(0, -110 * i); // the list's layout group
        return row;
    }

    static Transform FindRow(string name)
    {
        // This returns the first row whose name text matches exactly, or null when none does.
        foreach (Transform row in Window.Find("Rows"))
            if (row.Find("nameText").GetComponent<TMP_Text>().text == name) return row;
        return null;
    }

    [Fact]
    public void Explorer_SavesTheMontageUnderANewName_ThenOpensItFromItsRow()
    {
        StartMontage();

        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Save);
        EngineHost.RunFrames(30);
        Window.Find("saveNameInput").GetComponent<TMP_InputField>().TypeText("Garden");
        // Saving under a new name writes Garden.cub and closes the browser, as the asserts below
        // check.
        TestScene.Click(Window.Find("saveButton").gameObject);
        EngineHost.RunFrames(30);

        Assert.True(File.Exists(StaticStrings.saveFolderPath + "Garden.cub"));
        Assert.False(ModalsManager.Instance.ExplorerWindow.IsOpened);

        // an empty montage, then the project opened from the browser
        TestScene.Reload(Montage);
        // After the reload the montage has no background, so the width check at the end can only
        // pass if the project really loaded.
        Assert.False(MontageController.sm.HasBackground);
        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Load);
        TestScene.Click(Row("Garden").Find("loadButton").gameObject);
        var loading = GameManager.Instance.transform.Find("LoadingIndicator").gameObject;
        // The loading indicator is on right after the click. It turns off only once appState
        // reaches Montage.
        Assert.True(loading.activeSelf);
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 200));
        Assert.False(loading.activeSelf);

        Assert.Equal(64, MontageController.sm.Background.width);
        // The opened file is also kept as the project's quicksave path.
        Assert.Equal(StaticStrings.saveFolderPath + "Garden.cub", PC.objMontage.m_quicksave_project);
    }

    [Fact]
    public void Explorer_RefusesATakenName_AndOverwritesARowOnlyAfterConfirm()
    {
        StartMontage();
        // The project is saved straight from the montage controller, before the browser opens, so
        // the browser lists it at once.
        PC.objMontage.StartCoroutine(PC.objMontage.SaveInGame("Garden"));
        var garden = StaticStrings.saveFolderPath + "Garden.cub";
        var before = new DateTime(2026, 1, 1, 9, 0, 0);
        // A fixed write time is stamped on the file, so any later rewrite shows up as a newer
        // timestamp.
        File.SetLastWriteTime(garden, before);

        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Save);
        var row = Row("Garden");
        Window.Find("saveNameInput").GetComponent<TMP_InputField>().TypeText("Garden");
        TestScene.Click(Window.Find("saveButton").gameObject);
        EngineHost.RunFrames(30);
        Assert.Equal("A project with this name already exists.", Part("InfoBoxModal/infoText").GetComponent<TMP_Text>().text);
        // A taken name typed into the box only shows the info message. The file keeps its stamped
        // time, so nothing was written.
        Assert.Equal(before, File.GetLastWriteTime(garden));
        TestScene.Click(Part("InfoBoxModal/closeButton").gameObject);
        EngineHost.RunFrames(30);
        Assert.False(Part("InfoBoxModal").gameObject.activeSelf);
        Assert.True(ModalsManager.Instance.ExplorerWindow.IsOpened);

        // the row's button asks before it replaces the project: cancel, then confirm
        TestScene.Click(row.Find("loadButton").gameObject);
        Assert.Equal("Do you want to replace the project 'Garden'", Part("ConfirmCancelModal/infoText").GetComponent<TMP_Text>().text);
        // The second button cancels: the file is left untouched and the browser stays open.
        TestScene.Click(Part("ConfirmCancelModal/secondButton").gameObject);
        EngineHost.RunFrames(30);
        Assert.Equal(before, File.GetLastWriteTime(garden));
        Assert.True(ModalsManager.Instance.ExplorerWindow.IsOpened);

        TestScene.Click(row.Find("loadButton").gameObject);
        // The first button confirms. The project is rewritten with a newer time and the browser
        // closes.
        TestScene.Click(Part("ConfirmCancelModal/firstButton").gameObject);
        EngineHost.RunFrames(30);
        Assert.True(File.GetLastWriteTime(garden) > before);
        Assert.False(ModalsManager.Instance.ExplorerWindow.IsOpened);
    }

    [Fact]
    public void Explorer_DeletedProjectsNameCanBeSavedAgain()
    {
        StartMontage();
        PC.objMontage.StartCoroutine(PC.objMontage.SaveInGame("Garden"));
        var garden = StaticStrings.saveFolderPath + "Garden.cub";

        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Save);
        TestScene.Click(Row("Garden").Find("deleteButton").gameObject);
        // Deleting also asks first, and the first button confirms it.
        TestScene.Click(Part("ConfirmCancelModal/firstButton").gameObject);
        EngineHost.RunFrames(30);
        Assert.False(File.Exists(garden));

        Window.Find("saveNameInput").GetComponent<TMP_InputField>().TypeText("Garden");
        TestScene.Click(Window.Find("saveButton").gameObject);
        EngineHost.RunFrames(30);
        Assert.True(File.Exists(garden));
        // With the file gone, the same name saves without any info box.
        Assert.False(Part("InfoBoxModal").gameObject.activeSelf);
        Assert.False(ModalsManager.Instance.ExplorerWindow.IsOpened);
    }

    [Fact]
    public void Explorer_ListsCustomPools_AndRenamesOneAsAPoolAfterAName()
    {
        // No montage scene is loaded here, only the game manager and the modals.
        TestScene.Load(() => { MontageTests.BuildGameManager(); BuildModals(); });
        Directory.CreateDirectory(StaticStrings.customPoolSaveFilePath);
        // The pool file is written in the order the browser reads it: the file version, the folder
        // value, the context data model with a 256 by 144 thumbnail, then an int zero.
        using (var writer = new BinaryWriter(File.Create(StaticStrings.customPoolSaveFilePath + "Kidney.bin")))
        {
            writer.Write(PoolDesignerUI.FileVersion);
            writer.Write(PoolDesignerUI.CustomPoolFolder);
            new ContextDataModel { m_thumbnail = new Texture2D(256, 144) }.SaveContextDataModel(writer);
            writer.Write(0);
        }

        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.CustomPoolSave);
        var row = Row("Kidney");
        // The width of 256 shows the row's icon came from the file's thumbnail.
        Assert.Equal(256, row.Find("iconImage").GetComponent<RawImage>().texture.width);

        TestScene.Click(row.Find("renameButton").gameObject);
        EngineHost.RunFrames(30);
        var rename = Part("ExplorerRenameModal");
        Assert.Equal("Kidney", rename.Find("placeHolderText").GetComponent<TMP_Text>().text);
        // Clicking rename with nothing typed leaves the box open and shows its input border.
        TestScene.Click(rename.Find("renameButton").gameObject);
        Assert.True(rename.Find("inputBorderHolder").gameObject.activeSelf);
        Assert.True(rename.gameObject.activeSelf);

        rename.Find("inputField").GetComponent<TMP_InputField>().TypeText("Oval");
        TestScene.Click(rename.Find("renameButton").gameObject);
        // This waits until the list shows the renamed row.
        Row("Oval");

        Assert.True(File.Exists(StaticStrings.customPoolSaveFilePath + "Oval.bin"));
        Assert.False(File.Exists(StaticStrings.customPoolSaveFilePath + "Kidney.bin"));
        // FindRow is used here because Row would fail its assert while waiting for a row that
        // should be gone.
        Assert.Null(FindRow("Kidney"));
        Assert.False(rename.gameObject.activeSelf);
    }
}
