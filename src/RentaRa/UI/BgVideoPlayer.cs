/*
 * Plays the background clip that GameManager supplies on the scene's VideoPlayer, once at start.
 */
using RentaRa.Managers;
using UnityEngine;
using UnityEngine.Video;

namespace RentaRa.UI
{
    public class BgVideoPlayer : MonoBehaviour
    {
        [SerializeField] private VideoPlayer videoPlayer;

        private void Start()
        {
            videoPlayer.clip = GameManager.Instance.GetBackgroundVideoClip();
            videoPlayer.Play();
        }
    }
}
