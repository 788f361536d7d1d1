/*
 * Tween that moves a transform to a target transform (followed as it moves) or point, one step a
 * frame through SuperTimer, at speed plus acceleration per second, and calls callback on arrival.
 * faceTo keeps its up axis turned to the target while it goes straight there; lookTarget makes it
 * fly along its up axis instead, turning toward the target in the plane. Turning runs at
 * rotateSpeed degrees per second (below 0: at once), which grows by rotateAddSpeed per second
 * (Line) or with the square of the time (Squa). The tween ends quietly if the transform is gone.
 */
using System;
using System.Collections;
using UnityEngine;

public class MoveArgs
{
    public enum AccelerationType { Line, Squa }

    Transform self, target;
    Vector3 point;
    float speed;
    public float acceleration, rotateSpeed, rotateAddSpeed;
    public AccelerationType rotateAddSpeedType;
    public bool lookTarget;
    public bool faceTo;
    public Action<object> callback;

    public static MoveArgs Create(Transform self, Transform target, float speed)
    {
        return new MoveArgs { self = self, target = target, point = target.position, speed = speed };
    }

    public static MoveArgs Create(Transform self, Vector3 target, float speed)
    {
        return new MoveArgs { self = self, point = target, speed = speed };
    }

    public void Move()
    {
        SuperTimer.CoroutineStart(Moving());
    }

    IEnumerator Moving()
    {
        float time = 0;
        while (true)
        {
            yield return SuperTimer.WaitFrame(1);
            if (self == null)
                yield break;
            if (target != null)
                point = target.position;
            float dt = SuperTimer.DeltaTime;
            time += dt;
            speed += acceleration * dt;
            rotateSpeed += rotateAddSpeed * (rotateAddSpeedType == AccelerationType.Squa ? 2 * time : 1) * dt;
            Vector3 dir = point - self.position;
            if (lookTarget || faceTo)
            {
                float angle = Vector2.SignedAngle(self.up, dir);
                if (rotateSpeed >= 0)
                    angle = Mathf.Clamp(angle, -rotateSpeed * dt, rotateSpeed * dt);
                self.Rotate(Vector3.forward, angle);
            }
            if (lookTarget)
                dir.z = 0;
            float step = speed * dt;
            if (dir.magnitude <= step)
            {
                self.position = point;
                callback?.Invoke(this);
                yield break;
            }
            self.position += (lookTarget ? self.up : dir.normalized) * step;
        }
    }
}
