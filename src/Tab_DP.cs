/*
 * Shows one page at a time by cloning an entry of pdfList into pdfContainer and retiring the page
 * shown before it. pdfQueue holds the page currently shown and is seeded with pdfList[0], so each
 * ShowPDF dequeues one previous page and enqueues the new clone. The visualize event shows a page
 * directly, while the image-change and data-load events wait one second first. Handlers are
 * attached in Awake and detached in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tab_DP : MonoBehaviour
{
    [Space]
    [SerializeField] GameObject pdfContainer;
    [SerializeField] List<GameObject> pdfList;
    [Space(10)]
    [SerializeField] List<SetLogoImage> logoImages;

    Queue<GameObject> pdfQueue = new Queue<GameObject>();

    /// <summary>
    /// RefreshPDF and the data-load handler show this index until ShowPDF sets another.
    /// </summary>
    int currentIndex = 1;

    GameObject tempObj;
    Coroutine cor;

    public static event Action<int> OnShowPDF;


    private void Awake()
    {
        pdfQueue.Enqueue(pdfList[0]);
        LaodPhoto.OnChangePDFImage += OpenPDF;
        ButtonControllerDP.OnVisualizeDP += ShowPDF;

        SaveLoadDataController.OnLoadData += ShowPDFRoutine;
    }

    void Start()
    {
        RefreshLogoImages();
    }

    public void RefreshLogoImages()
    {
        StartCoroutine(RefreshLogoImagesRoutine());
        // This logs before any LoadLogo runs, since the routine waits one frame first.
        Debug.Log($"Logo images refreshed: {logoImages.Count}");
    }

    IEnumerator RefreshLogoImagesRoutine()
    {
        yield return null;
        foreach (var logoImage in logoImages)
        {
            logoImage.LoadLogo();
        }
    }

    public void RefreshPDF()
    {
        if (pdfQueue.Count == 0)
        {
            pdfQueue.Enqueue(pdfList[0]);
            ShowPDF(0);
        }
        else
        {
            ShowPDF(currentIndex);
        }

    }

    public void ShowPDF(int index)
    {
        if (pdfQueue.Count == 0)
        {
            pdfQueue.Enqueue(pdfList[0]);
        }
        currentIndex = index;

        OnShowPDF?.Invoke(index);

        tempObj = Instantiate(pdfList[index], pdfContainer.transform);
        tempObj.SetActive(true);
        GameObject previous = pdfQueue.Dequeue();
        // Clones are destroyed; a list entry is only deactivated, and only when it belongs to a
        // loaded scene.
        if (!pdfList.Contains(previous))
        {
            Destroy(previous);
        }
        else if (previous.scene.IsValid())
        {
            previous.SetActive(false);
        }
        pdfQueue.Enqueue(tempObj);
    }

    void ShowPDFRoutine()
    {
        StartCoroutine(WaitTillLoadData(currentIndex));
    }

    IEnumerator WaitTillLoadData(int index)
    {
        yield return new WaitForSeconds(1);
        ShowPDF(index);
    }

    void OpenPDF(int index)
    {
        // Calls that arrive during the one-second wait are dropped, so a burst of image changes
        // shows the page once.
        if (cor == null)
        {
            cor = StartCoroutine(ShowPDFUpdated(index));
        }
    }

    IEnumerator ShowPDFUpdated(int index)
    {
        yield return new WaitForSeconds(1);
        ShowPDF(index);
        cor = null;
    }

    void OnDestroy()
    {
        LaodPhoto.OnChangePDFImage -= OpenPDF;
        ButtonControllerDP.OnVisualizeDP -= ShowPDF;

        SaveLoadDataController.OnLoadData -= ShowPDFRoutine;
    }
}
