/*
 * What a SuperTowards turns toward and how: the target (transform, else game object, else a
 * fixed position), the turning mode and speed (below 0 snaps), the angle counted as near, and the
 * callback run on arrival. Setting destroy removes every SuperTowards sharing these args.
 */
using System;
using UnityEngine;

public class TowardsArg
{
    public bool destroy;
    public bool Pause { get; set; }
    public Transform t_transform;
    public GameObject t_gameObject;
    public Vector2 t_position;
    public RoutateMode routateMode;
    public float routateSpeed;
    public float nearAngle;
    public bool IsNear { get; set; }
    public bool followThrough;
    public Action<object> goneCallback;
    public object goneCallbackPar;
}
