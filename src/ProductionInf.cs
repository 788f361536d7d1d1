/*
 * Lists what mine m needs: a title and one line per required mine and amount from its c_Mine row,
 * then after the frame ends sets its height to the content height plus 50.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using SuperConfig;
using SuperUI;
using LegendWarProConfigCenter;

public class ProductionInf : MonoBehaviour
{
	public Text text;
	public Text content;

	public IEnumerator Init(e_Mine m)
	{
		text.text = c_Language._("text_生产信息").Replace("%mine%", c_Language._(m.ToString()));
		var mineConfig = ConfigDataBase<c_Mine>.Find(p => {
			return p.mine == m;
		});

		StringBuilder sb = new StringBuilder();
		if (mineConfig.need_mines != null) {
			// need_num is indexed alongside need_mines; lines are joined by CRLF with none after
			// the last, so two needs give exactly two lines.
			for (int i = 0; i < mineConfig.need_mines.Count; i++) {
				sb.Append(c_Language.Get(mineConfig.need_mines[i].ToString()) + " × " + mineConfig.need_num[i]);
				if (i < mineConfig.need_mines.Count - 1) {
					sb.Append("\r\n");
				}
			}
		}
		
		content.text = sb.ToString();
		yield return new WaitForEndOfFrame();
		var rect = transform as RectTransform;
		rect.sizeDelta = SuperTool.SetY(rect.sizeDelta, 
			content.rectTransform.sizeDelta.y + 50);
	}
}
