/*
 * Holds the loaded object libraries and the menu tree built from them. The tree follows each
 * library's categories: a top category becomes a root button (with the icon its catalogue names),
 * a category with sub-categories a LibRootItem, a category with objects only a LibObjectItem. Names
 * are in the language of the settings, so the tree is rebuilt when the language changes.
 */
using System;
using System.Collections.Generic;
using RentaRa.Montage;
using UnityEngine;

namespace RentaRa.Managers
{
    public class ObjLibManager : MonoBehaviour
    {
        /// <summary>
        /// Every library object by the name of its model prefab (the name of the objects it spawns).
        /// </summary>
        public Dictionary<string, OSLibObject> objDictionary = new Dictionary<string, OSLibObject>();

        public List<LibRootItem> libRootItems = new List<LibRootItem>();

        // Names of the root buttons the tutorial points at, in the current language.
        [HideInInspector] public string equipmentButtonName = "";
        [HideInInspector] public string designerButtonName = "";
        [HideInInspector] public string hardScapeButtonName = "";

        private readonly List<OSLib> _libraries = new List<OSLib>();

        public List<OSLib> Libraries => _libraries;

        /// <summary>
        /// Replaces the loaded libraries, indexes their objects and rebuilds the menu tree.
        /// </summary>
        public void SetLibraries(List<OSLib> libraries)
        {
            _libraries.Clear();
            _libraries.AddRange(libraries);

            objDictionary.Clear();
            foreach (OSLib library in _libraries)
            {
                foreach (OSLibObject obj in library.GetAllObjects())
                {
                    string key = obj.GetModel() != null ? obj.GetModel().GetPath() : "";
                    if (key.Length > 0 && !objDictionary.ContainsKey(key))
                    {
                        objDictionary.Add(key, obj);
                    }
                }
            }

            ReloadLibraryItems();
        }

        /// <summary>
        /// Rebuilds the menu tree with the names in the current language.
        /// </summary>
        public void ReloadLibraryItems()
        {
            string lang = PlayerPrefs.GetString(StaticStrings.languageSaveId, "en");

            libRootItems = new List<LibRootItem>();
            equipmentButtonName = "";
            designerButtonName = "";
            hardScapeButtonName = "";

            foreach (OSLib library in _libraries)
            {
                foreach (OSLibCategory category in library.GetCategories())
                {
                    LibRootItem rootItem = BuildItem(category, lang);
                    libRootItems.Add(rootItem);

                    switch (rootItem.IconLabel)
                    {
                        case LibIconLabel.Equipment:
                            equipmentButtonName = rootItem.Name;
                            break;

                        case LibIconLabel.Designer:
                            designerButtonName = rootItem.Name;
                            break;

                        case LibIconLabel.HardScape:
                            hardScapeButtonName = rootItem.Name;
                            break;
                    }
                }
            }
        }

        private static LibRootItem BuildItem(OSLibCategory category, string lang)
        {
            LibRootItem item = new LibRootItem(category.GetText(lang), ParseIcon(category.GetIcon()));

            List<OSLibCategory> children = category.GetChildCategories();
            bool hasBranches = children.Exists(c => c.GetChildCategories().Count > 0);

            foreach (OSLibCategory child in children)
            {
                if (child.GetChildCategories().Count > 0)
                {
                    item.SubItems.Add(BuildItem(child, lang));
                }
                else if (child.GetObjects().Count > 0)
                {
                    LibObjectItem objectItem = new LibObjectItem(child.GetText(lang), child.GetObjects());
                    if (hasBranches)
                    {
                        // The menus show either sub-categories or object groups, so next to
                        // sub-categories a group gets a level of its own.
                        LibRootItem leaf = new LibRootItem(objectItem.Name, ParseIcon(child.GetIcon()));
                        leaf.ObjItems.Add(objectItem);
                        item.SubItems.Add(leaf);
                    }
                    else
                    {
                        item.ObjItems.Add(objectItem);
                    }
                }
            }

            if (category.GetObjects().Count > 0)
            {
                LibObjectItem ownObjects = new LibObjectItem(item.Name, category.GetObjects());
                if (item.SubItems.Count > 0)
                {
                    LibRootItem leaf = new LibRootItem(item.Name, item.IconLabel);
                    leaf.ObjItems.Add(ownObjects);
                    item.SubItems.Add(leaf);
                }
                else
                {
                    item.ObjItems.Add(ownObjects);
                }
            }

            return item;
        }

        private static LibIconLabel ParseIcon(string icon)
        {
            if (!string.IsNullOrEmpty(icon) && Enum.TryParse(icon, true, out LibIconLabel label))
            {
                return label;
            }

            return LibIconLabel.Default;
        }
    }
}
