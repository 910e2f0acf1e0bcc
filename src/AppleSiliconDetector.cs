/*
 * Reports whether the player runs on an arm64 Mac. Outside the macOS player it answers false at
 * once. Otherwise it asks the kernel for the "hw.machine" string through a native sysctlbyname
 * call and compares it with "arm64". When that native query yields nothing, it falls back on
 * Unity's processor type string, matching an "Apple" prefix or an "ARM" substring without regard
 * to case.
 */
using System;
using System.Runtime.InteropServices;
using Zalnorel.Global;
using Zalnorel.Tools;
using UnityEngine;

public class AppleSiliconDetector
{
    [DllImport("libc", EntryPoint = "sysctlbyname")]
    private static extern int sysctlbyname(
        string name,
        IntPtr output,
        ref IntPtr outputLength,
        IntPtr newValue,
        IntPtr newValueLength);

    public bool IsRunningOnAppleSilicon()
    {
        // Only the standalone macOS player is checked, so a run in the Unity editor on a Mac also
        // returns false here.
        if (Application.platform != RuntimePlatform.OSXPlayer)
        {
            // On n'est pas sur un Mac (Windows, Linux, etc.)
            return false;
        }

        // 1) Essayer d'obtenir l'architecture via sysctlbyname
        var arch = GetHardwareArchitecture();
        if (!string.IsNullOrEmpty(arch))
        {
            // Si 'arch' vaut "arm64", on est sur Apple Silicon
           Debug.Log("Mac architecture is: " + arch + " from GetHardwareArchitecture()");

            // Any other non-empty value, such as "x86_64" on an Intel Mac, gives false without
            // trying the processor-type fallback.
            return arch == "arm64";
        }

        // 2) Fallback sur SystemInfo.processorType
        Debug.Log("Mac architecture is null");

        var type = SystemInfo.processorType;
        Debug.Log("Mac ProcessorType: " + type);
        return type.StartsWith("Apple", StringComparison.OrdinalIgnoreCase)
               || type.IndexOf("ARM", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    //
    // Méthode auxiliaire pour appeler sysctlbyname("hw.machine", ...)
    //
    string GetHardwareArchitecture()
    {
        try
        {
            // D’abord, récupérer la longueur du retour
            var size = IntPtr.Zero;
            // First half of the two-step sysctl protocol: with a null output buffer the call
            // writes only the needed byte count into size, and that count sizes the allocation
            // below.
            var ret = sysctlbyname("hw.machine", IntPtr.Zero, ref size, IntPtr.Zero, IntPtr.Zero);
            if (ret != 0 || size == IntPtr.Zero || size.ToInt64() <= 0)
            {
                // Impossible de lire, on renvoie null
                return null;
            }

            // Allouer un buffer suffisamment grand pour contenir la chaîne
            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                // Exécuter l’appel réel pour remplir 'buffer'
                ret = sysctlbyname("hw.machine", buffer, ref size, IntPtr.Zero, IntPtr.Zero);
                // A failing second call still frees the buffer through the finally block before
                // null is returned.
                if (ret != 0)
                {
                    return null;
                }

                // Convertir l’IntPtr en une chaîne managée
                return Marshal.PtrToStringAnsi(buffer);
            }
            finally
            {
                // Libérer la mémoire allouée
                Marshal.FreeHGlobal(buffer);
            }
        }
        catch
        {
            // Au cas où sysctlbyname n’existe pas ou échoue
            return null;
        }
    }
}
