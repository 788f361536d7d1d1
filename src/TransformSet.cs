/*
 * Forces the object's world position to the inspector value every frame.
 */
using UnityEngine;

public class TransformSet : MonoBehaviour
{
    public Vector3 trans;

    void Update()
    {
        transform.position = trans;
    }
}
