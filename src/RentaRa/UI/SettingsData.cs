/*
 * An asset that holds the selectable resolutions and finds the entry closest to a given size.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RentaRa.UI
{
    [CreateAssetMenu(fileName = "SettingsData", menuName = ("ScriptableObjects/SettingsData"))]
    public class SettingsData : ScriptableObject
    {
        public List<Vector2Int> ResolutionData = new List<Vector2Int>();

        public int GetNearsIndexToResolution(Vector2Int targetPoint)
        {
            // The search starts from the first entry, so an empty list throws here, and strict
            // less-than keeps the earliest of equal distances. Example: for 1600x900 with 1280x720
            // and 1920x1080, both entries are about 367 away, so index 0 wins.
            float sqrMagnitude = Vector2Int.Distance(ResolutionData[0], targetPoint);
            int index = 0;

            int count = 0;
            foreach (Vector2Int point in ResolutionData)
            {
                float mag = Vector2Int.Distance(point, targetPoint);
                if (mag < sqrMagnitude)
                {
                    sqrMagnitude = mag;
                    index = count;
                }
                count++;
            }
            
            return index;
        }
    }
}
