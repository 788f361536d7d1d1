/*
 * One alchemy level entry: it shows the level through the language template and eases the
 * animator's Blend toward 1 while selected and toward 0 otherwise.
 */
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class AlchemyLevelItem : MonoBehaviour
{
    public float aniSpeed = 5;
    public Text text;
    public c_Alchemy config;
    public bool select;
    float lerp;
    Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void Init(c_Alchemy config)
    {
        this.config = config;
        text.text = c_Language._("text_炼金等级").Replace("%level%", config.level.ToString());
    }


    private void Update()
    {
        if(select)
        {
            // Each frame covers aniSpeed × DeltaTime of the remaining gap; with 5 and a delta of
            // 0.02, that is 10% per frame, so the blend slows as it nears its target.
            lerp = Mathf.Lerp(lerp, 1, aniSpeed * SuperTimer.DeltaTime);
        }
        else
        {
            lerp = Mathf.Lerp(lerp, 0, aniSpeed * SuperTimer.DeltaTime);
        }
        animator.SetFloat("Blend", lerp);
    }
}
