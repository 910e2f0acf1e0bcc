/*
 * Holds no data or behaviour; attached to an object, it serves only as a marker.
 */
using UnityEngine;

namespace Zalnorel
{ 
	public class TagCSG : MonoBehaviour 
	{

	}
}
