/*
 * Component whose only method is an empty Start, so it has no behaviour.
 */
using UnityEngine;

public class SD_BooleanObject : MonoBehaviour
{
    void Start()
    {
        
    }
}
