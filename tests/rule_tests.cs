/*
 * Checks the rules that the game's jobs rest on: headings and the wall, grace, when a bite lands,
 * the spoken time, buying, and each enemy's behaviour. Each test spawns its own game process
 * through pit and then reaches the level it needs. While the game runs, the test thread sets
 * sprite and main_class fields directly, such as positions, headings and grace. It then waits for
 * the cues or the state that should follow.
 */
using System;
using System.Threading;
using InThePit_XNA;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

/// <summary>
/// The rules the jobs rest on, each group through the running game.
/// </summary>
public class rule_tests : pit
{
    [Fact]
    public void headings_turns_and_the_wall_push()
    {
        if (spawn()) return;
        reach_level(1);
        // Two spare sprites are made only so that angle and angle_diff can be measured on known
        // positions.
        sprite_class a = new sprite_class(0, m), b = new sprite_class(0, m), player = m.player;
        a.x = 101;
        // Headings count half-turns: toward −x is −0.5, toward +x is 0.5, and toward −y (set
        // below) is 0.
        Assert.Equal(-0.5, a.angle(a, b), 6);
        a.x = 0;
        b.x = 50;
        Assert.Equal(0.5, a.angle(a, b), 6);
        b.x = 0;
        b.y = -50;
        Assert.Equal(0, a.angle(a, b), 6);
        // angle_diff takes the short way across ±1: from −0.9 to 0.9 is 0.2, not 1.8, and the
        // largest difference is 1, half a turn.
        Assert.Equal(0.2, a.angle_diff(-0.9, 0.9), 6);
        Assert.Equal(0.5, a.angle_diff(-1, 0.5), 6);
        Assert.Equal(1, a.angle_diff(0, 1), 6);

        // Facing out past the wall: pushed back in, still facing out.
        player.rot = 0;
        player.y = -105;
        wait_for(() => player.y >= -100, "the push back in", 2);
        Assert.Equal(0, player.rot, 6);
        // The push shows up as a full left-motor rumble.
        Assert.Contains(rumbles, r => r.low == 65535);
        // Facing in past the wall: pushed in, turned to the centre.
        player.rot = 1;
        player.y = -105;
        wait_for(() => player.y >= -100, "the push back in", 2);
        // At y −105 the centre lies toward +y, which is heading ±1.
        Assert.Equal(1, Math.Abs(player.rot), 6);
    }

    [Fact]
    public void a_hit_gives_grace_which_blocks_the_next_until_it_runs_out()
    {
        if (spawn()) return;
        reach_level(1);
        sprite_class player = m.player;
        m.e[0].hurt_player();
        hear("roar");
        // One hit takes the player's only hit point, yet grace keeps the player alive.
        Assert.Equal(0, player.hp);
        DateTime hit = DateTime.Now;
        m.e[0].hurt_player();
        Assert.Equal(0, player.hp);
        wait_for(() => m.grace == 0, "grace to run out");
        // 120 ticks at 60 a second.
        Assert.InRange((DateTime.Now - hit).TotalSeconds, 1.7, 2.6);
        // Once grace has run out, the next hit ends the player.
        m.e[0].hurt_player();
        hear("creature_die");
        wait_for(() => !player.is_alive(), "the player's death");
        // Level 1 has no lose line.
        hear("gameover");
        Assert.DoesNotContain("level1_lose", heard_since());
    }

    [Fact]
    public void a_bite_needs_reach_the_surface_and_no_grace()
    {
        if (spawn()) return;
        reach_level(1);
        sprite_class player = m.player, victim = m.e[0];
        // At y 46 the victim is 4 units away, out of reach, so the bite starts but misses.
        player.y = 46;
        button(A, true);
        Thread.Sleep(300);
        Assert.True(player.attacking);
        Assert.True(victim.is_alive());
        // The left stick dives, and under water the bite stops.
        button(LEFT_STICK, true);
        wait_for(() => player.is_underwater() && !player.attacking, "the dive");
        // At y 48 the player is in reach, but under water no bite lands.
        player.y = 48;
        Thread.Sleep(300);
        Assert.True(victim.is_alive());
        // On surfacing with grace left, the held bite starts but cannot kill until grace runs out.
        m.grace = 40;
        button(LEFT_STICK, false);
        Thread.Sleep(300);
        Assert.True(player.attacking);
        Assert.True(victim.is_alive());
        hear("scream");
        hear("level1_end");
    }

