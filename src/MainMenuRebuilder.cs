/*
 * Moves the top-left menu buttons between a vertical column and a horizontal row, placing each one
 * from the first button's starting position and size. Start records that position and size once,
 * and RebuildTopLeftMenu uses them to place button i i steps away, so Start must run before any
 * rebuild or every button lands on the origin.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is designed to change the position of top left buttons in order to gain place for following buttons.
/// </summary>
public class MainMenuRebuilder : MonoBehaviour
{
    #region --Attributes--
    [SerializeField]
    private Image[] topLeftBtns;
    private Vector3 topLeftBtnPos;
    private Rect btnRect;
    #endregion

    #region --Unity Methods
    private void Start()
    {
        // All buttons are spaced using the first button's size, so they are assumed to share one
        // width and height.
        btnRect = topLeftBtns[0].rectTransform.rect;
        topLeftBtnPos = topLeftBtns[0].transform.localPosition;
    }
    #endregion

    /// <summary>
    /// Changes the position of top left buttons.
    /// </summary>
    /// <param name="turnToOrigStage">True if you want to turn buttons back to its original place, false if to position them horisontaly.</param>
    public void RebuildTopLeftMenu(bool turnToOrigStage = false)
    {
        for (int i = 0; i < topLeftBtns.Length; i++)
        {
            // With the first button at (0,0) and a size of 100×40, button 2 goes to (0,-80) when
            // true and to (200,0) when false.
            topLeftBtns[i].transform.localPosition = turnToOrigStage ? topLeftBtnPos + new Vector3(0, -btnRect.height * i) : topLeftBtnPos + new Vector3(btnRect.width * i, 0);
        }
    }
}
