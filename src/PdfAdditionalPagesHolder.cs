/*
 * Switches which of three page holders is visible and resets the second and third page images to a
 * default texture. ActivatePage maps 1, 2 and 3 to the single-page methods, each showing one
 * holder and hiding the other two; any other index does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PdfAdditionalPagesHolder : MonoBehaviour
{
    [SerializeField] private GameObject page1Holder;

    [Space]

    [SerializeField] private GameObject page2Holder;
    public RawImage page2Image;

    [Space]

    [SerializeField] private GameObject page3Holder;
    public RawImage page3Image;

    [Space]
    [SerializeField] private Texture2D defaultTexture;
    [HideInInspector] public bool Page2Enabled = false;
    [HideInInspector] public bool Page3Enabled = false;

    public void ActivatePage(int index)
    {
        switch (index)
        {
            case 1:
                ActivatePage1();
                break;
            case 2:
                ActivatePage2();
                break;
            case 3:
                ActivatePage3();
                break;
            default:
                break;
        }
    }

    public void ActivatePage1()
    {
        page1Holder.SetActive(true);
        page2Holder.SetActive(false);
        page3Holder.SetActive(false);
    }

    public void ActivatePage2()
    {
        page1Holder.SetActive(false);
        page2Holder.SetActive(true);
        page3Holder.SetActive(false);
    }

    public void ActivatePage3()
    {
        page1Holder.SetActive(false);
        page2Holder.SetActive(false);
        page3Holder.SetActive(true);
    }

    /// <summary>
    /// Unlike the single-page methods, this can show pages 2 and 3 together and never hides page 1;
    /// page 1 is switched on only when both flags are false.
    /// </summary>
    public void ActivateNormalPage(bool page2, bool page3)
    {
        page2Holder.SetActive(page2);
        page3Holder.SetActive(page3);

        if (!(page2 || page3))
        {
            page1Holder.SetActive(true);
        }
    }

    /// <summary>
    /// Returns to page 1 alone and puts the default texture back on both extra page images.
    /// </summary>
    public void Clear()
    {
        ActivatePage1();
        page2Image.texture = defaultTexture;
        page3Image.texture = defaultTexture;
    }
}
