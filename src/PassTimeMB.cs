/*
 * Shows the elapsed explore time, redrawing only when the hour count changes. For example, 30
 * hours reads as 1 day and 6 hours. Exactly 24 stays in hours because the test is strictly greater
 * than 24.
 */
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class PassTimeMB : MonoBehaviour
{
    public Text passTimeText;

	/// <summary>
	/// -1 forces a draw on the first frame for any non-negative time.
	/// </summary>
	private int lastTime = -1;
	
	private void Update()
	{
		var time = Daily.Instance.ExploreTime;
        if (time != lastTime)
        {
            lastTime = time;
            Draw();
        }
	}

	private void Draw()
    {
        var time = Daily.Instance.ExploreTime;
        
        if (time > 24 )
            passTimeText.text = string.Format("{0}{1}{2}{3}", time / 24, SuperConfig.ConfigDataBase<c_Language>.Get("text_day"), time % 24, SuperConfig.ConfigDataBase<c_Language>.Get("text_hour"));
        else
            passTimeText.text = string.Format("{0}{1}", time, SuperConfig.ConfigDataBase<c_Language>.Get("text_hour"));
    }
}
