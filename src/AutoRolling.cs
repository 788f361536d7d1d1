/*
 * Scrolls the background's material texture upward by 0.01 texture units per second of SuperTimer
 * time.
 */
using UnityEngine;

public class AutoRolling : MonoBehaviour
{
    public SpriteRenderer bg;
    Material mat;
    Vector2 roll;
    void Start()
    {
        mat = bg.material;
    }

    // Update is called once per frame
    void Update()
    {
        roll.y += 0.01f * SuperTimer.DeltaTime;
        mat.mainTextureOffset = roll;
    }
}
