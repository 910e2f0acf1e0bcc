/*
 * Serializable record pairing a GameObject with a stored rotation, scale and height value.
 */
using System;
using TMPro;
using UnityEngine;

[Serializable]
public class MultipleSelectedObjectsClass
{
	public GameObject selectedObj;
	public Vector3 startRotation;
	public Vector3 startScale;
	public float startHeight;
}
