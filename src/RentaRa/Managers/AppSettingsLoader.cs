/*
 * Reads the JSON settings file under Application.dataPath during Awake into a static JObject that
 * any code can then query through GetAppSetting.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;

namespace RentaRa.Managers
{
	public class AppSettingsLoader : MonoBehaviour
	{

		public static JObject AppSettings;

		void Awake()
		{
			LoadAppSettings();
		}

		private void LoadAppSettings()
		{
			// Modifiez le chemin selon votre projet
			string filePath = Path.Combine(Application.dataPath, StaticStrings.appSettingsFileName);

			if (File.Exists(filePath))
			{
				string jsonContent = File.ReadAllText(filePath);
				AppSettings = JObject.Parse(jsonContent);
				Debug.Log("AppSettings loaded successfully.");
			}
			else
			{
				Debug.LogError("appsettings.json file not found!");
			}
		}

		public static string GetAppSetting(string key)
		{
			// Returns null if the settings were never loaded or the path matches nothing.
			return AppSettings?.SelectToken(key)?.ToString();
		}
	}

}
