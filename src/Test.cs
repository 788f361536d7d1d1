/*
 * Loads configuration at start, moves this object to the pointer's world position while dragged,
 * and logs the receivers a drop lands on.
 */
using System.Collections.Generic;
using SuperUI;
using UnityEngine;
using UnityEngine.EventSystems;

public class Test : MonoBehaviour
{
    public Canvas can;
    private RectTransform rc;

    void Start()
    {
        SuperConfig.ConfigManager.LoadInUnity("Config\\ConfigPath");
        rc = transform as RectTransform;
    }

    void Update()
    {
    }

    public void OnDrag(PointerEventData p)
    {
        // The point is stored as a Vector2, so the object is placed at z = 0.
        Vector2 worldPos = Camera.main.ScreenToWorldPoint(p.position);
        transform.position = worldPos;
    }

    public void OnDrop(List<SuperDragReceiver> l)
    {
        Debug.Log(SuperTool.Show<SuperDragReceiver>(l, ","));
    }
}
