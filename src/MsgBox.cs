/*
 * A single shared dialog: Awake registers the first instance in Instance, destroys later copies
 * and starts with the container hidden. Ask, AskWithWarning and Notice look up the key as a
 * language entry, falling back to the key itself, apply the optional replace function, choose
 * which buttons show and store the callbacks. Ok and Cancel start a coroutine that waits two
 * frames, hides the dialog and then runs the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using SuperConfig;
using System.Collections;
using UnityEngine.EventSystems;


public class MsgBox : MonoBehaviour
{
	private static MsgBox _instance;

	[SerializeField]
	GameObject contaniner;
	[SerializeField]
	Text text;
	[SerializeField]
	Text warning;

	public GameObject ok1;
	public GameObject ok2;
	public GameObject cancel1;

	public GameObject bt_longPress;

	public static MsgBox Instance
	{
		get {
			return _instance;
		}
	}

	private Action ok;
	private Action cancel;

	void Awake()
	{
		if (_instance != null && _instance.gameObject != null) {
			Debug.LogWarning("出现多个对象\nError@" + typeof(MsgBox));
			GameObject.Destroy(gameObject);
			return;
		}
		_instance = GetComponent<MsgBox>();
		contaniner.SetActive(false);
	}

	/// <summary>
	/// A missing container counts as active.
	/// </summary>
	public bool IsActive {
		get {
			if(contaniner == null)
			{
				return true;
			}

			else
			{
				return contaniner.activeSelf;
			}
		}
	}

	/// <summary>
	/// Shows the long-press button and warning text in place of the normal OK; the content falls
	/// back to an empty string if replace returns null.
	/// </summary>
	public void AskWithWarning(string k, Action ok, Action cancel = null,Func<string,string> replace = null)
	{
		contaniner.SetActive(true);
		ok1.SetActive(false);
		ok2.SetActive(false);
		bt_longPress.SetActive(true);
		warning.gameObject.SetActive(true);
		cancel1.SetActive(true);
		var t = SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Language>.Get(k);
		var content = t == null ? k : t.ToString();
		if (replace != null) {
			content = replace(content);
		}
		text.text = content ?? "";
		this.ok = ok;
		this.cancel = cancel;
	}
	public void Ask(string k, Action ok = null, Action cancel = null,Func<string,string> replace = null)
	{
		contaniner.SetActive(true);
		ok1.SetActive(true);
		ok2.SetActive(false);
		bt_longPress.SetActive(false);
		warning.gameObject.SetActive(false);
		cancel1.SetActive(true);
		var t = SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Language>.Get(k);
		var content = t == null ? k : t.ToString();
		if (replace != null) {
			content = replace(content);
		}
		text.text = content;
		this.ok = ok;
		this.cancel = cancel;
	}

	/// <summary>
	/// Notice has only the OK button and clears any cancel callback left from an earlier prompt.
	/// </summary>
	public void Notice(string k,Action ok = null,Func<string,string> replace = null)
	{
		contaniner.SetActive(true);
		ok1.SetActive(false);
		ok2.SetActive(true);
		bt_longPress.SetActive(false);
		warning.gameObject.SetActive(false);
		cancel1.SetActive(false);
		var t = SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Language>.Get(k);
		var content = t == null ? k : t.ToString();
		if (replace != null) {
			content = replace(content);
		}
		text.text = content;
		this.ok = ok;
		cancel = null;
	}

	public void Ok()
	{
		SuperTimer.CoroutineStart(Wait(true), this);
	}

	/// <summary>
	/// ok and cancel are read when the wait ends, so they are whichever callbacks the latest prompt
	/// stored.
	/// </summary>
	IEnumerator Wait(bool isOk)
	{
		yield return SuperTimer.WaitFrame(2);
		// Hidden before the callback, so a prompt the callback opens stays shown.
		contaniner.SetActive(false);
		if(isOk)
		{
			if (ok != null) {
				ok();
			}
		}
		else
		{
			if (cancel != null) {
				cancel();
			}
		}
	}

	public void Cancel()
	{
		SuperTimer.CoroutineStart(Wait(false), this);
	}
}
