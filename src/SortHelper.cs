/*
 * True only when sortIndex is strictly greater than the other object's SortHelper value.
 */
using UnityEngine;
using SuperUI;

public class SortHelper : MonoBehaviour,ISupperLayoutComparer {
	public int sortIndex = 0;

	public bool SortCompear(GameObject compearObj) {
		return sortIndex > compearObj.GetComponent<SortHelper>().sortIndex;
	}
}
