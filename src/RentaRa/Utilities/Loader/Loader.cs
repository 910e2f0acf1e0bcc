/*
 * The namespace RentaRa.Utilities.Loader, imported by NewGUIItemButton.cs. Nothing that file uses is
 * declared in it: the asset-bundle loading it calls goes through the global UsefulFunctions.
 */
namespace RentaRa.Utilities.Loader
{
}
