/*
 * Static helpers for float tolerance checks, tiled GUI drawing, RectTransform placement and
 * clipping tests, and dotted version strings. GetVersionValue packs a version into a base-256
 * number, and CompareNumsVersions pads the shorter version before comparing. PreloadContextData
 * uses both to read a saved file's header and hands back a reader only for versions it accepts.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using DG.Tweening;
using System;
using UnityEngine.UI;

namespace RentaRa.Utilities
{
  public class Utils
  {
    public static bool Approximately(float a, float b) => Approximately(a, b, 0.01f);

    public static bool Approximately(float a, float b, float tolerance) => Mathf.Abs(a - b) < tolerance;

    public static void TileGUItexture(Texture texture, Rect tile, Rect areaToFill, ScaleMode scaleMode)
    {
      // Tiles start at the area's origin and step by the tile size, so the last row or column can
      // overhang the area; tile width and height must be positive for the loops to advance.
      for (float y = areaToFill.y; y < areaToFill.y + areaToFill.height; y += tile.height)
        for (float x = areaToFill.x; x < areaToFill.x + areaToFill.width; x += tile.width)
        {
          tile.x = x;
          tile.y = y;
          GUI.DrawTexture(tile, texture, scaleMode);
        }
    }

    /// <summary>
    /// Returns true when ver1 is older than ver2, and also whenever either value parses to 0. The
    /// shorter version is multiplied by 256 once per missing part, so "2.9" against "2.9.5"
    /// compares 133376 &lt; 133381 and returns true.
    /// </summary>
    static public bool CompareNumsVersions(string ver1, string ver2)
    {
      double num1 = GetVersionValue(ver1);
      int nbNum1 = GetVersionNbDigits(ver1);
      double num2 = GetVersionValue(ver2);
      int nbNum2 = GetVersionNbDigits(ver2);

      if (nbNum1 < nbNum2)
      {
        for (int i = 0; i < nbNum2 - nbNum1; i++)
        {
          num1 *= 256;
        }
      }
      else if (nbNum1 > nbNum2)
      {
        for (int i = 0; i < nbNum1 - nbNum2; i++)
        {
          num2 *= 256;
        }
      }
      if (num1.Equals(0) || num2.Equals(0))
      {
        return true;
      }
      return num1 < num2;
    }

    static public double GetVersionValue(string Version)
    {
      string[] nums = Version.Split('.');
      int numNumbers = nums.Length;
      double totalVerForComparison = 0;
      for (int i = 0; i < numNumbers; i++)
      {
        int.TryParse(nums[i], out int tempInt);
        // Each part shifts the total one base-256 place: "2.9.5" gives (2*256+9)*256+5 = 133381; a
        // part that fails to parse counts as 0.
        totalVerForComparison = totalVerForComparison * 256 + tempInt;
      }
      return totalVerForComparison;
    }

    static public int GetVersionNbDigits(string Version)
    {
      return Version.Split('.').Length;
    }

    /// <summary>
    /// Reads the whole file into memory, then its leading version string, skipping one more string
    /// for versions at or above 2.2.0.000. The reader comes back positioned after these strings
    /// only for nonzero versions not newer than 2.9.5; otherwise it is closed and null returned.
    /// The caller must close a returned reader, and read errors are rethrown.
    /// </summary>
    static public BinaryReader PreloadContextData(string pathfile)
    {
      BinaryReader sr = null;
      try
      {
        sr = new BinaryReader(new MemoryStream(File.ReadAllBytes(pathfile)));
        string tempDataVersion = sr.ReadString();

        if (!Utils.CompareNumsVersions(tempDataVersion, "2.2.0.000"))
        {
          sr.ReadString();
        }
        if (!Utils.CompareNumsVersions("2.9.5", tempDataVersion))
        {
          return sr;
        }
      }
      catch (Exception)
      {
        throw;
      }
      sr?.Close();
      return null;
    }

    static public void SetRect(RectTransform rectTransform, float x, float y, float width, float height)
    {
      rectTransform.sizeDelta = new Vector2(width, height);
      rectTransform.anchoredPosition = new Vector2(x, y);
    }

    static public bool IsPartiallyMasked(RectTransform child, RectTransform parent)
    {
      // Returns true once any child corner falls outside the parent's rect, which includes a child
      // lying wholly outside; corners are compared in the parent's local space, so rotation and
      // scale are accounted for.
      if (child == null || parent == null) return false;

      // Get all four corners in local space
      var parentRect = parent.rect;
      var corners = new Vector3[4];
      child.GetLocalCorners(corners);

      // Transform child's corners into parent's local space and check if inside parent rect
      foreach (var corner in corners)
      {
        Vector3 worldCorner = child.TransformPoint(corner);
        Vector3 localPointInParent = parent.InverseTransformPoint(worldCorner);

        if (!parentRect.Contains(localPointInParent))
        {
          // If any corner is outside parent's bounds, it is partially masked
          return true;
        }
      }

      // All corners inside parent bounds - fully visible (not partially masked)
      return false;
    }
  }
}
