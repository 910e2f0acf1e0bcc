/*
 * Declares no members, so a GameObject gets only its presence from it.
 */
using UnityEngine;

public class TagSelection : MonoBehaviour
{
}
