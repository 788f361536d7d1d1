/*
 * Holds a SoulModuleObject reference; its per-frame Update does nothing.
 */
using UnityEngine;

public class CenterDisplay : MonoBehaviour
{
    public SoulModuleObject obj;

    // Update is called once per frame
    void Update()
    {
    }
}
