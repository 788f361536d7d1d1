/*
 * Declares one boolean check that an implementer runs against another GameObject.
 */
using UnityEngine;

namespace SuperUI
{
    public interface ISupperLayoutComparer
    {
        bool SortCompear(GameObject compearObj);
    }
}
