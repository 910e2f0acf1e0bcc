/*
 * A leaf of the library menu tree: a category name and the objects it offers, shown together in
 * the objects menu when its button is pressed.
 */
using System.Collections.Generic;

namespace RentaRa.Montage
{
    public class LibObjectItem
    {
        public string Name;
        public List<OSLibObject> ListObjects = new List<OSLibObject>();

        public LibObjectItem(string name, List<OSLibObject> objects)
        {
            Name = name;
            ListObjects.AddRange(objects);
        }
    }
}
