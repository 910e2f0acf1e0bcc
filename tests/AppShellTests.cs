using RentaRa.Scriptables;
using RentaRa.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AppShellTests
{
    CompanyInfoInputs company;
    TMP_InputField clientName, city;
    TMP_Text intro;

    void BuildCompanyPanel()
    {
        var canvas = TestScene.Canvas();
        var panel = TestScene.UI("CompanyInfo", canvas, components: typeof(CompanyInfoInputs));
        company = panel.GetComponent<CompanyInfoInputs>();
        foreach (var field in new[] { "clientNameIF", "streetNumberIF", "postalCodeIF", "streetNameIF", "regionIF", "cityIF" })
        {
            var input = TestScene.UI(field, panel.transform, components: typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            TestScene.Set(company, field, input);
        }
        intro = TestScene.UI("IntroPdf", panel.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        TestScene.Set(company, "introPdfText", intro);
        clientName = panel.transform.Find("clientNameIF").GetComponent<TMP_InputField>();
        city = panel.transform.Find("cityIF").GetComponent<TMP_InputField>();
    }

    [Fact]
    public void CompanyInfo_EditedFieldsAreKeptAndShownInThePdfIntro()
    {
        TestScene.Load(BuildCompanyPanel);

        clientName.TypeText("Piscines Azur\n");
        city.TypeText("Nice\n");

        Assert.Equal("Piscines Azur", PlayerPrefs.GetString("SaveCompanyKeySaveID2clientNameIF"));
        Assert.Equal("<b>Piscines Azur</b>\n, \n Nice\n", intro.text);

        TestScene.Reload(BuildCompanyPanel);
        Assert.Equal("Piscines Azur", clientName.text);
        Assert.Equal("<b>Piscines Azur</b>\n, \n Nice\n", intro.text);
    }

    [Fact]
    public void YesNoModal_YesRunsItsActionAndClosesTheModal()
    {
        YesNoModal modal = null;
        Button yes = null;
        TestScene.Load(() =>
        {
            var canvas = TestScene.Canvas();
            var go = TestScene.UI("YesNoModal", canvas, width: 600, height: 400, components: typeof(CanvasGroup));
            go.SetActive(false);
            modal = go.AddComponent<YesNoModal>();
            var content = TestScene.UI("Content", go.transform, width: 500, height: 300);
            TestScene.Set(modal, "uISettings", new UISettings());
            TestScene.Set(modal, "canvasGroup", go.GetComponent<CanvasGroup>());
            TestScene.Set(modal, "contentHolder", content.transform);
            TestScene.Set(modal, "closeButton", TestScene.UI("Close", content.transform, 200, 120, 40, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
            TestScene.Set(modal, "headerText", TestScene.UI("Header", content.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
            var info = TestScene.UI("Info", content.transform, 0, 0, 400, 200, typeof(TextMeshProUGUI));
            TestScene.Set(modal, "infoText", info.GetComponent<TMP_Text>());
            TestScene.Set(modal, "textRect", info.transform);
            TestScene.Set(modal, "scrollLayoutElement", content.AddComponent<LayoutElement>());
            yes = TestScene.UI("Yes", content.transform, -100, -120, 120, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
            TestScene.Set(modal, "yesButton", yes);
            TestScene.Set(modal, "noButton", TestScene.UI("No", content.transform, 100, -120, 120, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
        });
        bool yesDone = false, noDone = false;

        modal.ShowYesNoModal("Quit", "Leave the montage?", () => yesDone = true, () => noDone = true);
        EngineHost.RunFrames(30);
        Assert.True(modal.IsOpened);
        Assert.Equal(1f, modal.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(216f, modal.transform.Find("Content").GetComponent<LayoutElement>().minHeight);

        TestScene.Click(yes.gameObject);
        EngineHost.RunFrames(30);

        Assert.True(yesDone);
        Assert.False(noDone);
        Assert.False(modal.IsOpened);
    }
}
