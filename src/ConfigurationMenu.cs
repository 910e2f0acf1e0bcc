/*
 * Stores a UI name string, with a default value.
 */
using RentaRa.Managers;
using UnityEngine;

public class ConfigurationMenu : MonoBehaviour
{
    public string UIName = "NewShelterDesignerUI";
}
