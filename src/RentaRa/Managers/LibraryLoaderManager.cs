/*
 * Loads the object libraries when the main menu opens. Each library is a folder (asset bundle)
 * under StreamingAssets/Libraries holding its catalogue document "library.xml" next to its models,
 * textures, materials and thumbnails. The catalogue is parsed into an OSLib, the thumbnails are
 * read while the bundle is open, and the result goes to the ObjLibManager. Progress is shown on
 * the main menu's loading bar, which gives way to the main menu at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RentaRa.UI;
using RentaRa.UI.MainMenu;
using RentaRa.Utilities;
using UnityEngine;
using UnityEngine.Localization;

namespace RentaRa.Managers
{
    public class LibraryLoaderManager : MonoBehaviour
    {
        /// <summary>
        /// Each folder found under this name is passed whole to AssetBundle.LoadFromFileAsync as
        /// the bundle path, and that same path is logged when something fails.
        /// </summary>
        public const string LibrariesFolderName = "Libraries";
        /// <summary>
        /// Asset name the catalogue TextAsset is loaded by inside each bundle; a bundle without it
        /// yields no library.
        /// </summary>
        public const string CatalogueAssetName = "library";

        /// <summary>
        /// Table the loading bar's messages come from: the initializing text, the no-libraries text
        /// and the loading-failed text.
        /// </summary>
        private readonly LocalizedStringTable _stringTable = new LocalizedStringTable(StaticStrings.Tables.MainMenuTable);

        /// <summary>
        /// Set at the start of LoadLibrariesRoutine and cleared just before the main menu is shown
        /// again, so it covers the whole pass.
        /// </summary>
        private bool _isLoading;

        public bool IsLoading => _isLoading;

        public static string LibrariesPath => Path.Combine(Application.streamingAssetsPath, LibrariesFolderName);

        /// <summary>
        /// True when version ver1 is older than ver2 (see Utils.CompareNumsVersions).
        /// </summary>
        public static bool CompareNumsVersions(string ver1, string ver2)
        {
            return Utils.CompareNumsVersions(ver1, ver2);
        }

        public void LoadLibraries()
        {
            // A call made while a pass is running is dropped, not queued, so only one coroutine
            // fills the ObjLibManager at a time.
            if (_isLoading)
            {
                return;
            }

            StartCoroutine(LoadLibrariesRoutine());
        }

        private IEnumerator LoadLibrariesRoutine()
        {
            _isLoading = true;

            // Null when there is no main menu or no canvas, so each bar update below checks it and
            // the libraries still load without one.
            LoadingBar loadingBar = GetLoadingBar();
            if (loadingBar != null)
            {
                loadingBar.Show();
                loadingBar.SetMessageText(_stringTable.TryGetLocalizedValue(StaticStrings.LibraryLoaderInitializing));
                loadingBar.SetContentText("");
                loadingBar.SetLoadingLeftText("");
                loadingBar.SetLoadingRightText("");
            }

            // Ordinal order does not depend on the culture, so folders load in a fixed order ("B"
            // comes before "a"). The libraries, and so the menu tree ObjLibManager builds from
            // them, keep this order. A missing Libraries folder gives an empty list and leads to
            // the no-libraries message.
            string[] folders = Directory.Exists(LibrariesPath)
                ? Directory.GetDirectories(LibrariesPath).OrderBy(f => f, StringComparer.Ordinal).ToArray()
                : new string[0];

            List<OSLib> libraries = new List<OSLib>();
            int failed = 0;

            for (int i = 0; i < folders.Length; i++)
            {
                if (loadingBar != null)
                {
                    // A counter such as "3/5" while the third of five folders loads.
                    loadingBar.SetMessageText(_stringTable.TryGetLocalizedValue(StaticStrings.LibraryLoaderInitializing) + " " + (i + 1) + "/" + folders.Length);
                    loadingBar.SetContentText(Path.GetFileName(folders[i]));
                    loadingBar.SetLoadingLeftText((i + 1) + "/" + folders.Length);
                }

                AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(folders[i]);
                yield return request;

                OSLib library = null;
                AssetBundle bundle = request.assetBundle;
                if (bundle != null)
                {
                    try
                    {
                        // A catalogue that throws while being parsed is logged and counted as
                        // failed, and the remaining folders still load.
                        library = ReadLibrary(bundle, folders[i]);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Library " + folders[i] + " could not be read: " + e.Message);
                    }

                    // Unload(false) frees the bundle but keeps the assets already taken from it,
                    // so the thumbnails read in ReadLibrary stay usable.
                    bundle.Unload(false);
                }

                // Null here means the bundle did not open, had no catalogue, had an empty
                // catalogue, or threw while being read.
                if (library != null)
                {
                    libraries.Add(library);
                }
                else
                {
                    failed++;
                }

                if (loadingBar != null)
                {
                    // Progress after each folder, e.g. 1 of 3 done gives slider 0.333 and "33%"
                    // (100 * 1 / 3 rounded).
                    loadingBar.UpdateSliderValue((i + 1) / (float)folders.Length);
                    loadingBar.SetLoadingRightText(Mathf.RoundToInt(100f * (i + 1) / folders.Length) + "%");
                }

                // Waits one frame between folders so the bar is redrawn.
                yield return null;
            }

            // Called even with an empty list, so SetLibraries clears any libraries from an earlier
            // pass.
            GameManager.Instance.ObjLibManager.SetLibraries(libraries);

            if (libraries.Count == 0)
            {
                // No folders at all gives the no-libraries message; folders that all failed give
                // the loading-failed message.
                string key = folders.Length == 0 ? StaticStrings.LibraryLoaderNoLibraries : StaticStrings.LibraryLoaderLoadingFailed;
                Debug.LogError("No object library loaded from " + LibrariesPath);
                if (loadingBar != null)
                {
                    loadingBar.SetMessageText(_stringTable.TryGetLocalizedValue(key));
                }

                // Keeps the message on screen for two seconds before the main menu replaces the
                // bar.
                yield return new WaitForSeconds(2f);
            }
            else if (failed > 0)
            {
                Debug.LogError(failed + " object libraries could not be loaded");
            }

            _isLoading = false;

            if (MainMenuManager.Instance != null)
            {
                MainMenuManager.Instance.CanvasMainMenu.ShowMainMenu();
            }
        }

        /// <summary>
        /// Parses the bundle's catalogue into a library and loads the thumbnails it names; null when
        /// the bundle has no catalogue.
        /// </summary>
        private static OSLib ReadLibrary(AssetBundle bundle, string bundlePath)
        {
            TextAsset catalogue = bundle.LoadAsset<TextAsset>(CatalogueAssetName);
            if (catalogue == null)
            {
                Debug.LogError("No catalogue '" + CatalogueAssetName + "' in " + bundlePath);
                return null;
            }

            XMLNode document = new XMLParser().Parse(catalogue.text);
            XMLNode rootNode = null;
            // Takes the first element of the first non-empty node list met while walking the
            // parsed document; that node becomes the catalogue root.
            foreach (DictionaryEntry entry in document)
            {
                if (entry.Value is XMLNodeList list && list.Count > 0)
                {
                    rootNode = (XMLNode)list[0];
                    break;
                }
            }

            if (rootNode == null)
            {
                Debug.LogError("Empty catalogue in " + bundlePath);
                return null;
            }

            OSLib library = new OSLibBuilder(rootNode, bundlePath).GetLibModel();
            // Must run while the bundle is still open; the caller unloads it only after this
            // returns.
            LoadThumbnails(library, bundle);

            return library;
        }

        private static void LoadThumbnails(OSLib library, AssetBundle bundle)
        {
            // Keyed by asset path, so a thumbnail named by several entries is loaded once. A path
            // the bundle lacks is cached as null and not looked up again.
            Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();
            Texture2D Load(string path)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }

                if (!cache.TryGetValue(path, out Texture2D texture))
                {
                    texture = bundle.LoadAsset<Texture2D>(path);
                    cache[path] = texture;
                }

                return texture;
            }

            // Gathers the standard modules from the library's own module lists and from each
            // object's modules, then sets the colour, texture and material thumbnails of each.
            List<OSLibModule> modules = new List<OSLibModule>();
            foreach (OSLibModules standard in library.GetModulesList())
            {
                modules.AddRange(standard.GetStandardModuleList());
            }

            foreach (OSLibObject obj in library.GetAllObjects())
            {
                obj.SetThumbnail(Load(obj.GetThumbnailPath()));
                if (obj.GetModules() != null)
                {
                    modules.AddRange(obj.GetModules().GetStandardModuleList());
                }
            }

            foreach (OSLibModule module in modules)
            {
                foreach (OSLibColor color in module.GetColorsList())
                {
                    color.SetThumbnail(Load(color.GetThumbnailPath()));
                }

                foreach (OSLibTexture texture in module.GetTexturesList())
                {
                    texture.SetThumbnail(Load(texture.GetThumbnailPath()));
                }

                foreach (OSLibMaterial material in module.GetMaterialsList())
                {
                    material.SetThumbnail(Load(material.GetThumbnailPath()));
                }
            }
        }

        private static LoadingBar GetLoadingBar()
        {
            // No main menu or no canvas means no loading bar, and the caller skips all progress
            // display.
            if (MainMenuManager.Instance == null || MainMenuManager.Instance.CanvasMainMenu == null)
            {
                return null;
            }

            return MainMenuManager.Instance.CanvasMainMenu.LoadingBar;
        }
    }
}
