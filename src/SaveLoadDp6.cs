/*
 * Stores and restores additional pages, simulation data, original photo data and one page of texts
 * through DataContainer, each image record with its own toggle. Load and Save touch the same four
 * records in a different order, and no record depends on another. Clear empties the section text
 * inputs, the tab and the additional pages.
 */
using RentaRa.Mode2d;
using UnityEngine;

public class SaveLoadDp6 : MonoBehaviour, ISaveLoadInterface
{
    [SerializeField]
    private SectionTextInputHolder textInputHolder;

    [SerializeField]
    private Tab_DP6 tabDp6;

    [SerializeField]
    private Tab_DpAdditionalPage additionalPage;
    public void Clear()
    {
        textInputHolder.ClearAllText();
        tabDp6.Clear();
        additionalPage.Clear();
    }

    public void Load()
    {
        (bool[] isUsed, DataContainer.AdditionalPageData[] saveData) = DataContainer.GetAdditionalPagesDP6();
        additionalPage.SetAdditionalPagesSaveData(isUsed, saveData);

        (bool isToggleOn ,byte[] simulationBytes) = DataContainer.GetSimulationInfoDP6();
        // The toggle travels with its bytes, so the tab restores the visibility and the data
        // together.
        tabDp6.SetSimulationSavedData(isToggleOn, simulationBytes);

        (bool isToggleOn2, byte[] photOriginalBytes) = DataContainer.GetPhotoOriginalInfoDP6();
        tabDp6.SetOriginalPhotoSavedData(isToggleOn2, photOriginalBytes);

        (string text, DataContainer.FloatingTextData[] page1Data) = DataContainer.GetTextsDP6();
        // Only slot 0 of the additional pages carries text here.
        additionalPage.SetSaveDataPage1(text, page1Data, 0);
    }

    public void Save()
    {
        (bool[] isUsed, DataContainer.AdditionalPageData[] saveData) = additionalPage.GetAdditionalPagesSaveData();
        DataContainer.SetAdditionalPagesDP6(isUsed, saveData);
				(bool isToggleOn2, byte[] photOriginalBytes) = tabDp6.GetOriginalPhotoSavedData();
				DataContainer.SetPhotoOriginalInfoDP6(isToggleOn2, photOriginalBytes);
				(bool isToggleOn, byte[] simulationBytes) = tabDp6.GetSimulationSavedData();
				DataContainer.SetSimulationInfoDP6(isToggleOn, simulationBytes);
				(string text, DataContainer.FloatingTextData[] page1Data) = additionalPage.GetSaveDataPage1(0);
        DataContainer.SetTextsDP6(text, page1Data);
    }
}
