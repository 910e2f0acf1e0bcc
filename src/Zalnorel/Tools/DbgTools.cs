using UnityEngine;

namespace Zalnorel.Tools
{
    /// <summary>
    /// Debug log lines tagged with the place they come from.
    /// </summary>
    public static class DbgTools
    {
        public static void Log(string tag, string message)
        {
            Debug.Log("[" + tag + "] " + message);
        }
    }
}
