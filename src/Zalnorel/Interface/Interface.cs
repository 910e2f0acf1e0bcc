/*
 * The namespace Zalnorel.Interface, imported by NewGUIMenuDefault and NewGUIMenuGrid. Nothing those
 * files use is declared in it: the menu types they use are global.
 */
namespace Zalnorel.Interface
{
}
