// The City's day cycle by the next-day click (the day shown, the first heroes in the
// hero bar, hall recruits, healing, explorers coming back) and the story: the first plot played
// through by clicks (the battle's dialogue is in BattleTests).
using System.Linq;
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CityTests
{
    /// <summary>
    /// Looks up the hero bar card by its name text; Single makes the test fail if the hero has no
    /// card or more than one.
    /// </summary>
    static HeroBoxBottom Card(Character hero)
    {
        return HeroBoxBottom.All.Single(b => b.heroName.text == hero.storeHero.heroName);
    }

    [Fact]
    public void Next_day_click_passes_one_day_shows_it_and_the_first_heroes_are_in_the_hero_bar()
    {
        Play.NewPlayer();
        Play.ToCity();
        var title = CityTitle.Instance;
        Assert.Equal("第1天", title.todayText.text);
        // Both sides are sorted by name, so the layout order of the cards does not matter, but
        // every stored hero needs exactly one card under heroAddPos and no card may be extra.
        Assert.Equal(StoreManager.Instance.heros.Select(h => h.storeHero.heroName).OrderBy(n => n),
            HeroBoxBottomManager.Instance.heroAddPos.GetComponentsInChildren<HeroBoxBottom>().Select(b => b.heroName.text).OrderBy(n => n));
        Assert.False(title.nextDay.gameObject.activeSelf);

        // The first mission opens it; a second click while the day turns is ignored.
        Play.TakeTheMap();
        title = CityTitle.Instance;
        Assert.True(title.nextDay.gameObject.activeSelf);
        title.nextDay.OnPointerClick(new PointerEventData(null));
        title.nextDay.OnPointerClick(new PointerEventData(null));
        // tomorrowText reads day 2, not day 3, which is what shows the second click did nothing.
        Assert.Equal("第2天", title.tomorrowText.text);
        // Ten frames let the day turn finish; the stored day, todayText and the animator's "ani"
        // flag are then all checked for the finished state.
        Engine.RunFrames(10);
        Assert.Equal(2, Daily.storeUnitDaily.today);
        Assert.Equal("第2天", title.todayText.text);
        Assert.False(title.ani.GetBool("ani"));
        // Still three cards after the day refresh, so the bar is not filled twice.
        Assert.Equal(3, HeroBoxBottom.All.Count);
        // The transmitter's mission list, made again for the day, leaves no icon behind.
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.parent == null && t.name.StartsWith("explore_icon"));
        Assert.Empty(Debug.Errors);

        // After a restart the City still shows day 2, so the turned day was saved.
        Play.Restart();
        Play.ToCity();
        Assert.Equal("第2天", CityTitle.Instance.todayText.text);
    }

    [Fact]
    public void Hall_recruits_are_made_on_day_one_and_renewed_every_hero_refresh_day()
    {
        Play.FirstMission();
        var store = StoreManager.Instance.storeGame;
        // ToList copies the keys, so the comparison after later days is made against the batch as
        // it was now.
        var first = store.notRecruitedKey.ToList();
        Assert.InRange(first.Count, 2, 3);
        // Two NextDay calls end on day 4, so the keys are first read on day 2; one day later they
        // are unchanged in order and content.
        Play.NextDay();
        Assert.Equal(first, store.notRecruitedKey);

        Play.NextDay();
        Assert.Equal(4, Daily.storeUnitDaily.today);
        Assert.InRange(store.notRecruitedKey.Count, 2, 3);
        // On day 4 the whole batch is new: no old key remains, none is left in the save text, and
        // recruits do not add to the three heroes.
        Assert.Empty(store.notRecruitedKey.Intersect(first));
        Assert.All(first, k => Assert.DoesNotContain(k, StoreManager.Instance.SaveStr));
        Assert.Equal(3, StoreManager.Instance.heros.Count);
    }

    [Fact]
    public void Explorers_come_back_on_their_day_and_heroes_heal_faster_in_hospital_and_leave_it_when_whole()
    {
        Play.NewPlayer();
        Play.ToCity();
        Play.TakeTheMap();
        var patient = StoreManager.Instance.heros[0];
        var other = StoreManager.Instance.heros[1];
        // The second starting hero is on explore after TakeTheMap with the one-day return text on
        // his card; the next day frees him and hides the indicator.
        Assert.Equal(HeroState.OnExplore, other.storeHero.state);
        Assert.Equal("1天后回归", Card(other).stateIndicatorText.text);
        Play.NextDay();
        Assert.Equal(HeroState.Free, other.storeHero.state);
        Assert.False(Card(other).stateIndicator.activeSelf);

        patient.storeHero.state = HeroState.InTherapy;
        // Both heroes drop to 10 HP; Engine.Frame lets the patient's card show the therapy text.
        patient.SetProperty(e_GameProperty.CurrentHp, 10, false);
        other.SetProperty(e_GameProperty.CurrentHp, 10, false);
        Engine.Frame();
        Assert.Equal("治疗中", Card(patient).stateIndicatorText.text);

        // A day gives half the MaxHp (100) in hospital, a tenth elsewhere.
        Play.NextDay();
        // 10 + 50 = 60 in hospital and 10 + 10 = 20 elsewhere; the patient is not yet whole, so he
        // stays in therapy.
        Assert.Equal(60, patient.storeHero.currentHp);
        Assert.Equal(20, other.storeHero.currentHp);
        Assert.Equal(HeroState.InTherapy, patient.storeHero.state);
        Play.NextDay();
        // 60 + 50 would pass MaxHp, so HP stops at 100, and being whole sends the patient out of
        // therapy and hides his card's indicator.
        Assert.Equal(100, patient.storeHero.currentHp);
        Assert.Equal(HeroState.Free, patient.storeHero.state);
        Assert.False(Card(patient).stateIndicator.activeSelf);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void The_first_plot_plays_frame_by_frame_on_clicks_and_ends_with_its_callback()
    {
        Play.NewPlayer();
        Play.ToCity();
        var plot = PlotMgr.Instance;
        var click = plot.container.GetComponent<Button>();
        // Two seconds bring up the first plot text, and the sound stays silent while the plot
        // shows.
        Engine.RunSeconds(2);
        Assert.Equal("战火烧到了小镇。", plot.text.text);
        Assert.False(SoundMgr.Instance.Playing);

        // A click during the fade between frames is ignored.
        click.Click();
        click.Click();
        Engine.Frame();
        // The click in the same frame and the one a frame later both land in the fade; after three
        // seconds the second text shows and the plot is still open, so only the first click
        // counted.
        click.Click();
        Engine.RunSeconds(3);
        Assert.Equal("召集英雄，守住这里。", plot.text.text);
        Assert.True(plot.container.activeSelf);

        click.Click();
        // The last click closes the plot within the bound of 300 given to RunUntil, and the sound
        // silent until now plays, which is how the end callback is checked.
        Assert.True(Engine.RunUntil(() => !plot.container.activeSelf, 300));
        Assert.True(SoundMgr.Instance.Playing);
        Assert.Empty(Debug.Errors);
    }
}
