using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Zalnorel.Tools
{
    /// <summary>
    /// Image size helpers: the size that fits a box keeping the ratio, and an in-place
    /// nearest-neighbour resize of a texture's pixels (the caller then calls Apply).
    /// </summary>
    public static class ImgUtils
    {
        /// <summary>The width and height of an image of width x height scaled to fit in maxWidth x maxHeight, ratio kept.</summary>
        public static Rect ResizeImagePreservingRatio(int width, int height, float maxWidth, float maxHeight)
        {
            float scale = Mathf.Min(maxWidth / width, maxHeight / height);
            return new Rect(0f, 0f, Mathf.Max(1f, Mathf.Round(width * scale)), Mathf.Max(1f, Mathf.Round(height * scale)));
        }

        /// <summary>Resizes the texture to newWidth x newHeight, each new pixel taking its nearest source pixel; rows in parallel when multiThreaded.</summary>
        public static void Point(Texture2D texture, int newWidth, int newHeight, bool multiThreaded = false)
        {
            int sourceWidth = texture.width;
            int sourceHeight = texture.height;
            Color32[] source = texture.GetPixels32();
            Color32[] result = new Color32[newWidth * newHeight];
            float ratioX = (float)sourceWidth / newWidth;
            float ratioY = (float)sourceHeight / newHeight;

            Action<int> scaleRow = y =>
            {
                int sourceRow = Math.Min(sourceHeight - 1, (int)(y * ratioY)) * sourceWidth;
                int row = y * newWidth;
                for (int x = 0; x < newWidth; x++)
                {
                    result[row + x] = source[sourceRow + Math.Min(sourceWidth - 1, (int)(x * ratioX))];
                }
            };

            if (multiThreaded)
            {
                Parallel.For(0, newHeight, scaleRow);
            }
            else
            {
                for (int y = 0; y < newHeight; y++)
                {
                    scaleRow(y);
                }
            }

            texture.Reinitialize(newWidth, newHeight);
            texture.SetPixels32(result);
        }
    }
}
