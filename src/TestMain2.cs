/*
 * Loads configuration at start; wait logs 1, waits 30 frames through SuperTimer, then logs 2.
 */
using System.Collections;
using UnityEngine;

public class TestMain2 : MonoBehaviour
{
    void Start()
    {
        SuperConfig.ConfigManager.LoadInUnity("Config\\ConfigPath");
    }

    private IEnumerator wait()
    {
        Debug.Log(1);
        yield return SuperTimer.WaitFrame(30);
        Debug.Log(2);
    }
}
