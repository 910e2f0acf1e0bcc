/*
 * Saves and restores a page made of two additional pages, their texts with floating texts, and
 * five input-field strings held by Dp3ShapesController. Save stamps page indices 2 and 3 onto the
 * first two additional-page records before storing them, and Load hands the stored records back as
 * they are. Clear passes on to both controllers.
 */
using RentaRa.Mode2d;
using UnityEngine;
using UnityEngine.UI;

public class SaveLoadDP3 : MonoBehaviour, ISaveLoadInterface
{
    [SerializeField]
    private Dp3ShapesController dp3ShapesController;

    [SerializeField]
    private Tab_DpAdditionalPage additionalPage;


    public void Load()
    {
        (bool[] isUsed, DataContainer.AdditionalPageData[] saveData) = DataContainer.GetAdditionalPagesDP3();
        additionalPage.SetAdditionalPagesSaveData(isUsed, saveData);
        (string text1, DataContainer.FloatingTextData[] page1Data, string text2, DataContainer.FloatingTextData[] page2Data) = DataContainer.GetTextsDP3();
        additionalPage.SetSaveDataPage1(text1, page1Data, 0);
        // The same setter serves both pages; the last argument picks slot 0 or 1.
        additionalPage.SetSaveDataPage1(text2, page2Data, 1);

        (string text, string topText, string middleText, string section1Text, string section3Text) = DataContainer.GetInputFieldsTextDP3();
        dp3ShapesController.SetInputFieldsTextDP3(text, topText, middleText, section1Text, section3Text);
    }



    public void Save()
    {
        (bool[] isUsed, DataContainer.AdditionalPageData[] saveData) = additionalPage.GetAdditionalPagesSaveData();
        // At least two records are required; index 0 is stored as page 2 and index 1 as page 3,
        // whatever indices the page controller returned.
        saveData[0].pageIndex = 2;
        saveData[1].pageIndex = 3;
        DataContainer.SetAdditionalPagesDP3(isUsed,saveData);
        (string text1, DataContainer.FloatingTextData[] page1) = additionalPage.GetSaveDataPage1(0);
        (string text2, DataContainer.FloatingTextData[] page2) = additionalPage.GetSaveDataPage1(1);
        DataContainer.SetTextsDP3(text1, page1, text2, page2);

        (string text, string topText, string middleText, string section1Text, string section3Text) = dp3ShapesController.GetInputFieldsTextDP3();
        DataContainer.SetInputFieldsTextDP3(text, topText, middleText, section1Text, section3Text);

    }




    public void Clear()
    {
        dp3ShapesController.Clear();
        additionalPage.Clear();
    }




}
