/*
 * Plays a looping video from StreamingAssets into a RawImage through a RenderTexture that this
 * component creates and owns. PlayVideo activates the object, swaps in a fresh texture and
 * prepares the player, and playback starts from the prepareCompleted callback. Disabling the
 * object frees the texture.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace RentaRa.Tutorial
{
    public class VideoPlayerHolder : MonoBehaviour
    {
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private RawImage videoRawImage;

        private RenderTexture videoRenderTexture;

        private void OnDisable()
        {
            // Cleanup the RenderTexture and remove it from the RawImage
            if (videoRenderTexture != null)
            {
                videoRenderTexture.Release();
                Destroy(videoRenderTexture);
                videoRenderTexture = null;
                Debug.Log("Clearing video texture");
            }
        }

        public void PlayVideo(string relativePath)
        {
            gameObject.SetActive(true);
            string videoPath = Application.streamingAssetsPath + "/" + relativePath;
            // When the file is missing, the object is deactivated again. This also runs OnDisable,
            // which frees any texture left from an earlier call.
            if (File.Exists(videoPath))
            {
                videoPlayer.url = videoPath;
                videoPlayer.renderMode = VideoRenderMode.RenderTexture;
                videoPlayer.isLooping = true;
            
                int width = 704; int height = 528;
                if (videoRenderTexture != null)
                {
                    videoRenderTexture.Release();
                    Destroy(videoRenderTexture);
                }
                // Creates a new texture on each call, with no depth buffer. The previous texture
                // was released and destroyed just above, so only one exists at a time.
                videoRenderTexture = new RenderTexture(width, height, 0); // Specify width and height
                videoPlayer.targetTexture = videoRenderTexture;
                videoRawImage.texture = videoRenderTexture;
            
                videoPlayer.Prepare();
                // Removing the handler before adding it keeps exactly one OnVideoPrepared
                // subscription, however many times PlayVideo is called.
                videoPlayer.prepareCompleted -= OnVideoPrepared;
                videoPlayer.prepareCompleted += OnVideoPrepared;
            }
            else
            {
                Debug.LogError("Video file not found in StreamingAssets folder: " + videoPath);
                gameObject.SetActive(false);
            }
        }

        private void OnVideoPrepared(VideoPlayer source)
        {
            Debug.Log("Playing video");
            // Start playing the video
            source.Play();
        }
    }
}
