/*
 * A button of the library menu tree: a category shown with its name in the current language,
 * holding either sub-categories (SubItems) or groups of objects (ObjItems).
 */
using System.Collections.Generic;
using RentaRa.Montage;

namespace RentaRa.Managers
{
    public class LibRootItem
    {
        public string Name;
        public LibIconLabel IconLabel;
        public List<LibRootItem> SubItems = new List<LibRootItem>();
        public List<LibObjectItem> ObjItems = new List<LibObjectItem>();

        public LibRootItem(string name, LibIconLabel iconLabel)
        {
            Name = name;
            IconLabel = iconLabel;
        }
    }
}
