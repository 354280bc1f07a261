using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

/// <summary>
/// One test a job of ../shared/jobs.md, each through the running game.
/// </summary>
public class game_tests : pit
{
    [Fact]
    public void start_plays_the_intro_then_repeats_the_main_menu()
    {
        if (spawn()) return;
        hear("norlavan");
        hear("title");
        hear("main_menu");
        DateTime first = DateTime.Now;
        hear("main_menu", 15);
        // 600 ticks at 60 a second.
        Assert.InRange((DateTime.Now - first).TotalSeconds, 9, 11.5);
    }

    [Fact]
    public void the_first_pad_pressed_becomes_the_players()
    {
        if (spawn()) return;
        attach_pad();
        hear("main_menu");
        press(A, 1);
        hear("tutorial2");
        wait_for(() => m.tutorial_running, "the tutorial");
        press(BACK, 0);
        Thread.Sleep(500);
        Assert.False(game.finishedflag);
        press(BACK, 1);
        wait_end();
    }

    [Fact]
    public void main_menu_start_plays_the_levels_and_back_quits()
    {
        if (spawn()) return;
        hear("main_menu");
        press(START);
        hear("L1");
        enter_level(1);
        Assert.DoesNotContain("tutorial1", heard_since());
        kill_all();
        hear("level1_end");
        hear("L2");
    }

    [Fact]
    public void tutorial_leads_from_facing_to_biting_then_to_the_levels()
    {
        if (spawn()) return;
        Guide.ShowSignIn(1, false);
        hear("main_menu");
        press(A);
        hear("tutorial1");
        hear("tutorial_trial");
        Assert.Equal(GamerPresenceMode.TutorialMode, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode);
        hear("tutorial2");
        wait_for(() => m.tutorial_running, "the tutorial");
        chase("tutorial3", "tutorial4", "tutorial5");
        hear("L1");
    }

    [Fact]
    public void a_level_is_played_with_the_stick_and_won_by_biting()
    {
        if (spawn()) return;
        Guide.ShowSignIn(1, false);
        reach_level(1);
        SignedInGamer g = Gamer.SignedInGamers[PlayerIndex.One];
        Assert.Equal(GamerPresenceMode.Level, g.Presence.PresenceMode);
        Assert.Equal(1, g.Presence.PresenceValue);
        chase("level1_end");
        hear("L2");
        Assert.Equal(2, g.Presence.PresenceValue);
    }
}
