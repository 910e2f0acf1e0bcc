/*
 * Shows the PC icon on the assigned image once, when the component starts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Tutorial
{
    public class PlatformSpriteChanger : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private Sprite pcIcon;
        [SerializeField] private Sprite ipadIcon;

        private void Start()
        {
            image.sprite = pcIcon;
        }
    }
}
