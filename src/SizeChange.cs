/*
 * Each frame, compares the content Text's height with the last seen value and, only when it
 * differs, sets this RectTransform's height to that height plus addSize.
 */
using UnityEngine;
using UnityEngine.UI;

public class SizeChange : MonoBehaviour
{
    public Text content;

    public int addSize;

    float lastSize;

    void OnEnable()
    {
        // Resetting to zero forces a resize on the first Update after enabling, unless the content
        // height is also zero.
        this.lastSize = 0f;
    }

    void Update()
    {
        float height = (this.content.transform as RectTransform).sizeDelta.y;
        if (height != this.lastSize)
        {
            this.lastSize = height;
            RectTransform rt = this.transform as RectTransform;
            rt.sizeDelta = rt.sizeDelta.SetY(height + this.addSize);
        }
    }
}
