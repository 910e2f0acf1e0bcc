using System.IO;
using RentaRa.Managers;
using RentaRa.Scriptables;
using Zalnorel;
using Zalnorel.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace RentaRa.UI.MainMenu
{
	public class SideMenuMainMenuFile : SideMenu
	{
		private readonly LocalizedStringTable _stringTable = new LocalizedStringTable(StaticStrings.Tables.MainMenuTable);

		[Space]
		[SerializeField] private Button loadButton;
		[SerializeField] private Button importButton;

		private void Start()
		{
			loadButton.onClick.AddListener(()=> {
				ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Load, null);
			});
			importButton.onClick.AddListener(()=> {
				OnImportButtonPressed();
			});
		}

		private void OnImportButtonPressed()
		{
			string path = "";
#if UNITY_STANDALONE_OSX
			path = NativePanels.OpenFileDialog(new string[]{"cub"});
#else
			path = NativePanels.OpenFileDialog(new string[]{"cub"});
#endif
			DbgTools.Log("ImportMontage", path);
			if (!string.IsNullOrEmpty(path) && path.ToLower().EndsWith("cub"))
			{
				GameManager.Instance.LoadSavedCubFileFromPath(path, true, false);
			}
			else
			{
				Debug.Log("Didn't choose File to load.");
			}
		}

		private bool OpenFile()
		{
			string path = "";
#if UNITY_STANDALONE_OSX
			path = NativePanels.OpenFileDialog(new string[]{ "cub", "CUB" });
#else
			path = NativePanels.OpenFileDialog(new string[]{ "cub", "CUB" });
#endif
			DbgTools.Log("RightMenuHolderMainMenu.LoadFile", path);
			if (string.IsNullOrEmpty(path))
			{
				Debug.Log("Didn't choose File to load.");
				return true;
			}
			else
			{
				Debug.Log("Loaded file at path " + path);
				GameManager.Instance.LoadSavedCubFileFromPath(path, true, false);
				return true;
			}
		}
	}
}
