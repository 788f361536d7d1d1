/*
 * Launches a projectile that homes in on a target along a curve, then calls the hit callback and
 * destroys itself on arrival.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;


/// <summary>
/// 弧线子弹
/// </summary>
public class BulletCurve : MonoBehaviour, IBullet
{
    public void Init(Transform tar, Action hitCallback)
    {
        // A random starting rotation makes each bullet set off in a different direction before it
        // turns toward the target.
        transform.Rotate(Vector3.forward, Random.Range(0f, 360f));
        var arg = MoveArgs.Create(transform, tar, 1);
        arg.acceleration = 3;
        arg.rotateSpeed = 40;
        arg.rotateAddSpeed = 50;
        arg.rotateAddSpeedType = MoveArgs.AccelerationType.Squa;
        arg.lookTarget = true;
        arg.callback = o =>
        {
            hitCallback();
            Destroy(gameObject);
        };
        arg.Move();
    }
}
