/*
 * Holds at most one soul module at a fixed spot and takes part in the same MSG_ModuleBind exchange
 * as SoulBlocker. A module lands when it is within leastDistance of this object and the slot is
 * empty or already holds it. DropDown then announces the bind so other receivers release the
 * module, and the Bind setter snaps it to this position. When another receiver announces that it
 * took the held module, the slot is cleared.
 */
using SuperUI;
using UnityEngine;

[RequireComponent(typeof(SuperDragReceiver))]
public class SoulModelLander : MonoBehaviour,IModulReceiver
{
    private SoulModuleObject bind;
    public SoulModuleObject Bind
    {
        get { return bind; }
        set
        {
            bind = value;
            if(bind!=null)
            {
                bind.transform.position = transform.position;
            }
        }
    }

    public float leastDistance;

    private void Awake()
    {
        MessengerBulider mb = new MessengerBulider(this);
        mb.AddListener<SoulModuleObject, IModulReceiver>("MSG_ModuleBind", (SoulModuleObject sm, IModulReceiver re) =>
        {
            if(re==this)
            {
                return;
            }
            if (Bind == sm)
            {
                Bind = null;
            }
        });
    }
    private void OnDestroy()
    {
        MessengerBulider.DisposeWith(this);
    }

    public bool DropDown(SoulModuleObject sm)
    {
        if (CheckLanding(sm))
        {
            MessengerBulider.Post("MSG_ModuleBind", sm, (IModulReceiver)this);
            Bind = sm;
            return true;
        }
        return false;
    }

    public bool Land(SoulModuleObject sm)
    {
        return CheckLanding(sm);
    }

    bool CheckLanding(SoulModuleObject sm)
    {
        if (Bind!=null&&Bind!=sm)
        {
            return false;
        }
        return Vector2.Distance(transform.position, sm.transform.position)<leastDistance;
    }
}
