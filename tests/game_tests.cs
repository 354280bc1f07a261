/*
 * Checks each job of the game end to end through the pit harness. Each test first calls spawn: in
 * the test host this reruns the same test in a new game process and returns true, so the body
 * after it only runs inside the game. There the body listens for cues with hear, works the virtual
 * pad, and reads or sets main_class's fields through m. hear takes cues in order, so a test's hear
 * calls must follow the order in which the game plays them. heard_since then lists only what
 * started after the last cue heard.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using InThePit_XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

/// <summary>
/// One test a job of the game, each through the running game.
/// </summary>
public class game_tests : pit
{
    [Fact]
    public void start_plays_the_intro_then_repeats_the_main_menu_and_back_quits()
    {
        // In the game process spawn returns false and the test goes on; in the host it returns
        // true only after the child process has passed.
        if (spawn()) return;
        hear("norlavan");
        // Wall time and the process's CPU time are taken once norlavan starts, so the check below
        // covers only the title and menu lines.
        DateTime first = DateTime.Now;
        TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
        hear("title");
        hear("main_menu");
        // A line is waited out a tick at a time, as the menu is, and holds no whole core.
        double line = (DateTime.Now - first).TotalSeconds;
        // CPU time counts all threads, so lines that take 2 s to play allow at most 1.5 s of CPU.
        Assert.InRange((Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalSeconds, 0, line * 3 / 4);
        first = DateTime.Now;
        cpu = Process.GetCurrentProcess().TotalProcessorTime;
        // Waits for the menu line to come round again, within 15 seconds instead of the default
        // 30.
        hear("main_menu", 15);
        // 600 ticks at 60 a second.
        double waited = (DateTime.Now - first).TotalSeconds;
        Assert.InRange(waited, 9, 11.5);
        // Waiting for the ticks holds no whole core.
        Assert.InRange((Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalSeconds, 0, waited / 2);
        // Back at the main menu quits: the game's flow sets finishedflag, and the next Update
        // exits.
        press(BACK);
        wait_end();
        Assert.True(game.finishedflag);
    }

    [Fact]
    public void the_first_pad_pressed_becomes_the_players()
    {
        if (spawn()) return;
        // A second virtual pad is attached, so pad 1 can start the game while pad 0 stays idle.
        attach_pad();
        hear("main_menu");
        // A on pad 1 is the first press, so pad 1 becomes the player's pad.
        press(A, 1);
        hear("tutorial2");
        // Turned away from the victim, so no tutorial line plays for the Back below to cut short.
        m.player.rot = 0;
        wait_for(() => m.tutorial_running, "the tutorial");
        // Back on pad 0 is not the player's pad, so half a second later the game is still running.
        press(BACK, 0);
        Thread.Sleep(500);
        Assert.False(game.finishedflag);
        press(BACK, 1);
        wait_end();
    }

    [Fact]
    public void main_menu_start_plays_the_levels_without_the_tutorial()
    {
        if (spawn()) return;
        hear("main_menu");
        // Start at the main menu goes straight to level 1 instead of the tutorial that A leads to.
        press(START);
        hear("L1");
        enter_level(1);
        Assert.DoesNotContain("tutorial1", heard_since());
        // Ending every sprite of level 1 leads to its end line and then to level 2's.
        kill_all();
        hear("level1_end");
        hear("L2");
    }

    [Fact]
    public void tutorial_leads_from_facing_to_biting_then_to_the_levels()
    {
        if (spawn()) return;
        // Signs in a local profile on pad one, so the presence that the game sets can be read
        // back.
        Guide.ShowSignIn(1, false);
        hear("main_menu");
        press(A);
        hear("tutorial1");
        // The trial line plays because Guide starts in trial mode.
        hear("tutorial_trial");
        Assert.Equal(GamerPresenceMode.TutorialMode, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode);
        hear("tutorial2");
        wait_for(() => m.tutorial_running, "the tutorial");
        // chase steers toward e[0] and bites it until each of the three tutorial lines is heard in
        // turn.
        chase("tutorial3", "tutorial4", "tutorial5");
        hear("L1");
        Assert.Equal(GamerPresenceMode.Level, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode);
    }

    [Fact]
    public void a_level_is_played_with_the_stick_and_won_by_biting()
    {
        if (spawn()) return;
        Guide.ShowSignIn(1, false);
        reach_level(1);
        SignedInGamer g = Gamer.SignedInGamers[PlayerIndex.One];
        Assert.Equal(GamerPresenceMode.Level, g.Presence.PresenceMode);
        // PresenceValue holds the level number: 1 here, then 2 once level 2 begins.
        Assert.Equal(1, g.Presence.PresenceValue);
        chase("level1_end");
        hear("L2");
        Assert.Equal(2, g.Presence.PresenceValue);
    }

    [Fact]
    public void the_gladius_is_hurt_by_a_bite_slashes_back_and_dies_by_the_next()
    {
        if (spawn()) return;
        reach_level(4);
        sprite_class player = m.player, gladius = m.e[0];
        // The player is placed one unit from the gladius, in reach of the A bite that is held down
        // next.
        player.x = gladius.x;
        player.y = gladius.y + 1;
        button(A, true);
        hear("gladius_hurt");
        // The first bite leaves the gladius alive with no hit point left, and it slashes back.
        wait_for(() => gladius.hp == 0, "the gladius to lose its hit point");
        hear("gladius_attack");
        hear("slashes");
        hear("roar");
        // The slash gives the player grace, which blocks a bite; once grace runs out the player is
        // moved back beside the gladius, and the A still held bites again.
        wait_for(() => m.grace == 0, "grace to run out");
        player.x = gladius.x;
        player.y = gladius.y + 1;
        hear("scream");
        hear("level4_end");
    }

    [Fact]
    public void the_second_hit_loses_and_continue_offers_hint_retry_and_quit()
    {
        if (spawn()) return;
        reach_level(4);
        lose();
        hear("level4_lose");
        hear("gameover");
        hear("continue");
        // Y at the continue menu plays level 4's hint and then starts the level again.
        press(Y);
        hear("hint4");
        enter_level(4);
        lose();
        hear("continue");
        // A retries level 4 without a hint.
        press(A);
        enter_level(4);
        lose();
        hear("continue");
        // Back at the continue menu quits.
        press(BACK);
        wait_end();
    }

    static void lose()
    {
        // The first hit gives the player grace, so grace is cleared before the second hit, which
        // ends the player.
        m.e[0].hurt_player();
        hear("roar");
        m.grace = 0;
        m.e[0].hurt_player();
        hear("creature_die");
    }

    [Fact]
    public void start_a_lost_pad_or_focus_pauses_start_resumes_y_tells_the_controls_back_quits()
    {
        if (spawn()) return;
        reach_level(1);
        press(START);
        hear("pause");
        DateTime first = DateTime.Now;
        // While paused the pause line repeats; this second one must come 9 to 11.5 seconds after
        // the first.
        hear("pause", 15);
        Assert.InRange((DateTime.Now - first).TotalSeconds, 9, 11.5);
        press(START);
        // A wallhit after resuming shows that the level runs again.
        hear("wallhit");
        press(START);
        hear("pause");
        press(Y);
        hear("controls");
        // The pad is lost as a line plays.
        detach_pad();
        hear("wallhit");
        // The lost pad pauses the game once the line has played.
        hear("pause");
        attach_pad();
        // The pad is given 200 ms to be seen again before Start resumes.
        Thread.Sleep(200);
        press(START);
        hear("wallhit");
        // Hiding the window takes the focus away, which pauses too.
        show_window(false);
        hear("pause");
        press(BACK);
        wait_end();
    }

    [Fact]
    public void start_and_back_cut_a_line_short()
    {
        if (spawn()) return;
        // hear returns the Cue itself, so its IsStopped can be polled.
        Cue line = hear("norlavan");
        DateTime begun = DateTime.Now;
        // Start is held down rather than pressed, so the stop can be timed before the release.
        button(START, true);
        wait_for(() => line.IsStopped, "norlavan to stop", 1);
        // A placeholder line lasts a quarter second.
        Assert.True((DateTime.Now - begun).TotalSeconds < 0.2);
        Thread.Sleep(400);
        // Nothing plays while Start is held; the title only comes after the release.
        Assert.Empty(heard_since());
        button(START, false);
        line = hear("title");
        begun = DateTime.Now;
        button(BACK, true);
        wait_for(() => line.IsStopped, "title to stop", 1);
        Assert.True((DateTime.Now - begun).TotalSeconds < 0.2);
        // The Back that cut the line short does not quit from the menu.
        Thread.Sleep(400);
        Assert.Empty(heard_since());
        button(BACK, false);
        hear("main_menu");
        Thread.Sleep(400);
        Assert.False(game.finishedflag);
    }

    [Fact]
    public void the_trial_ends_at_the_buy_menu_which_signs_in_and_back_quits()
    {
        if (spawn()) return;
        reach_level(4);
        kill_all();
        hear("level4_end");
        Cue line = hear("demo_end");
        wait_for(() => line.IsStopped, "demo_end to end");
        Assert.Null(Gamer.SignedInGamers[PlayerIndex.One]);
        press(A);
        Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
        press(A);
        Thread.Sleep(500);
        Assert.Empty(heard_since());
        Assert.False(game.finishedflag);
        press(BACK);
        wait_end();
    }

    [Fact]
    public void after_level_ten_the_time_and_the_credits_play_and_the_program_ends()
    {
        if (spawn()) return;
        Guide.SimulateTrialMode = false;
        Guide.ShowSignIn(1, false);
        reach_level(10);
        kill_all();
        hear("total_time");
        hear("title");
        hear("credits");
        Assert.Equal(GamerPresenceMode.WatchingCredits, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode);
        wait_end();
    }

    [Fact]
    public void the_pad_rumbles_for_hits_grace_walls_and_nearness()
    {
        if (spawn()) return;
        hear("main_menu");
        // set_feedback(3, 2) reads back as 65535 on both motors, so values past full are held at
        // full.
        m.set_feedback(3, 2);
        Assert.Equal((65535, 65535), last_rumble());
        m.kill_control();
        Assert.Equal((0, 0), last_rumble());
        press(START);
        enter_level(1);
        sprite_class player = m.player;
        // The hit runs while the update is held, so no tick changes the rumble before it is read.
        between_ticks(m.e[0].hurt_player);
        Assert.Equal((65535, 65535), last_rumble());
        // After 30 ticks the grace left drives the left motor.
        wait_for(() => last_rumble().high == 0, "the hit to pass", 2);
        // Allows from 14563 to 17293 on the left motor, that is 80/360 to 95/360 of 65535.
        Assert.InRange(last_rumble().low, 65535 * 80 / 360, 65535 * 95 / 360);
        wait_for(() => m.grace == 0 && last_rumble() == (0, 0), "grace to run out");
        player.y = 46;
        // 13107 is a fifth of 65535.
        wait_for(() => last_rumble() == (0, 13107), "the rumble of a victim 4 units away");
        player.y = 48;
        wait_for(() => last_rumble() == (0, 65535), "the rumble of a victim in reach");
        // Past the wall, the push back in is felt at full on the left motor.
        player.y = -105;
        wait_for(() => last_rumble().low == 65535, "the wall's push");
        // A change of rumble as the pad is lost waits a tick between tries while the game has not
        // yet seen the loss (its update held here), and ends once it has.
        Task change = null;
        between_ticks(() =>
        {
            detach_pad();
            TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
            // set_feedback runs on a task, because with the pad gone it keeps waiting until the
            // game's update has seen the loss.
            change = Task.Run(() => m.set_feedback(0.5, 0.5));
            Thread.Sleep(300);
            // Over 300 ms of waiting, under 0.15 s of CPU shows that it waits tick by tick rather
            // than spinning.
            Assert.InRange((Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalSeconds, 0, 0.15);
        });
        // Once the update is released, the loss is seen, the game pauses and the change can end.
        hear("pause");
        wait_for(() => change.IsCompleted, "the change to end", 2);
    }

    [Fact]
    public void sounds_sit_where_the_sprites_are_and_the_listener_turns_with_the_player()
    {
        if (spawn()) return;
        reach_level(1);
        sprite_class player = m.player;
        player.x = 10;
        // The victim stays put, yet its emitter moves when the player moves, so the position
        // depends on the player's place.
        wait_for(() => m.e[0].emitter.Position == new Vector3(-5, 0, 25), "the victim's sound to move");
        // Holding the stick right for 300 ms turns the player.
        axis(LEFT_X, 1);
        Thread.Sleep(300);
        axis(LEFT_X, 0);
        Thread.Sleep(100);
        Assert.NotEqual(0, player.rot);
        Vector3 forward = m.listener.Forward;
        // Forward is (sin(rot·π), ·, −cos(rot·π)), so rot counts half-turns: rot 0 faces −Z and
        // rot 0.5 faces +X.
        Assert.Equal(Math.Sin(player.rot * Math.PI), forward.X, 3);
        Assert.Equal(-Math.Cos(player.rot * Math.PI), forward.Z, 3);

        // A sound played again while it plays, or after a mute, stays one sound that stop ends.
        sound roar = (sound)get_field(player, "scared_sfx");
        roar.play();
        // Reflection reaches the single SoundEffectInstance behind the cue's current sound.
        var wave = (SoundEffectInstance)get_field(get_field(get_field(roar, "cue"), "_curSound"), "_wave");
        roar.play();
        roar.mute();
        roar.play();
        Assert.Equal(SoundState.Playing, wave.State);
        roar.stop();
        Assert.Equal(SoundState.Stopped, wave.State);
    }

    [Fact]
    public void the_cheat_holds_only_while_all_three_buttons_are_held()
    {
        if (spawn()) return;
        hear("main_menu");
        button(RIGHT_STICK, true);
        button(LEFT_SHOULDER, true);
        Thread.Sleep(100);
        // Two of the three buttons are not enough for the cheat.
        Assert.False(m.cheat_check());
        button(RIGHT_SHOULDER, true);
        wait_for(() => m.cheat_check(), "the cheat");
        // Letting go of any one of the three ends the cheat.
        button(LEFT_SHOULDER, false);
        wait_for(() => !m.cheat_check(), "the cheat to end");
    }
}
