/*
 * Manages the Display Panel tab buttons and the shared title text. A tab index arrives from a
 * button click or from LaodPhoto.OnChangePDFImage and goes through
 * TurnOnOneButtonAndTunrOffOthers. That method sets the title from dpTitles and broadcasts the
 * static OnOneButtonActivate so every ButtonColorChangerDP can update its highlight.
 * SaveTheLastTab stores an index, and VisualizePreviousDP replays it and also raises
 * OnVisualizeDP.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class holds and controls Display Panel tab buttons
/// </summary>
public class ButtonControllerDP : MonoBehaviour
{
    #region --Attributes--
    [SerializeField]
    private List<Button> buttonList;
    [SerializeField]
    private Text dpTitle;
    private List<string> dpTitles;
    private int visualisePDIndex;

    /// <summary>
    /// When DP2D button is clicked or on program start, this event is invoked to turn "one" button on, and to revert other off.
    /// </summary>
    public static event Action<int> OnOneButtonActivate;
    /// <summary>
    /// Event invoked when "Visualise PD" button is clicked. This calls event that Changes the image.
    /// </summary>
    public static event Action<int> OnVisualizeDP;
    #endregion

    #region --Unity Methods--
    void Awake()
    {
        // Tab 1 is used as the starting tab until SaveTheLastTab stores another one.
        visualisePDIndex = 1;
        LaodPhoto.OnChangePDFImage += TurnOnOneButtonAndTunrOffOthers;
        foreach (var button in buttonList)
        {
            // Every button in the list must carry a ButtonColorChangerDP, otherwise GetComponent
            // returns null and this line throws.
            button.GetComponent<ButtonColorChangerDP>().OnClickButton += TurnOnOneButtonAndTunrOffOthers;
        }

        // Titles shown for each tab index
        dpTitles = new List<string>
        {
            "DP1 - PLAN DE SITUATION",
            "DP1 - PLAN DE SITUATION",
            "DP2 - PLAN DE MASSE",
            "DP3 - PLAN DE COUPE",
            "DP5 - ASPECT EXTERIEUR",
            "DP6 - SIMULATION 3D",
            "DP7 - ENVIRONNEMENT PROCHE",
            "DP8 - ENVIRONNEMENT LOINTAIN"
        };
    }

    /// <summary>
    /// Start runs after every Awake has run, so all button scripts are already subscribed when tab
    /// 1 is broadcast. The title text is not changed here.
    /// </summary>
    void Start()
    {
        OnOneButtonActivate?.Invoke(1);
    }
    #endregion

    #region --Methods--
    private void TurnOnOneButtonAndTunrOffOthers(int index)
    {
        if (dpTitle != null)
        {
            // Indices must fall within 0–7. Index 2 gives "DP2 - PLAN DE MASSE", and index 4 gives
            // the DP5 title.
            dpTitle.text = dpTitles[index];
        }

        OnOneButtonActivate?.Invoke(index);
    }

    /// <summary>
    /// The method that is called when "Visualise PD" button is clicked. 
    /// </summary>
    public void VisualizePreviousDP()
    {
        // The highlight and title are updated first, and then listeners of OnVisualizeDP receive
        // the same index.
        TurnOnOneButtonAndTunrOffOthers(visualisePDIndex);
        OnVisualizeDP?.Invoke(visualisePDIndex);
    }

    /// <summary>
    /// This method is called when some button is clicked. So the it is used for showing, that this button is active
    /// </summary>
    /// <param name="dpIndex">The last active button index</param>
    public void SaveTheLastTab(int dpIndex)
    {
        // The index is only stored here. Nothing is highlighted until VisualizePreviousDP is
        // called.
        visualisePDIndex = dpIndex;
    }

    /// <summary>
    /// This is called when program is quitted. If object is destroyed during runtime, because of some reason
    /// it prevents errors.
    /// </summary>
    void OnDestroy()
    {
        LaodPhoto.OnChangePDFImage -= TurnOnOneButtonAndTunrOffOthers;
        foreach (var button in buttonList)
        {
            button.GetComponent<ButtonColorChangerDP>().OnClickButton -= TurnOnOneButtonAndTunrOffOthers;
        }
    }
    #endregion
}
