/*
 * Waits until ConfigManager.IsDone, looks up the c_Language entry for key, and writes its string
 * into every Text in the list. A missing key throws NullReferenceException.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;
using SuperConfig;

public class TxtKey : MonoBehaviour
{
    public string key;

    public List<Text> text;

    IEnumerator Start()
    {
        if (!ConfigManager.IsDone)
            yield return new WaitUntil(()=>ConfigManager.IsDone);
        c_Language cl = ConfigDataBase<c_Language>.Get(this.key);
        if (cl == null)
        {
            throw new System.NullReferenceException("不存在"+ this.key + "的c_Language");
        }
        string temp = cl.ToString();
        // An empty list is filled once from GetComponentsInChildren, which includes this object's
        // own Text and only active children; if none are found, nothing is written.
        if (text.Count <= 0)
        {
            text.AddRange(GetComponentsInChildren<Text>());
            if (text.Count <= 0)
                yield break;
        }
        this.text.ForEach(t=>t.text = temp);
    }
}
