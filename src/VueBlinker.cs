/*
 * Blinks one of several view images in response to MovableObjectScript.OnBlinkVue, subscribing in
 * Awake and unsubscribing in OnDestroy. A blink request while the object is active first stops the
 * running coroutine, which resets the previous image to passive. It then records the new index and
 * starts a loop that alternates the active and passive sprites. A stop request, or any request
 * while inactive, stops the coroutines and sets the image at the new index to passive.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class VueBlinker : MonoBehaviour
{
    [SerializeField] private Image[] vueImage;  
    [SerializeField] private Sprite activeSprite;
    [SerializeField] private Sprite passiveSprite;

    private int activeIndex;

    private void Awake()
    {
        MovableObjectScript.OnBlinkVue += BlinkVue;
    }

    private void BlinkVue(int index, bool isActive)
    {
        if (isActive && gameObject.activeSelf)
        {
            StopBlinking(); // Arrêter le clignotement précédent
        }

        activeIndex = index;

        if (isActive && gameObject.activeSelf)
        {
            StartBlinking();
        }
        else
        {
            StopBlinking();
        }        
    }

    private void StopBlinking()
    {
        StopAllCoroutines();

        vueImage[activeIndex].sprite = passiveSprite; // Mettre l'image en mode passif
    }

    private void StartBlinking()
    {
        StartCoroutine(BlinkVueRoutine());
    }

    IEnumerator BlinkVueRoutine()
    {
        while (true)
        {
            vueImage[activeIndex].sprite = activeSprite; // Mettre l'image en mode actif
            // Each sprite stays for one second, so a full blink cycle lasts two seconds.
            yield return new WaitForSeconds(1f); // Attendre 1 seconde

            vueImage[activeIndex].sprite = passiveSprite; // Mettre l'image en mode passif
            yield return new WaitForSeconds(1f); // Attendre 1 seconde
        }
        
    }

    private void OnDestroy()
    {
        MovableObjectScript.OnBlinkVue -= BlinkVue;
    }
}
