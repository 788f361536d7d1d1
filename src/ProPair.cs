/*
 * One property row (prefab "ProPair"): a label and its value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProPair : MonoBehaviour
{
    public Text label;
    public Text value;

    public void Init(string label, string value)
    {
        this.label.text = label;
        this.value.text = value;
    }
}
