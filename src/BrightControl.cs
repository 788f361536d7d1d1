/*
 * Dims or brightens a group of UI images, texts and sprite renderers together. Reset stores each
 * element's starting colour, and Update recomputes every colour from that stored copy when bright
 * changes, so repeated changes never compound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BrightControl : MonoBehaviour
{
    [Range(0,1)]
    public float bright = 1;
    /// <summary>
    /// Reset sets this to -1, which is outside the 0..1 range of bright, so the next Update always
    /// reapplies the colours.
    /// </summary>
    private float lastBirght = 1;
    
    public List<Image> images;
    public List<Text> texts;
    public List<SpriteRenderer> sprites;

    private List<Color> initCol;

    void Start()
    {
        Reset();
    }

    public void Reset()
    {
        lastBirght = -1;
        // Children are collected only when all three lists are empty or null, so lists filled by
        // hand are kept as they are.
        if (images == null || images.Count <= 0)
        {
            if (texts == null || texts.Count <= 0) {
                if (sprites == null || sprites.Count <= 0) {
                    images = new List<Image>(GetComponentsInChildren<Image>());
                    texts = new List<Text>(GetComponentsInChildren<Text>());
                    sprites = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>());
                }
            }
        }

        // Images come first, then texts, then sprites, each in list order, and Update depends on
        // this order to map an index back to its element.
        initCol = new List<Color>(images.Count + texts.Count + sprites.Count);
        foreach (var item in images)
        {
            initCol.Add(item.color);
        }

        foreach (var item in texts)
        {
            initCol.Add(item.color);
        }

        foreach (var item in sprites)
        {
            initCol.Add(item.color);
        }
    }

    void Update()
    {
        if (bright != lastBirght)
        {
            lastBirght = bright;
            for (int i = 0; i < initCol.Count; i++)
            {
                var col = SuperTool.SetBright(initCol[i], bright);
                // With 2 images and 3 texts, index 4 maps to texts[2] and index 5 maps to
                // sprites[0].
                if (i < images.Count){
                    images[i].color = col;
                }
                else if (i < images.Count + texts.Count){
                    texts[i - images.Count].color = col;
                }
                else if (i < images.Count + texts.Count + sprites.Count){
                    sprites[i - images.Count - texts.Count].color = col;
                }
            }
        }
    }
}
