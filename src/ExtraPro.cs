/*
 * Holds one property row: a dot and a text that SetColor paints with the same entry of colors, so
 * index must be within that array.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtraPro : MonoBehaviour {
	public Color[] colors;
	public Image point;
	public Text proText;

	public Color PointColor {
		get {
			return point.color;
		}
		set {
			point.color = value;
		}
	}

	public Color TextColor {
		get {
			return proText.color;
		}
		set {
			proText.color = value;
		}
	}

	public void SetColor(int index){
		PointColor = colors [index];
		TextColor = colors [index];
	}
}
