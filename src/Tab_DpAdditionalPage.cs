/*
 * Controls a three-page view where page 1 is always available, while pages 2 and 3 are switched on
 * by toggles and can receive photos through loadPhoto. _activatedPageIndex records the viewed page
 * as 0, 1 or 2. The view buttons and toggles set this index together with the matching
 * ActivatePage call on pdfAdditionalPagesHolder, then call ReActivatePageIndicator to move the
 * selection marker and refresh the bottom input text. The save and restore methods gather each
 * page's bottom text, floating text data and image bytes, and put them back through
 * sectionTextInputHolder and pdfAdditionalPagesHolder.
 */
using RentaRa.Mode2d;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Tab_DpAdditionalPage : MonoBehaviour
{
    [SerializeField] private LaodPhoto loadPhoto;
    [SerializeField] private RectTransform sizeRefrenceRect;

    [SerializeField] private PdfAdditionalPagesHolder pdfAdditionalPagesHolder;
    [SerializeField] private SectionTextInputHolder sectionTextInputHolder;

    [Space, SerializeField] private Button viewPageButton1;
    [SerializeField] private GameObject selectedFirstPageIndicator;


    [Header("Additional Page 2")]
    [SerializeField] private Toggle additionalPageToggle2;
    [SerializeField] private Button changePhotoButton2;
    [SerializeField] private Button viewPageButton2;
    [SerializeField] private CanvasGroup cvPageButton2;
    [SerializeField] private GameObject selectedSecondPageIndicator;

    [SerializeField] private TMP_Text bottomTextPage2;
    [SerializeField] private RectTransform floatingTextHolderPage2;

    [Header("Additional Page 3")]
    [SerializeField] private Toggle additionalPageToggle3;
    [SerializeField] private Button changePhotoButton3;
    [SerializeField] private Button viewPageButton3;
    [SerializeField] private CanvasGroup cvPageButton3;
    [SerializeField] private GameObject selectedThirdPageIndicator;

    [SerializeField] private TMP_Text bottomTextPage3;
    [SerializeField] private RectTransform floatingTextHolderPage3;

    /// <summary>
    /// Holds the index of the viewed page: 0 for page 1, 1 for page 2, 2 for page 3. Any other
    /// value would leave the indicators as they are.
    /// </summary>
    private int _activatedPageIndex;


    private void Start()
    {
        // Falls back to a LaodPhoto on a parent object when none is assigned in the inspector.
        if (loadPhoto == null)
        {
            loadPhoto = GetComponentInParent<LaodPhoto>();
        }


        // Enabling page 2 jumps to it. Disabling it moves to page 3 only if page 3 is enabled and
        // page 1 was not the viewed page; otherwise it returns to page 1. For example, viewing
        // page 2 (index 1) with page 3 on, turning page 2 off gives index 2 and activates page 3.
        // Viewing page 1 (index 0) keeps page 1.
        additionalPageToggle2.onValueChanged.AddListener(value =>
        {
            pdfAdditionalPagesHolder.Page2Enabled = value;

            if (value)
            {
                pdfAdditionalPagesHolder.ActivatePage2();
                _activatedPageIndex = 1;
                ReActivatePageIndicator();
            }
            else
            {
                if (additionalPageToggle3.isOn && _activatedPageIndex != 0)
                {
                    _activatedPageIndex = 2;
                    pdfAdditionalPagesHolder.ActivatePage3();
                }
                else
                {
                    _activatedPageIndex = 0;
                    pdfAdditionalPagesHolder.ActivatePage1();
                }

                ReActivatePageIndicator();
            }

            // The view button is disabled and dimmed to 30% opacity while its page is off.
            viewPageButton2.interactable = value;
            cvPageButton2.alpha = value ? 1f : 0.3f;
        });

        // Mirrors the page 2 listener: disabling page 3 falls back to page 2 when that page is on
        // and the view was not on page 1, and otherwise falls back to page 1.
        additionalPageToggle3.onValueChanged.AddListener(value =>
        {
            pdfAdditionalPagesHolder.Page3Enabled = value;

            if (value)
            {
                pdfAdditionalPagesHolder.ActivatePage3();
                _activatedPageIndex = 2;
                ReActivatePageIndicator();
            }
            else
            {
                if (additionalPageToggle2.isOn && _activatedPageIndex != 0)
                {
                    _activatedPageIndex = 1;
                    pdfAdditionalPagesHolder.ActivatePage2();
                }
                else
                {
                    _activatedPageIndex = 0;
                    pdfAdditionalPagesHolder.ActivatePage1();
                }

                ReActivatePageIndicator();
            }

            viewPageButton3.interactable = value;
            cvPageButton3.alpha = value ? 1f : 0.3f;
        });


        viewPageButton1.onClick.AddListener(() =>
        {
            pdfAdditionalPagesHolder.ActivatePage1();
            _activatedPageIndex = 0;
            ReActivatePageIndicator();
        });

        viewPageButton2.onClick.AddListener(() =>
        {
            pdfAdditionalPagesHolder.ActivatePage2();
            _activatedPageIndex = 1;
            ReActivatePageIndicator();
        });

        viewPageButton3.onClick.AddListener(() =>
        {
            pdfAdditionalPagesHolder.ActivatePage3();
            _activatedPageIndex = 2;
            ReActivatePageIndicator();
        });


        // Setting the toggle fires its listener only if it was off. Pressing the view button
        // afterwards makes sure page 2 is shown either way.
        changePhotoButton2.onClick.AddListener(() =>
        {
            loadPhoto.ChangeImage(pdfAdditionalPagesHolder.page2Image, value =>
            {
                if (value)
                {
                    additionalPageToggle2.isOn = true;
                    viewPageButton2.onClick?.Invoke();
                }

            }, sizeRefrenceRect);
        });

        changePhotoButton3.onClick.AddListener(() =>
        {
            loadPhoto.ChangeImage(pdfAdditionalPagesHolder.page3Image, value =>
            {
                if (value)
                {
                    additionalPageToggle3.isOn = true;
                    viewPageButton3.onClick?.Invoke();
                }
            }, sizeRefrenceRect);
        });
    }

    public void ViewFirstPage()
    {
        viewPageButton1.onClick?.Invoke();
    }

    /// <summary>
    /// Shows the indicator that matches _activatedPageIndex and hides the other two, then asks
    /// sectionTextInputHolder to update the bottom input text for the new page.
    /// </summary>
    private void ReActivatePageIndicator()
    {
        switch (_activatedPageIndex)
        {
            case 0:
                selectedFirstPageIndicator.SetActive(true);
                selectedSecondPageIndicator.SetActive(false);
                selectedThirdPageIndicator.SetActive(false);
                break;
            case 1:
                selectedFirstPageIndicator.SetActive(false);
                selectedSecondPageIndicator.SetActive(true);
                selectedThirdPageIndicator.SetActive(false);
                break;
            case 2:
                selectedFirstPageIndicator.SetActive(false);
                selectedSecondPageIndicator.SetActive(false);
                selectedThirdPageIndicator.SetActive(true);
                break;
        }

        sectionTextInputHolder.UpdateBottomInputFiledText();
    }



    /// <summary>
    /// index selects a holder pair from sectionTextInputHolder. Item1 is searched, including
    /// inactive children, for ReSizableInputTextRect components, and Item2 supplies the bottom
    /// text. The result has one entry per floating text, so an empty holder gives an empty array.
    /// </summary>
    public (string bottomText, DataContainer.FloatingTextData[] floatingTexts) GetSaveDataPage1(int index = 0)
    {
        var saveHolder = sectionTextInputHolder.GetHoldersWithIndex(index);
        ReSizableInputTextRect[] floatingTexts = saveHolder.Item1.GetComponentsInChildren<ReSizableInputTextRect>(true);
        DataContainer.FloatingTextData[] floatingTextsData = new DataContainer.FloatingTextData[floatingTexts.Length];
        for (int i = 0; i < floatingTexts.Length; i++)
        {
            floatingTextsData[i] = floatingTexts[i].GetSaveData();
        }

        return (saveHolder.Item2.text, floatingTextsData);
    }

    public void SetSaveDataPage1(string bottomText, DataContainer.FloatingTextData[] floatingTextData, int index = 0)
    {
        sectionTextInputHolder.SetBottomText(bottomText, index);
        sectionTextInputHolder.SpawnSavedText(floatingTextData, index);
    }


    public (bool[] togglesValue, DataContainer.AdditionalPageData[] additionalPageData) GetAdditionalPagesSaveData()
    {
        // Toggle states are stored in page order: element 0 is page 2 and element 1 is page 3.
        bool[] togglesValue = new[] { additionalPageToggle2.isOn, additionalPageToggle3.isOn };

        // Slot 0 holds page 2 and slot 1 holds page 3. Their pageIndex values of 1 and 2 are the
        // indices later passed to SpawnSavedText on restore.
        DataContainer.AdditionalPageData[] pageData = new DataContainer.AdditionalPageData[2];
        pageData[0].bottomText = bottomTextPage2.text;
        var imageBytes2 = GetCustomImageBytes(pdfAdditionalPagesHolder.page2Image);
        // imageLength is taken from the encoded bytes, so a page without a Texture2D records a
        // length of 1.
        pageData[0].imageLength = imageBytes2.Length;
        pageData[0].image = imageBytes2;

        ReSizableInputTextRect[] floatingTexts2 = floatingTextHolderPage2.GetComponentsInChildren<ReSizableInputTextRect>(true);
        pageData[0].floatingTexts = new DataContainer.FloatingTextData[floatingTexts2.Length];
        for (int i = 0; i < floatingTexts2.Length; i++)
        {
            pageData[0].floatingTexts[i] = floatingTexts2[i].GetSaveData();
        }
        pageData[0].pageIndex = 1;


        pageData[1].bottomText = bottomTextPage3.text;
        var imageBytes3 = GetCustomImageBytes(pdfAdditionalPagesHolder.page3Image);
        pageData[1].imageLength = imageBytes3.Length;
        pageData[1].image = imageBytes3;

        ReSizableInputTextRect[] floatingTexts3 = floatingTextHolderPage3.GetComponentsInChildren<ReSizableInputTextRect>(true);
        pageData[1].floatingTexts = new DataContainer.FloatingTextData[floatingTexts3.Length];
        for (int i = 0; i < floatingTexts3.Length; i++)
        {
            pageData[1].floatingTexts[i] = floatingTexts3[i].GetSaveData();
        }
        pageData[1].pageIndex = 2;

        return (togglesValue, pageData);
    }

    /// <summary>
    /// Expects at least two entries in each array, in the order written by
    /// GetAdditionalPagesSaveData. Each chained assignment sets the toggle first, which may fire
    /// its listener and change the viewed page, and then copies the same value to the view button
    /// and to the holder's enabled flag.
    /// </summary>
    public void SetAdditionalPagesSaveData(bool[] togglesValue, DataContainer.AdditionalPageData[] additionalPageData)
    {
        pdfAdditionalPagesHolder.Page2Enabled = viewPageButton2.interactable = additionalPageToggle2.isOn = togglesValue[0];
        pdfAdditionalPagesHolder.Page3Enabled = viewPageButton3.interactable = additionalPageToggle3.isOn = togglesValue[1];

        // Alpha is set here because the listener that normally sets it does not fire when isOn
        // keeps its value.
        cvPageButton2.alpha = togglesValue[0] ? 1f : 0.3f;
        cvPageButton3.alpha = togglesValue[1] ? 1f : 0.3f;

        bottomTextPage2.text = additionalPageData[0].bottomText;
        bottomTextPage3.text = additionalPageData[1].bottomText;

        // Resolved again here, so restoring does not depend on Start having run first.
        if (loadPhoto == null)
        {
            loadPhoto = GetComponentInParent<LaodPhoto>();
        }

        // Each image is decoded into a new texture, which LoadImage resizes to the stored image,
        // and is then fitted within the reference rect's size.
        Texture2D customImageTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
        customImageTexture.LoadImage(additionalPageData[0].image);
        customImageTexture.Apply();

        loadPhoto.ResizeImageWithMaxConstraints(pdfAdditionalPagesHolder.page2Image, customImageTexture, sizeRefrenceRect.sizeDelta.x, sizeRefrenceRect.sizeDelta.y);

        Texture2D customImageTexture3 = new Texture2D(1, 1, TextureFormat.RGB24, false);
        customImageTexture3.LoadImage(additionalPageData[1].image);
        customImageTexture3.Apply();

        loadPhoto.ResizeImageWithMaxConstraints(pdfAdditionalPagesHolder.page3Image, customImageTexture3, sizeRefrenceRect.sizeDelta.x, sizeRefrenceRect.sizeDelta.y);

        // pageIndex (1 or 2 as saved) tells sectionTextInputHolder which page's holder receives
        // the floating texts.
        sectionTextInputHolder.SpawnSavedText(additionalPageData[0].floatingTexts, additionalPageData[0].pageIndex);
        sectionTextInputHolder.SpawnSavedText(additionalPageData[1].floatingTexts, additionalPageData[1].pageIndex);
    }

    /// <summary>
    /// Turning both toggles off runs their listeners. The index is then forced to 0, so the
    /// indicator ends on page 1 whichever page was viewed. Both image rects are reset to the
    /// reference width and a fixed height of 408.
    /// </summary>
    public void Clear()
    {
        additionalPageToggle2.isOn = false;
        additionalPageToggle3.isOn = false;
        _activatedPageIndex = 0;
        ReActivatePageIndicator();
        pdfAdditionalPagesHolder.Clear();
        pdfAdditionalPagesHolder.page2Image.rectTransform.sizeDelta = new Vector2(sizeRefrenceRect.sizeDelta.x, 408);
        pdfAdditionalPagesHolder.page3Image.rectTransform.sizeDelta = new Vector2(sizeRefrenceRect.sizeDelta.x, 408);
    }

    #region private methods

    /// <summary>
    /// Returns a one-byte array, never null, when the texture is missing or is not a Texture2D.
    /// </summary>
    private byte[] GetCustomImageBytes(RawImage rawImage)
    {
        if (rawImage.texture is Texture2D tex)
        {
            return tex.EncodeToPNG();
        }

        return new byte[1];
    }

    #endregion
}
