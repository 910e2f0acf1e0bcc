/*
 * Extension method swapping two list elements in place via a temporary; equal indices leave the
 * list unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using Zalnorel.Global;
using Zalnorel.Tools;
using UnityEngine;

public static class ItemSwitcher 
{
    public static void Switch<T>(this IList<T> array, int index1, int index2)
    {
        T value = array[index1];
        array[index1] = array[index2];
        array[index2] = value;
    }

}
