/*
 * Each time the object is enabled, it rebuilds one backtracking button for each stored day except
 * the last. An empty store gives a loop bound of -1, so no buttons appear.
 */
using UnityEngine;

public class GameOver : MonoBehaviour
{
    public Transform opPos;
    public GameObject simOps;

    public void OnEnable()
    {
        SuperTool.Clear(opPos);
        Backtracking.Instance.GetStroeData(out var days, out _);
        for (int i = 0; i < days.Count - 1; i++)
        {
            var item = Instantiate(simOps);
            var btk = item.GetComponent<BacktrackingButton>();
            // Copying the day into a local for each iteration keeps each lambda bound to its own
            // day.
            var index = days[i];
            btk.Init(days[i], () =>
            {
                Backtracking.Instance.BacktrackingTo(index);
            });
            item.SetActive(true);
            SuperTool.SetParentReset(item.transform, opPos);
        }
    }
}
