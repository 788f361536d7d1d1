using UnityEngine;

public class DirIcon : MonoBehaviour
{
    Animator ani;
    public GameObject icon;

    public void Init(int dir)
    {
        switch (dir)
        {
            case 0://在上方
                break;
            case 1://在下方
                icon.transform.Rotate(Vector3.forward, 180);
                break;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        ani = GetComponent<Animator>();
    }

    public void Shine()
    {
        ani.SetBool("shine", true);
    }
}
