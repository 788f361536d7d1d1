/*
 * Login screen: shows a notice kept in PlayerPrefs and, on click, runs the Open state and then
 * resumes into the state the saved game was in.
 */
using UnityEngine;
using UnityEngine.UI;

public class Login : MonoBehaviour
{
    public Text gameNotice;

    bool clickAlow = false;
    void Start()
    {
        SuperTimer.CoroutineStart(DataStatistics.Instance.UpdateNotice());
        // Clicks are ignored until this timer fires.
        SuperTimer.SetTimer(() =>
        {
            clickAlow = true;
        }, 1);
    }

    void Update()
    {
        // Polls every frame, so the notice shows as soon as it is written to PlayerPrefs.
        if (PlayerPrefs.HasKey("GameNotice") && !string.IsNullOrEmpty(PlayerPrefs.GetString("GameNotice")))
            gameNotice.text = PlayerPrefs.GetString("GameNotice");
    }

    public void OnClick()
    {
        if (!clickAlow) return;

        var gd = GameDispatcher.Instance;
        gd.Switch("Open", true, () =>
        {
            // This runs after Open has finished. A game saved in Explore, or in a battle begun
            // from exploration, resumes in Explore; everything else goes to City.
            if (StoreManager.Instance.GameState.Equals("Explore"))
            {
                gd.Switch("Explore", true, () => TripData.Instance.ExploreDataInit());
            }
            else if (StoreManager.Instance.GameState.Equals("Battle") && StoreManager.Instance.storeGame.battleFormOption)
            {
                gd.Switch("Explore", true, () => TripData.Instance.ExploreDataInit());
            }
            else
            {
                gd.Switch("City", true);
            }
        });
    }
}
