/*
 * Sets the Animator's fadeOut flag when MSG_Stage.Init arrives; OnDestroy passes this same owner
 * to MessengerBulider.DisposeWith.
 */
using UnityEngine;

public class BattleIntro : MonoBehaviour
{

    private void Awake()
    {
        MessengerBulider builder = new MessengerBulider(this);
        builder.AddListener(MSG_Stage.Init, () =>
         {
             GetComponent<Animator>().SetBool("fadeOut", true);
         });
    }
    private void OnDestroy()
    {
        MessengerBulider.DisposeWith(this);
    }
}
