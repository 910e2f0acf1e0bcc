// The namespace Zalnorel.Parametres.Tarif, imported by startMontageManager; no type of it is used there.
namespace Zalnorel.Parametres.Tarif
{
    internal static class TarifNamespace { }
}
