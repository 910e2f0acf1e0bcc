/*
 * Shows or hides a warning circle in response to MovableObjectScript.OnBlinkCircle. A true value
 * starts a coroutine that toggles the image once per second. A false value, or an inactive object,
 * stops the coroutine and hides the image. Only one blink loop runs at a time because every start
 * stops the previous coroutines first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blinks the red circle image on and off while an object is larger than the rotating circle.
/// </summary>
public class CircleBlinker : MonoBehaviour
{
    [SerializeField]
    private Image circleImage;

    #region --Unity Methods--
    void Awake()
    {
        // The subscription stays in place while the object is inactive, so OnDestroy is the only
        // place it is removed.
        MovableObjectScript.OnBlinkCircle += BlinkCircle;
    }
    #endregion

    #region  --Methods--
    /// <summary>
    /// If there is an object that has larger dimention than our rotating circle, then we blink the circle, trying to show that
    /// this circle should be adjusted. Otherwise, the circle stops blinking and is hidden.
    /// </summary>
    /// <param name="isActive">True or False if the circle is smaller than object or other way</param>
    private void BlinkCircle(bool isActive)
    {
        // Unity cannot start a coroutine on an inactive GameObject, so in that case this takes the
        // stop path instead.
        if (isActive && gameObject.activeInHierarchy)
        {
            StartBlinking();
        }
        else StopBlinking();
    }

    /// <summary>
    /// Stops the coroutine in this class
    /// </summary>
    private void StopBlinking()
    {
        StopAllCoroutines();
        // Stopping the coroutine may leave the image on mid-cycle, so it is hidden explicitly.
        circleImage.enabled = false;
    }

    /// <summary>
    /// Method for starting coroutine, if don't call coroutines through this function
    /// different coroutines are going to be applied on same task if called more times.
    /// </summary>
    private void StartBlinking()
    {
        // Without this step, repeated true events would each start a loop and the toggles would
        // overlap.
        StopAllCoroutines();
        StartCoroutine(BlinkCircleRoutine());
    }
    
    /// <summary>
    /// This function is used to allow circle image shown and turned off repetitively.
    /// </summary>
    private IEnumerator BlinkCircleRoutine()
    {
        // Each cycle lasts two seconds, one second shown and one hidden. It runs until it is
        // stopped or the object is disabled.
        while (true)
        {
            circleImage.enabled = true;
            yield return new WaitForSeconds(1f);
            circleImage.enabled = false;
            yield return new WaitForSeconds(1f);
        }

    }

    /// <summary>
    /// If object is destroyed, it is better to Unsubscribe it from Events it's subscribed to. 
    /// This method is called on program exit.
    /// </summary>
    private void OnDestroy()
    {
        MovableObjectScript.OnBlinkCircle -= BlinkCircle;
    }
    #endregion
}
