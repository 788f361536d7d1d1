/*
 * Holds a StoreTest reference; StoreTest's constructor only logs that it is being created.
 */
using UnityEngine;

public class T1 : MonoBehaviour
{
    public StoreTest st;

    void Start()
    {
    }

    void Update()
    {
    }
}

public class StoreTest : StoreUnit<StoreTest>
{
    public StoreTest()
    {
        Debug.Log("StoreTest正在创建");
    }
}
