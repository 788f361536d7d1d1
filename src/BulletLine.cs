/*
 * Moves a projectile straight toward a target at the inspector-set speed, calls the hit callback
 * on arrival, then destroys itself.
 */
using System;
using UnityEngine;


/// <summary>
/// 直线子弹
/// </summary>
public class BulletLine : MonoBehaviour, IBullet
{
    public float speed;
    public void Init(Transform tar, Action hitCallback)
    {
        var arg = MoveArgs.Create(transform, tar, speed);
        arg.acceleration = 5;
        arg.faceTo = true;
        arg.rotateSpeed = -1;
        arg.callback = o =>
        {
            hitCallback();
            Destroy(gameObject);
        };
        arg.Move();
    }
}
