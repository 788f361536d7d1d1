/*
 * Holds a canvas and two SoulBlocker references for a test scene; it runs no logic.
 */
using UnityEngine;

public class SoulBlockTestMain : MonoBehaviour
{

    /// <summary>
    /// 单位
    /// </summary>
    public Canvas canvas;
    public SoulBlocker sb1;
    public SoulBlocker sb2;

    // Update is called once per frame
    void Update()
    {

    }
}