    [Fact]
    public void the_time_is_spoken_in_minutes_and_seconds()
    {
        if (spawn()) return;
        hear("main_menu");
        // Each pair maps ticks at 60 a second to the words spoken; 5000 ticks are 83 s, spoken as
        // "1_minute 20 3 seconds", and 59 ticks are under a second and say nothing.
        var said = new (int ticks, string words)[]
        {
            (5000, "1_minute 20 3 seconds"),
            (60 * 121, "2 minutes 1_second"),
            (60 * 15, "15 seconds"),
            (60 * 40, "40 seconds"),
            (216060, "hour"),
            (59, ""),
        };
        foreach (var (ticks, words) in said)
        {
            set_field(m, "total_time", ticks);
            call(m, "tally_time");
            hear("total_time");
            // The main menu's repeats are filtered out, since the menu goes on playing during the
            // tally.
            Assert.Equal(words, string.Join(" ", heard_since().FindAll(n => n != "main_menu")));
            // Moves past this round's cues, so the next round's heard_since starts clean.
            skip_heard();
        }
    }

    [Fact]
    public void buying_leaves_the_buy_menu_for_level_five()
    {
        if (spawn()) return;
        reach_level(4);
        kill_all();
        hear("demo_end");
        Thread.Sleep(500);
        // Buying while the buy menu waits moves on to level 5 without repeating demo_end.
        Guide.SimulateTrialMode = false;
        hear("L5");
        Assert.DoesNotContain("demo_end", heard_since());
    }

    [Fact]
    public void the_thief_turns_angry_when_the_princess_dies()
    {
        if (spawn()) return;
        reach_level(3);
        sprite_class thief = m.e[0];
        // Level 3's e[1] is ended directly, and the thief's mood turns angry.
        m.e[1].die();
        hear("m_call");
        Assert.Equal(mood_enum.angry, get_field(thief, "mood"));
    }

    [Fact]
    public void the_ogre_burns_above_water_and_its_end_wakes_the_lantern_girl()
    {
        if (spawn()) return;
        reach_level(5);
        sprite_class player = m.player, ogre = m.e[0], girl = m.e[1];
        hear("fire");
        hear("roar");
        hear("level5_mid");
        hear("lantern_intro");
        player.x = girl.x;
        // Ten units from the girl, the player scares her, and then she attacks.
        player.y = girl.y + 10;
        hear("lantern_scared");
        hear("lantern_attack");
        // The girl wakes the ogre again; under water its fire does not reach.
        button(LEFT_STICK, true);
        hear("ignite");
        hear("fire");
        wait_for(() => !ogre.is_alive(), "the ogre's end");
        Assert.Equal(0, player.hp);
        button(LEFT_STICK, false);
        button(A, true);
        // Keeps the player one unit from the girl, with A held, until her scream.
        follow("f_scream", () => { player.x = girl.x; player.y = girl.y + 1; });
        hear("level5_end");
    }

    [Fact]
    public void the_wizards_ray_hits_a_player_in_line()
    {
        if (spawn()) return;
        reach_level(8);
        sprite_class player = m.player, wizard = m.e[0];
        // Keeps the player 20 units from the wizard along y, in line for its ray.
        follow("wiz_find", () => { player.x = wizard.x; player.y = wizard.y - 20; });
        hear("wiz_blast");
        hear("roar");
    }

    [Fact]
    public void the_king_moves_the_sigil_four_times_and_then_it_strikes()
    {
        if (spawn()) return;
        reach_level(9);
        sprite_class king = m.e[0], sigil = m.e[1];
        for (int step = 1; step <= 4; step++)
            follow("king_sigil" + step, () => { king.x = sigil.x; king.y = sigil.y; });
        hear("luminus");
        hear("roar");
        hear("creature_die");
        hear("level9_lose");
    }
}
