/*
 * Answers low-memory warnings by running a coroutine that unloads unused assets and forces a
 * garbage collection. It also tracks a memory-limit flag and a companion alert flag. Awake
 * registers the component in PC.objMemoryController and disables it, so Update, which raises the
 * alert, runs only once something enables it again.
 */
using System;
using System.Collections;
using Zalnorel.Global;
using Zalnorel.Tools;
using UnityEngine;

public class MemoryController : MonoBehaviour
{
    bool _memoryLimitReached;

    public bool MemoryLimitReached {
        get {
            return _memoryLimitReached;
        }

        set {
            _memoryLimitReached = value;
            // Clearing the limit also clears the alert, so a later limit can alert again; setting
            // it true leaves the alert for Update to raise.
            if (value == false) {
                AlertMemoryLimitReached = false;
            }
        }
    }
    
    public bool AlertMemoryLimitReached { get; set; }
    
    // awake == disabled
    void Awake() {
        PC.objMemoryController = this;
        enabled = false;
        AlertMemoryLimitReached = false;
    }

    void Update() {
        // The alert is raised only while PC.objMontage reports no object loading in progress.
        if (PC.objMontage != null && 
            !PC.objMontage.IsLoadingObjects && 
            MemoryLimitReached &&
            !AlertMemoryLimitReached)
        {
            AlertMemoryLimitReached = true;
        }
    }

    public void receivedMemoryWarning() {
        Debug.Log("MemoryController.receivedMemoryWarning");
        DbgTools.Log(nameof(MemoryController), "receivedMemoryWarning");
        StartCoroutine(ClearMemory(false, false));
    }

    public static IEnumerator ClearMemory(bool waitBeforeCleaning = false, bool resetMemoryState = false) { 
        //Garbage collector may destroy materials that we needed see ItemControl.OpenIndex
        if (waitBeforeCleaning) yield return new WaitForSeconds(0.5f);
        Resources.UnloadUnusedAssets();
        GC.Collect();
        
        // With waitBeforeCleaning the half-second pause sits on both sides of the cleanup; without
        // it everything runs in the coroutine's first step.
        if ( waitBeforeCleaning ) yield return new WaitForSeconds(0.5f);
        
        if (resetMemoryState) {
            PC.objMemoryController.MemoryLimitReached = false;
        }
    }
}
