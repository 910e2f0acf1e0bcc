/*
 * Turns the selected DP2 scale option into a static factor that other code reads through GetScale,
 * and refreshes the PDF tab when the selection changes. Only the last "/"-separated part of the
 * option text is parsed.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;

namespace RentaRa.Mode2d.GeoLocation
{
    public class DropdownScaleControllerDP2 : MonoBehaviour, ISaveLoadInterface
    {
        [SerializeField] private Tab_DP tab_DP;

        private TMP_Dropdown dropdownDP2;

        private static float defaultScale;

        public static float GetScale() => defaultScale;

        private void Awake()
        {
            dropdownDP2 = GetComponent<TMP_Dropdown>();
            dropdownDP2.onValueChanged.AddListener(ChangeScaleDP2);
            dropdownDP2.onValueChanged.AddListener(UserChangedScale);
        }

        private IEnumerator Start()
        {
            yield return null;
            defaultScale = GetScaleFromValue(dropdownDP2.options[dropdownDP2.value].text);
        }

        private void ChangeScaleDP2(int index)
        {
            defaultScale = GetScaleFromValue(dropdownDP2.options[index].text);
            tab_DP.RefreshPDF();
        }

        private float GetScaleFromValue(string optionValue)
        {
            float val = 1f;
            // If the parse fails, number stays 0. For example, "1/200" gives 200 and a factor of
            // 35 / 2 = 17.5, while an option whose last part is not a positive number logs an
            // error and returns 1.
            int.TryParse(optionValue.Split('/').Last(), out int number);

            if (number > 0)
            {
                val = 35f / (number / 100f);
            }
            else
            {
                Debug.LogError("Parse Value is wrong");
            }

            return val;
        }

        private void UserChangedScale(int index)
        {
            defaultScale = GetScaleFromValue(dropdownDP2.options[index].text);
            tab_DP.RefreshPDF();
        }

        private void OnDestroy()
        {
            dropdownDP2.onValueChanged.RemoveAllListeners();
        }

        public void Save()
        {
        }

        public void Load()
        {
        }

        public void Clear()
        {
            // The dropdown raises onValueChanged only when the value actually changes. The
            // explicit call therefore still resets the scale and refreshes the PDF when option 4
            // was already selected.
            dropdownDP2.value = 4;
            ChangeScaleDP2(dropdownDP2.value);
        }
    }
}
