/*
 * Turns its object about the z axis each frame until its local up points at the target in a
 * TowardsArg. The target is taken from a transform, else a game object, else a fixed position.
 * Normal mode turns a fixed step per frame, and Lerp mode turns a fraction of the remaining
 * angle. Both snap the last bit and call Gone, which fires the callback once per arrival and
 * removes the component unless followThrough is set.
 */
using UnityEngine;

public class SuperTowards : MonoBehaviour
{
    public bool pause = false;

    TowardsArg args;
    bool isGone = false;

    public void SetArg(TowardsArg args)
    {
        this.args = args;
    }

    public void DestroySelf()
    {
        if (args != null)
        {
            // Marks the shared args, so any other component holding them removes itself on its
            // next Update.
            args.destroy = true;
        }
        Destroy(this);
    }

    void Update()
    {
        if (args == null || args.Pause)
            return;

        if (args.destroy)
        {
            DestroySelf();
            return;
        }

        pause = args.Pause;

        Vector2 targetPos;
        if (args.t_transform != null)       //判断朝向目标是：transform
            targetPos = (Vector2)(args.t_transform.position);
        else if (args.t_gameObject != null)     //判断朝向目标是：gameObject
            targetPos = args.t_gameObject.transform.position;
        else
            targetPos = args.t_position;

        var Target = new Vector2(targetPos.x, targetPos.y);

        Vector2 dirction = Target - new Vector2(transform.position.x, transform.position.y);
        // Vector2.Angle is unsigned, from 0 to 180; the turn direction comes from the local-space
        // test below.
        float angle = Vector2.Angle(transform.up, dirction);

        float currentAngle, nearMinAngle;
        if (args.routateMode == RoutateMode.Normal)    //按照一定速度旋转（观感更像Lerp）
        {
            // Example: speed 2 and DeltaTime 0.02 give 1.2 degrees a frame, and any remaining
            // angle within that step is finished in one snap.
            currentAngle = (args.routateSpeed * SuperTimer.DeltaTime * 30);
            nearMinAngle = currentAngle;
        }
        else     //按照Lerp 插值
        {
            //计算每次调整的角度
            currentAngle = Mathf.Lerp(0, angle, args.routateSpeed * SuperTimer.DeltaTime) / 2;
            nearMinAngle = 0.1f;
        }

        Vector3 pos = transform.InverseTransformPoint(new Vector3(Target.x, Target.y, 0));
        // A target on the local right needs a clockwise turn, hence the negative angle. A negative
        // speed snaps straight to the target.
        if (pos.x > 0)    //旋转到朝向目标
        {
            Near(angle);

            if (angle <= nearMinAngle || args.routateSpeed < 0)
            {
                transform.Rotate(Vector3.forward, -angle);
                Gone();
            }
            else
            {
                transform.Rotate(Vector3.forward, -currentAngle);
				isGone = false;
			}
        }
        else if (pos.x < 0)
        {
            Near(angle);

            if (angle <= nearMinAngle || args.routateSpeed < 0)
            {
                transform.Rotate(Vector3.forward, angle);
                Gone();
            }
            else
            {
                transform.Rotate(Vector3.forward, currentAngle);
				isGone = false;
            }
        }
        else //目标在正前方或者正后方时，负责旋转一个角度
        {
            if (pos.y > 0) //正前方
            {
                Gone();
            }
            else //正后方
            {
                // With the target directly behind, a negative speed turns a half circle at once;
                // otherwise one step breaks the tie so the sides test works on later frames.
                if (args.routateSpeed < 0)
                {
                    transform.Rotate(Vector3.forward, 180);
                }
                else
                {
                    transform.Rotate(Vector3.forward, currentAngle);
					isGone = false;
				}
            }
        }
    }

    void Gone()
    {
        // isGone limits the callback and removal to once per arrival; any frame that turns again
        // clears it.
        if (!isGone)
        {
            if (args.goneCallback != null && SuperTool.CheckDelegate(args.goneCallback))
                args.goneCallback(args.goneCallbackPar);

            if (!args.followThrough)
                Destroy(this);

			isGone = true;
        }
        args.IsNear = true;
    }

    void Near(float angle)
    {
        if (args.routateMode != RoutateMode.Lerp)
            return;

        // Only Lerp mode updates IsNear here; Gone sets it true in both modes.
        args.IsNear = angle <= args.nearAngle;
    }
}
