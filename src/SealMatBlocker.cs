/*
 * A component holding an integer id that is serialized but hidden in the Inspector.
 */
using UnityEngine;

public class SealMatBlocker : MonoBehaviour
{
	[HideInInspector] public int id;
}
