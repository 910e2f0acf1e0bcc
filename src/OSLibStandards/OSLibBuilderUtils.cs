/*
 * Shared reading helpers of the catalogue builders: names in several languages, numbers written
 * with a dot, vectors and rotations written as comma-separated numbers.
 */
using System.Globalization;
using UnityEngine;

namespace OSLibStandards
{
    public static class OSLibBuilderUtils
    {
        /// <summary>
        /// Adds to target every &lt;text lang=".." defaut="true"&gt; of the node's &lt;nom&gt; element
        /// (or &lt;name&gt;, used by some material entries).
        /// </summary>
        public static void FillLanguages(MultiLanguages target, XMLNode node)
        {
            if (target == null || node == null)
            {
                return;
            }

            XMLNodeList texts = node.GetNodeList("nom>0>text");
            if (texts.Count == 0)
            {
                texts = node.GetNodeList("name>0>text");
            }

            foreach (XMLNode text in texts)
            {
                bool.TryParse(text.GetValue("@defaut"), out bool isDefault);
                target.AddText(text.GetValue("@lang"), text.GetValue("_text"), isDefault);
            }
        }

        public static int GetInt(XMLNode node, string path, int defaultValue)
        {
            return int.TryParse(node.GetValue(path), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
                ? value
                : defaultValue;
        }

        public static float GetFloat(XMLNode node, string path, float defaultValue)
        {
            string text = node.GetValue(path).Replace(',', '.');
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value)
                ? value
                : defaultValue;
        }

        public static bool GetBool(XMLNode node, string path)
        {
            string text = node.GetValue(path).Trim();
            return text == "1" || text.ToLowerInvariant() == "true";
        }

        /// <summary>
        /// "x,y,z" to a vector; missing or unreadable parts stay 0.
        /// </summary>
        public static Vector3 GetVector(string text)
        {
            Vector3 vector = Vector3.zero;
            string[] parts = text.Split(',');
            for (int i = 0; i < parts.Length && i < 3; i++)
            {
                float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float coord);
                vector[i] = coord;
            }

            return vector;
        }

        /// <summary>
        /// "x,y,z,w" to a quaternion; three numbers are read as Euler angles in degrees.
        /// </summary>
        public static Quaternion GetQuaternion(string text)
        {
            string[] parts = text.Split(',');
            if (parts.Length == 3)
            {
                return Quaternion.Euler(GetVector(text));
            }

            float[] coords = { 0, 0, 0, 1 };
            for (int i = 0; i < parts.Length && i < 4; i++)
            {
                float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out coords[i]);
            }

            return new Quaternion(coords[0], coords[1], coords[2], coords[3]);
        }

        /// <summary>
        /// Reads the "@R","@G","@B","@A" attributes (0-255) with the given suffix; A defaults to 255.
        /// </summary>
        public static Color GetColor(XMLNode node, string suffix)
        {
            byte.TryParse(node.GetValue("@R" + suffix), out byte r);
            byte.TryParse(node.GetValue("@G" + suffix), out byte g);
            byte.TryParse(node.GetValue("@B" + suffix), out byte b);
            byte a = 255;
            if (node.GetValue("@A" + suffix).Length > 0)
            {
                byte.TryParse(node.GetValue("@A" + suffix), out a);
            }

            return new Color32(r, g, b, a);
        }
    }
}
