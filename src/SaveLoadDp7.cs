/*
 * Saves and restores additional pages, an image with its toggle, and the first page's text with
 * floating texts through DataContainer. Load and Save handle the same three records, and Clear
 * empties the section text inputs, the tab and the additional pages.
 */
using RentaRa.Mode2d;
using UnityEngine;

public class SaveLoadDp7 : MonoBehaviour, ISaveLoadInterface
{
    [SerializeField]
    private SectionTextInputHolder textInputHolder;

    [SerializeField]
    private Tab_DP7 tab_DP7;

    [SerializeField]
    private Tab_DpAdditionalPage additionalPage;

    public void Clear()
    {
        textInputHolder.ClearAllText();
        tab_DP7.Clear();
        additionalPage.Clear();
    }

    public void Load()
    {
        (bool[] isUsed, DataContainer.AdditionalPageData[] saveData) = DataContainer.GetAdditionalPagesDP7();
        additionalPage.SetAdditionalPagesSaveData(isUsed, saveData);

        (bool isToggleOn, byte[] imageBytes) = DataContainer.GetImageDP7();
        tab_DP7.LoadSavedImage(isToggleOn, imageBytes);

        (string text, DataContainer.FloatingTextData[] page1Data) = DataContainer.GetTextsDP7();
        additionalPage.SetSaveDataPage1(text, page1Data, 0);

    }

    public void Save()
    {
        (bool[] isUsed, DataContainer.AdditionalPageData[] saveData) = additionalPage.GetAdditionalPagesSaveData();
        DataContainer.SetAdditionalPagesDP7(isUsed, saveData);
        // Toggle and image bytes are read from the tab separately but stored as one record, which
        // Load passes back together to LoadSavedImage.
        DataContainer.SetImageDP7(tab_DP7.GetToggleValue(), tab_DP7.GetImageData());
        (string text, DataContainer.FloatingTextData[] page1Data) = additionalPage.GetSaveDataPage1(0);
        DataContainer.SetTextsDP7(text, page1Data);
    }
}
