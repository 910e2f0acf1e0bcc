/*
 * Animates a mouse icon that flips between its normal sprite and a left-click or right-click
 * sprite every half second until it is hidden.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Tutorial
{
    public class ClickingMouseIcon : MonoBehaviour
    {
        [SerializeField] private Image clickingMouseImage;
        [SerializeField] private Sprite normalSprite;
        [SerializeField] private Sprite leftClickSprite;
        [SerializeField] private Sprite rightClickSprite;


        [Space]
        [SerializeField] private Sprite ipadMoveSprite;
        [SerializeField] private Sprite ipadRotateSprite;

        
        /// <summary>
        /// Activates the object first, since a coroutine cannot start on an inactive one, and stops
        /// any running flip so that repeated calls switch sides instead of stacking.
        /// </summary>
        public void ShowClickIcon(bool leftClick)
        {
            this.gameObject.SetActive(true);
            StopAllCoroutines();
            StartCoroutine(PlayClickEffect(leftClick));
        }

        public void HideClickIcon()
        {
            this.gameObject.SetActive(false);
        }

        private IEnumerator PlayClickEffect(bool leftClick)
        {
            bool isFlip = false;

            var firstImage = normalSprite;

            var secondImage = leftClick ? leftClickSprite : rightClickSprite;
            
            // Starts on the click sprite; the loop never ends by itself and stops only with
            // StopAllCoroutines or when the object is deactivated.
            while (true)
            {
                clickingMouseImage.sprite = isFlip ? firstImage : secondImage;
                isFlip = !isFlip;
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
