/*
 * Saves and restores additional pages, one image and the first page's text through DataContainer;
 * the image is stored as bytes alone, with no toggle. Clear resets the section text inputs, the
 * tab and the additional pages.
 */
using RentaRa.Mode2d;
using UnityEngine;
using UnityEngine.UI;

public class SaveLoadDp8 : MonoBehaviour, ISaveLoadInterface
{
    [SerializeField]
    private SectionTextInputHolder textInputHolder;

    [SerializeField]
    private Tab_DP8 tab_DP8;

    [SerializeField]
    private Tab_DpAdditionalPage additionalPage;

    public void Clear()
    {
        textInputHolder.ClearAllText();
        tab_DP8.Clear();
        additionalPage.Clear();
    }

    public void Load()
    {
        (bool[] isUsed, DataContainer.AdditionalPageData[] saveData) = DataContainer.GetAdditionalPagesDP8();
        additionalPage.SetAdditionalPagesSaveData(isUsed, saveData);

        byte[] imageBytes = DataContainer.GetImageDP8();
        // Bytes go to the tab exactly as stored; any handling of empty data is left to
        // LoadSavedImage.
        tab_DP8.LoadSavedImage(imageBytes);




        (string text, DataContainer.FloatingTextData[] page1Data) = DataContainer.GetTextsDP8();
        additionalPage.SetSaveDataPage1(text, page1Data, 0);
    }

    public void Save()
    {
        (bool[] isUsed, DataContainer.AdditionalPageData[] saveData) = additionalPage.GetAdditionalPagesSaveData();
        DataContainer.SetAdditionalPagesDP8(isUsed, saveData);
        DataContainer.SetImageDP8(tab_DP8.GetImageData());

        (string text, DataContainer.FloatingTextData[] page1Data) = additionalPage.GetSaveDataPage1(0);
        DataContainer.SetTextsDP8(text, page1Data);
    }
}
