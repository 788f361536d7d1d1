/*
 * Holds one mouse event: the screen position and the hit objects, each mapped to the nearest
 * receiver on itself or its parents. Several objects can share one receiver, so AllRecever may
 * repeat entries. The drag offsets are left for the dispatcher to update.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TouchInfrom
{
	readonly Vector2 mousPosition;
	/// <summary>
	/// 点击的object
	/// </summary>
	/// <value>The order.</value>
	public GameObject[] Touches { get; private set; }
	/// <summary>
	/// 遍历的物体
	/// </summary>
	/// <value>The order.</value>
	public ISuperTouchRecever[] AllRecever
	{
		get
		{
			return touchDic.Values.ToArray();
		}
	}

	public Vector2 DragOffest { get; set; }
	public Vector2 DetlaOffest { get; set; }
    public Vector2 ScreenPosition
    {
        get
        {
			return mousPosition;
        }
    }

    readonly Dictionary<GameObject, ISuperTouchRecever> touchDic = new Dictionary<GameObject, ISuperTouchRecever>();
	public TouchInfrom(GameObject[] touches, Vector2 mousPosition)
	{
		this.Touches = touches;
		this.mousPosition = mousPosition;
		foreach (var touch in touches)
		{
			// GetComponentInParent checks the object, then its ancestors. Objects without a
			// receiver stay in Touches but are left out of the map.
			var recv = touch.transform.GetComponentInParent<ISuperTouchRecever>();
			if (recv != null)
			{
				touchDic.Add(touch, recv);
			}
		}
	}

	public bool ChildTouched(Transform father)
	{
		return Touches.Any(touch => touch.transform.IsChildOf(father));
	}

	public GameObject FirstTouchGameObject(ISuperTouchRecever recever)
	{
		// Returns null when the receiver was not hit.
		return touchDic.Where(pair => pair.Value == recever).Select(pair => pair.Key).FirstOrDefault();
	}

	public GameObject[] AllTouchGameObject(ISuperTouchRecever recever)
	{
		return touchDic.Where(pair => pair.Value == recever).Select(pair => pair.Key).ToArray();
	}

    public Vector2 WorldPosition(Camera cam = null)
    {
        if (cam == null)
            cam = Camera.main;

        // Uses the camera at call time, so the result shifts if the camera has moved since the
        // touch.
        return cam.ScreenToWorldPoint(mousPosition);
    }
}
