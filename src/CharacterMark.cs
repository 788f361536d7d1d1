/*
 * Shows a character's marks one at a time as an icon, either a sprite or a spawned copy of a
 * prefab. Callers queue reference-counted additions and removals through the Add and Remove
 * overloads, and Update folds them into the live marks before choosing what to show. Showing runs
 * as a cycle driven by the Animator's "magnify" flag: Update starts growing a mark, MagnifyDone
 * must be called when growth ends, Update later starts shrinking it, and ShrinkDone must be called
 * before the next mark can be picked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterMark : MonoBehaviour
{
    public float showTime = 1.5f;
    private float timer = 0;
    /// <summary>
    /// Live marks keyed by Sprite or GameObject, each with how many sources asked for it; a key
    /// leaves once its count drops to zero or below.
    /// </summary>
    readonly Dictionary<object, int> marks = new Dictionary<object, int>();
    /// <summary>
    /// Changes buffered by Add and Remove and applied on the next Update that is not hidden, so
    /// callers may queue them at any time.
    /// </summary>
    readonly Dictionary<object, int> adds = new Dictionary<object, int>();
    readonly Dictionary<object, int> removes = new Dictionary<object, int>();
    Animator animator;
    public SpriteRenderer icon;
    private bool noDisplay = true;
    private bool magnifying;
    private bool shrinking;
    /// <summary>
    /// Round-robin position into the keys of marks; starting at -1 makes the first pick key 0.
    /// </summary>
    private int index = -1;
    private GameObject markGo;
    public bool hide;
    private void Awake()
    {
        animator = GetComponent<Animator>();
        // Each instance gets its own random randNum between 0.4 and 0.6.
        animator.SetFloat("randNum", Random.Range(0.4f, 0.6f));
    }
    private void Update()
    {
        // While hidden, buffered changes stay pending and the cycle resets to noDisplay, so a
        // fresh pick happens once shown again.
        if (hide)
        {
            animator.SetBool("magnify", false);
            noDisplay = true;
            magnifying = false;
            shrinking = false;
            return;
        }

        // Additions are merged before removals, so an Add and a Remove of the same key in one
        // frame cancel out; a removal for a key not in marks is simply dropped.
        if (adds.Count > 0)
        {
            foreach (var item in adds)
            {
                if (marks.ContainsKey(item.Key))
                {
                    marks[item.Key] += item.Value;
                }
                else
                {
                    marks.Add(item.Key, item.Value);
                }
            }
            adds.Clear();
        }
        if (removes.Count > 0)
        {
            foreach (var item in removes)
            {
                if (marks.ContainsKey(item.Key))
                {
                    marks[item.Key] -= item.Value;
                    if (marks[item.Key] <= 0)
                    {
                        marks.Remove(item.Key);
                    }
                }
            }
            removes.Clear();
        }
        if (noDisplay)
        {
            if (marks.Count > 0)
            {
                // The modulo keeps the index valid after marks shrink; with three marks it runs 0,
                // 1, 2, 0.
                index = (index + 1) % marks.Count;
                object o = marks.Keys.ToList()[index];
                if (o is Sprite s)
                {
                    icon.sprite = s;
                    icon.transform.Clear();
                    markGo = null;
                    animator.SetBool("magnify", true);
                    noDisplay = false;
                    magnifying = true;
                    return;
                }
                if (o is GameObject go)
                {
                    icon.sprite = null;
                    icon.transform.Clear();
                    markGo = go;
                    Instantiate(go).transform.SetParentReset(icon.transform);
                    animator.SetBool("magnify", true);
                    noDisplay = false;
                    magnifying = true;
                    return;
                }
            }
        }
        else
        {
            if (!magnifying)
            {
                // A single mark that is already on screen stays shown and the timer does not run.
                if (marks.Count == 1)
                {
                    object o = marks.Keys.ToList()[0];
                    if (o is Sprite s && s == icon.sprite)
                    {
                        return;
                    }
                    if (o is GameObject go && go == markGo)
                    {
                        return;
                    }
                }
                // The mark is shrunk after showTime seconds, or at once if its key has left marks.
                timer += SuperTimer.DeltaTime;
                bool removing = timer >= showTime;
                bool spriteChanged = false;
                bool markGoChanged = false;
                if (icon.sprite != null)
                {
                    spriteChanged = !marks.Keys.ToList().Exists(o => o == icon.sprite);
                }
                if (markGo != null)
                {
                    markGoChanged = !marks.Keys.ToList().Exists(o => o == markGo);
                }
                if (removing || spriteChanged || markGoChanged)
                {
                    timer = 0;
                    animator.SetBool("magnify", false);
                    shrinking = true;
                }
            }
        }
    }
    public void Add(Sprite sprite)
    {
        if (adds.ContainsKey(sprite))
        {
            adds[sprite]++;
        }
        else
        {
            adds.Add(sprite, 1);
        }
    }
    public void Remove(Sprite sprite)
    {
        if (removes.ContainsKey(sprite))
        {
            removes[sprite]++;
        }
        else
        {
            removes.Add(sprite, 1);
        }
    }
    public void Add(GameObject mgo)
    {
        if (adds.ContainsKey(mgo))
        {
            adds[mgo]++;
        }
        else
        {
            adds.Add(mgo, 1);
        }
    }
    public void Remove(GameObject mgo)
    {
        if (removes.ContainsKey(mgo))
        {
            removes[mgo]++;
        }
        else
        {
            removes.Add(mgo, 1);
        }
    }
    public void MagnifyDone()
    {
        magnifying = false;
    }
    public void ShrinkDone()
    {
        noDisplay = true;
        shrinking = false;
    }
}
