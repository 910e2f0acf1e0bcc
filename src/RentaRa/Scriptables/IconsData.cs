/*
 * Holds an editable asset that pairs icon labels with sprites and looks up the sprite for a label.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RentaRa.Scriptables
{
    [CreateAssetMenu(fileName = "IconsData", menuName = "ScriptableObjects/IconsData")]
    public class IconsData : ScriptableObject
    {
        [System.Serializable]
        public class LabelIcons
        {
            public RentaRa.Managers.LibIconLabel label;
            public Sprite icon;
        }
        
        public List<LabelIcons> labelIcons;

        public Sprite GetSpriteWithType(RentaRa.Managers.LibIconLabel label)
        {
            // Takes the first matching entry, so any later duplicates are ignored. An unmatched
            // label falls back to the first entry, which means the list must not be empty.
            var icon = labelIcons.Where(item => item.label == label).FirstOrDefault();
            if (icon == null)
            {
                return labelIcons[0].icon;
            }
            else
            {
                return icon.icon;
            }
        }
    }
}
