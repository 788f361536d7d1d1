/*
 * Singleton that spawns floating notice texts under itself. Each notice is a "Tip" instance whose
 * text is the localized string for key k, optionally rewritten by replace, then coloured, with its
 * Animator speed set. The short overload uses red at speed 1.
 */
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;

public class Tip : MonoBehaviour
{
    static Tip _instance;

    public static Tip Instance => _instance;

    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(Tip));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<Tip>();
    }

    public void Tips(string k, Color color, float speed = 1, System.Func<string, string> replace = null)
    {
        GameObject newText = SuperResource.GetInstance("Tip");
        Text newTextText = newText.GetComponent<Text>();
        string str = LegendWarProConfigCenter.c_Language._(k);
        // replace receives the already localized string, so placeholders are filled after lookup;
        // for example, s => s.Replace("%n%", "3").
        if (replace != null)
            str = replace(str);
        newTextText.text = str;
        newTextText.color = color;
        // Parenting happens after the text and colour are set, and the Animator speed is set last.
        newText.transform.SetParentReset(transform);
        Animator animator = newText.GetComponent<Animator>();
        animator.speed = speed;
    }

    public void Tips(string k, System.Func<string, string> replace = null)
    {
        Tips(k, Color.red, 1, replace);
    }
}
