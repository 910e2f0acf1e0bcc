/*
 * Static relay through which any code raises moduleAuth with a module string and a flag; raising
 * it with no subscribers does nothing.
 */
using System;

public static class ModulesAuthorization
{
    /// <summary>
    /// Réception des modules
    /// </summary>
    public static event Action<string, bool> moduleAuth;

    /// <summary>
    /// Déclenche la réception des modules
    /// </summary>
    public static void FireAuthorizeModule(string str, bool b)
    {
        if (moduleAuth != null)
            moduleAuth(str, b);
    }
}
