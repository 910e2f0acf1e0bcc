/*
 * Keeps animation time, menu button sizes and scroll speed as serialized values on an asset
 * created from the editor menu. The defaults apply when the asset is first made.
 */
using UnityEngine;

namespace RentaRa.Scriptables
{
    [CreateAssetMenu(fileName = "UISettings", menuName = "ScriptableObjects/UISettings")]
    public class UISettings : ScriptableObject
    {
        [SerializeField]
        private float animTime = 0.3f;
        
        [Header("Menus")]
        [SerializeField]
        private float mainButtonSize = 82f;
        [SerializeField]
        private float sideButtonSize = 72f;
        
        [Header("Montage Menu")]
        [SerializeField]
        private float mainMontageButtonSize = 58f;
        [SerializeField]
        private float sideMontageButtonSize = 51f;
        
        [Space]
        [SerializeField]
        private float scrollSpeed = 100;

        /// <summary>
        /// The properties only read their fields, so these values change only by editing the asset,
        /// not from code.
        /// </summary>
        public float AnimeTime { get => animTime; }
        public float MainButtonSize { get => mainButtonSize; }
        public float SideButtonSize { get => sideButtonSize; }
        public float MainMontageButtonSize { get => mainMontageButtonSize; }
        public float SideMontageButtonSize { get => sideMontageButtonSize; }
        public float ScrollSpeed { get => scrollSpeed; }
    }
}
