/*
 * Loads the saved sound-effect and music volumes into two sliders, using 1 when nothing is stored,
 * and writes each later slider change back to PlayerPrefs; nothing here changes playback volume.
 */
using UnityEngine;

namespace RentaRa.UI
{
    public class AudioSettingsContent : ToggleTabContent
    {
        [Header("Sound")]
        [SerializeField]
        private SliderButton sfxSlider;
        [SerializeField]
        private SliderButton musicSlider;

        private void Start()
        {
            // The values are loaded before the listeners are added, so restoring them does not
            // write them straight back.
            GetSavedValue();
            sfxSlider.Slider.onValueChanged.AddListener((value) => 
            {
                PlayerPrefs.SetFloat(StaticStrings.sfxVolumeSaveId, value);
            });

            musicSlider.Slider.onValueChanged.AddListener((value) =>
            {
                PlayerPrefs.SetFloat(StaticStrings.musicVolumeSaveId, value);
            });
        }

        private void GetSavedValue()
        {
            sfxSlider.SetValue(PlayerPrefs.GetFloat(StaticStrings.sfxVolumeSaveId, 1));
            musicSlider.SetValue(PlayerPrefs.GetFloat(StaticStrings.musicVolumeSaveId, 1));
        }
    }
}
