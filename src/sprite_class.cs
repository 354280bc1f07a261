/*
 * Models one creature in a circular pit. With type 0 it is the player; any other type is a victim
 * or enemy kind, and the integer type picks its behavior. The constructor loads each kind's
 * positional sounds and starting stats. After that, update advances a non-player sprite by one
 * step and move_player advances the player. All sprites share state on parent: the grace timer,
 * the nearest-sprite distance and in-range flag, the rumble value and the entity array e. Each
 * update moves the sprite, recomputes its position and distance relative to the player, re-aims
 * its sounds and runs act, a per-type state machine driven by mood, mdelay, recharge and whether
 * voice sounds are still playing. Damage flows through hurt_player and hurt_victim, and most state
 * steps wait until the sprite's current voice line has finished.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace InThePit_XNA
{
    /// <summary>
    /// Headings are measured in half-turns, so rot in [-1,1] spans a full circle. Heading 0 moves
    /// toward smaller y, and heading 0.5 moves toward larger x.
    /// </summary>
    public class sprite_class
    {
        /// <summary>
        /// set_position places this emitter from pos, and update applies it to this sprite's
        /// sounds; helper_play uses e[0]'s emitter instead.
        /// </summary>
        public AudioEmitter emitter = new AudioEmitter();

        /// <summary>
        /// Rounded pi, used to convert rot between half-turns and radians.
        /// </summary>
        private const double PI = 3.141593;
        /// <summary>
        /// Distance within which melee hits land in both directions; set_position also uses it to
        /// raise parent.in_range for full rumble.
        /// </summary>
        private const double PLAYER_ATK_RANGE = 3;
        /// <summary>
        /// Base distance for the wizard and king shock checks. Multiples of it bound the
        /// player-attack reaction (x2), heartbeat audibility (x2), splash reactions (x5) and
        /// helper_play (x10). move_player also resets mindist to it.
        /// </summary>
        private const double SHOCK_RANGE = 10;
        /// <summary>
        /// Recharge needed before wizard_act and the king's ranged cycle can proceed. It is also
        /// used as a long mdelay: for types 2 to 10, mdelay 300 keeps the current speed until
        /// move_victim counts it down to 150, which is 150 ticks of motion.
        /// </summary>
        private const int RECHARGE_MAX = 300;
        private const int FRAMERATE = 60;
        /// <summary>
        /// Post-hit protection: 2 * 60 = 120 decrements of parent.grace in move_player.
        /// </summary>
        private const int MAX_GRACE = 2 * FRAMERATE;

        /// <summary>
        /// One sound per role. init_player or init_victim fills every one except splash_sfx, which
        /// the constructor creates. The mute state of breathe_sfx doubles as the player's
        /// underwater flag and as the recharge gate for enemies.
        /// </summary>
        private sound breathe_sfx;
        private sound heart_sfx;
        private sound splash_sfx;
        private sound scream_sfx;
        private sound scared_sfx;
        private sound call_sfx;
        private sound attack_sfx;

        /// <summary>
        /// When false, update does nothing. die, the ogre pop-up and some initial kinds clear it;
        /// wake_up sets it.
        /// </summary>
        private bool alive;
        /// <summary>
        /// init_victim rewrites 13 to 11 and 14 to 1 after loading their sounds, so all later code
        /// sees only the rewritten value.
        /// </summary>
        private int type; //0 = player, 1 = victim, 2+ = enemy, 6 = ogre, 11 = shot_missile
        /// <summary>
        /// Countdown decremented by move_victim. Reaching 150 (or 50 for the king) stops the
        /// sprite, and reaching 0 lets it choose a new heading. act also uses it as a wait gate for
        /// pigers and archers.
        /// </summary>
        private int mdelay;
        /// <summary>
        /// Counts updates in which breathe_sfx was unmuted, capped at RECHARGE_MAX. The wizard and
        /// king ranged steps wait until it is full and zero it when a cycle ends.
        /// </summary>
        private int recharge;
        /// <summary>
        /// The ordered comparisons below, such as mood &lt; mood_enum.angry, depend on the
        /// declaration order of mood_enum.
        /// </summary>
        private mood_enum mood; //for enemies only
        /// <summary>
        /// Must be set before anything else in the constructor, because rand_rot, set_position and
        /// both init methods read it.
        /// </summary>
        public main_class parent;
        public double x;
        public double y;
        /// <summary>
        /// Distance to the player, refreshed by set_position. helper_play overwrites it with e[0]'s
        /// distance, and types 6 and 11 skip set_position, so theirs is not refreshed there.
        /// </summary>
        public double dist;
        /// <summary>
        /// Heading in half-turns; angle produces values in the same convention.
        /// </summary>
        public double rot;
        /// <summary>
        /// Arena units moved per update along rot.
        /// </summary>
        public double speed;
        /// <summary>
        /// For victims, a player hit while hp &gt; 0 goes through hurt_victim and costs one point,
        /// and a hit at 0 kills. For the player it counts the remaining hits, and the tutorial
        /// reuses it as an aim flag.
        /// </summary>
        public int hp;
        /// <summary>
        /// Meaning depends on type: player attack in progress, ogre burning, wizard or king shot
        /// pending, archer arrow loosed, piger turning to flee. While it is set, move_victim does
        /// not restart the idle wander.
        /// </summary>
        public bool attacking;

        /// <summary>
        /// Euclidean distance between the x,y of the two sprites.
        /// </summary>
        public double distance(sprite_class a, sprite_class b)
        {
            double d1 = a.x - b.x;
            double d2 = a.y - b.y;
            return Math.Sqrt(d1 * d1 + d2 * d2);
        }

        /// <summary>
        /// Returns the rot heading that moves a toward b, in [-1,1]. Example: a=(10,0) and b=(0,0)
        /// give -atan2(10,0)/pi = -0.5, and moving with rot -0.5 lowers x, toward b.
        /// </summary>
        public double angle(sprite_class a, sprite_class b)
        {
            double d1 = a.x - b.x;
            double d2 = a.y - b.y;
            double theta = -Math.Atan2(d1, d2) / PI;

            return theta;
        }

        /// <summary>
        /// Returns the smallest unsigned gap between two headings, in [0,1] half-turns. Negative
        /// inputs are shifted into [0,2) so the wraparound works: a=-0.1 becomes 1.9, b=0.1, raw
        /// gap 1.8, returned as 2-1.8 = 0.2. Thresholds of 0.2 and 0.1 used with it therefore mean
        /// 36 and 18 degrees.
        /// </summary>
        public double angle_diff(double a, double b)
        {
            if (a < 0) a += 2;
            if (b < 0) b += 2;

            double diff = a - b;

            if (diff < 0) diff = -diff;

            if (diff < 1) return diff;
            return 2 - diff;
        }

        /// <summary>
        /// Offset from the player, halved, with Y always 0. It feeds the emitter and the
        /// play_through calls.
        /// </summary>
        public Vector3 pos;

        //when you change your direction, probably outside the water
        public void rand_rot()
        {
            // Uniform heading in [-1,1), so any direction can come out.
            rot = parent.rand.NextDouble() * 2 - 1;
        }

        //convert x, y to 3D coord
        public void set_position()
        {
            // The ogre and missile kinds keep pos and dist unchanged and never affect mindist or
            // in_range. Type 13 can only be seen here before init_victim rewrites it to 11.
            if (type == 6 || type == 11 || type == 13) return;
            pos.X = (float)(x - parent.player.x) / 2;
            pos.Y = 0;
            pos.Z = (float)(y - parent.player.y) / 2;
            emitter.Position = pos;
            dist = distance(parent.player, this);
            // Tracks the nearest sprite that is not invincible, for move_player's rumble.
            // move_player reads and then resets mindist and in_range, so each holds what sprites
            // have reported since its last call.
            if (dist < parent.mindist && mood != mood_enum.invincible) parent.mindist = dist;
            if (dist < PLAYER_ATK_RANGE) parent.in_range = true;
        }

        public void move_victim()
        {
            // Same motion formula as move_player: sin and cos of rot*PI, with y falling at heading
            // 0.
            x += Math.Sin(rot * PI) * speed;
            y -= Math.Cos(rot * PI) * speed;

            // The pit wall is radius 100 around parent.center. A sprite beyond it is turned to
            // head straight back toward the center and keeps its speed.
            if (distance(this, parent.center) > 100)//hit the wall
            {
                rot = angle(this, parent.center);
            }

            set_position();

            //do not move within these types
            if (type == 1 || is_talking()) return;

             switch (type)
             {
                 // Idle wander cycle. mdelay 250 with speed 0.1 on a random heading gives 100
                 // ticks of motion until mdelay reaches 150, then 150 ticks standing until it
                 // reaches 0. Attacking sprites and curious archers are not restarted, so their
                 // current state holds.
                 case 2: case 3: case 4: case 5: case 7: case 8: case 9: case 10:
                     if (mdelay > 0)//wait for a sec
                     {
                         if (mdelay == 150) speed = 0;
                         mdelay--;
                     }
                     else if (!attacking && !curious_archer())//mdelay = 0 - changed "this" to the center of the pit
                     {
                         mdelay = 250;
                         rand_rot();
                         speed = 0.1;
                     }
                     break;

                 // The king stops once mdelay reaches 50. When idle it heads toward e[1], and
                 // king_act treats getting within PLAYER_ATK_RANGE of e[1] as the respawn trigger.
                 case 12: //king(enemy) b/w 3 other victims
                     if (mdelay > 0)//wait for a sec
                     {
                         if (mdelay == 50) speed = 0;
                         mdelay--;
                     }
                     else if(!attacking)//mdelay = 0 - keep distance
                     {
                         mdelay = 250;
                         rot = angle(this, parent.e[1]);
                         speed = 0.1;
                     }
                     break;

                 // Ogre cycle, starting from hp 2. With rot 0 it ignites (attacking, fire sound).
                 // The first call after the sound ends drops hp to 1 and sets rot 1. The next call
                 // sets parent.mid_flag, goes inactive and resets rot to 0. If it becomes alive
                 // again the same steps drop hp to 0, and the call after that runs die. While
                 // attacking stays true, act burns a player who is not underwater.
                 case 6: //creature is hiding in the lava
                     if (is_talking()) break;
                     if (!attacking && rot == 0)//burn player, just start
                     {
                         attacking = true;
                         attack_sfx.play();
                     }
                     else if (attacking)//you're already burning
                     {
                         // Reached only after the fire sound ends, because move_victim returns
                         // before this switch while any voice plays. act has therefore been
                         // burning the player for that whole time, limited by grace.
                         hp--;
                         rot = 1;
                         attacking = false;
                     }
                     else if (!attacking && rot == 1 && !parent.player.is_talking() && hp == 1)//pop up
                     {
                         parent.mid_flag = true;
                         alive = false;
                         rot = 0;
                     }
                     else if (hp == 0) die();
                     break;

             }
        }

        /// <summary>
        /// Stops motion and the living sounds, then plays the scream. is_alive keeps returning true
        /// until the scream ends, so partners that check is_alive react only after it finishes.
        /// </summary>
        public void die()
        {
            this.alive = false;
            this.speed = 0;
            this.breathe_sfx.mute();
            this.heart_sfx.mute();
            this.call_sfx.mute();
            this.scared_sfx.mute();
            this.scream_sfx.play();
        }

        public void check_recharge()//for enemies within the liquid
        {
            // Only updates with breathe_sfx unmuted count. Time spent in voice lines, which mute
            // breathing, does not charge. A full 300 takes five seconds if update runs FRAMERATE
            // times a second.
            if (!breathe_sfx.is_muted()) recharge++;
            if (recharge > RECHARGE_MAX) recharge = RECHARGE_MAX;
        }

        //make victim attack player if you're close to him when you dive
        public void victim_attacks()
        {
            // Starts the sprite's wind-up: frozen, facing the player, invincible (excluded from
            // mindist and from player hits), with mdelay 300. Each type's act branch for
            // invincible carries it on from there. Nothing at all changes while parent.grace is
            // positive.
            if (parent.grace > 0) return; //attack player only if there's no protection

            speed = 0;
            mdelay = RECHARGE_MAX;
            this.breathe_sfx.mute();
            this.scared_sfx.play();
            attacking = false;
            // This aim stays fixed; the archer later compares it with the player's current bearing
            // to decide whether its arrow lands.
            rot = angle(this, parent.player);
            mood = mood_enum.invincible;
        }

        //when a victim is attacking the player
        public void hurt_player()
        {
            // Grace blocks every damage source. Each hit sets it to MAX_GRACE, so repeated calls
            // from one attack land at most once per 120 ticks. Example with player hp 1: the first
            // hit plays scared and leaves hp 0; the next plays the scream, clears alive and leaves
            // hp -1, and move_player then returns at once.
            if (parent.grace > 0) return; //player is still invincible
            if (parent.player.hp < 1)
            {
                parent.player.scream_sfx.play();
                parent.player.alive = false;
            }
            else//player loses 1 hp
            {
                parent.player.scared_sfx.play();
            }
            parent.control_hit();
            parent.grace = MAX_GRACE;
            parent.player.hp--;
        }

        //when a victim is attacked by the player
        public void hurt_victim()
        {
            // Plays a hurt line for the kinds that have one, sends most kinds fleeing, spends one
            // hp and goes invincible. While invincible, act lets no further player hit land.
            breathe_sfx.mute();
            // Zeroes the rumble value; move_player recomputes it on its next call.
            parent.rvibe = 0;

            if (type == 5)
            {
                parent.play_through(bank_enum.bank_gladius, "gladius_hurt", pos);
            }
            else if (type == 12) //king's bit of damage
            {
                // The line is chosen from hp before the decrement at the end: 3, 2 and 1 pick the
                // three hurt lines in turn.
                switch (hp)
                {
                    case 3:
                        parent.play_through(bank_enum.bank_king, "king_hurt1", pos);
                        break;
                    case 2:
                        parent.play_through(bank_enum.bank_king, "king_hurt2", pos);
                        break;
                    case 1:
                        parent.play_through(bank_enum.bank_king, "king_hurt3", pos);
                        break;
                }
            }
            else if (type == 8) //piger runs away
                parent.play_through(bank_enum.bank_piger, "piger_hurt", pos);
            else if (type == 10)//wizard teleports away
            {
                // e[1] is silenced and recharge zeroed, so wizard_act waits another full
                // RECHARGE_MAX before its next step.
                parent.e[1].silence();
                parent.play_through(bank_enum.bank_wizard, "wiz_hurt", pos);
                recharge = 0;
            }

            // Gladius and king hold their ground. Other kinds flee at 0.4 directly away from the
            // player (the heading from the player through this sprite), and mdelay 300 keeps that
            // speed for 150 ticks of move_victim.
            if (type != 5 && type != 12)
            {
                mdelay = RECHARGE_MAX;
                rot = angle(parent.player, this);
                speed = 0.4;
            }
            hp--;
            mood = mood_enum.invincible;
        }

        /// <summary>
        /// Wizard cycle, one step per call and only when neither it nor e[1] is talking and
        /// recharge is full. neutral announces and moves to curious. curious returns to neutral if
        /// the player is underwater or beyond 50, and otherwise faces the player as scared. scared
        /// fires: far shots go through e[1]'s attack, near ones just play e[1]'s call line. Angry
        /// and invincible simply reset to neutral.
        /// </summary>
        public void wizard_act()
        {
            if (is_talking() || parent.e[1].is_talking() || recharge < RECHARGE_MAX) return;

            switch (mood)
            {
                case mood_enum.neutral:
                    breathe_sfx.mute();
                    speed = 0;
                    // At hp 0 it uses its own call line; otherwise e[1] plays its scared line at
                    // e[0]'s position.
                    if (hp == 0)
                    {
                        call_sfx.play();
                    }
                    else
                        parent.e[1].helper_play(1);
                    mood = mood_enum.curious;
                    break;
                case mood_enum.curious:
                    // An hp of 0, left by a hit, is restored here after the call line, and the
                    // cycle restarts from neutral.
                    if (hp == 0)
                    {
                        hp++;
                        mood = mood_enum.neutral;
                        recharge = 0;
                        break;
                    }
                    if (parent.player.is_underwater() || dist > 50)//player is approaching but not close
                    {
                        mood = mood_enum.neutral;
                        recharge = 0;
                        break;
                    }
                    else
                    {
                        mood = mood_enum.scared;
                        breathe_sfx.mute();
                        scared_sfx.play();
                        rot = angle(this, parent.player);
                    }
                    break;
                case mood_enum.scared://player has approached, release the shock
                    if (!attacking)//running away
                    {
                        attacking = true;
                        breathe_sfx.mute();
                        // Beyond SHOCK_RANGE, e[1].attacking marks a ranged shot to be judged on
                        // the next call. Within it, the wizard goes angry next, and act's final
                        // checks then damage a player within SHOCK_RANGE.
                        if (dist > SHOCK_RANGE)
                        {
                            parent.e[1].attacking = true;
                            parent.e[1].helper_play(2);
                        }
                        else
                            parent.e[1].helper_play(0);
                    }
                    else
                    {
                        if (parent.e[1].attacking)//didn't shoot
                        {
                            // 0.2 half-turns is 36 degrees either side. Example: rot 0.5 against a
                            // bearing of 0.65 differs by 0.15 and hits; a bearing of 0.75 misses.
                            if (angle_diff(rot, angle(this, parent.player)) < 0.2)//shock ray hits player
                            {
                                hurt_player();
                            }
                            mood = mood_enum.neutral;
                            parent.e[1].attacking = false;
                            recharge = 0;
                        }
                        else//he did shoot
                        {
                            mood = mood_enum.angry;
                            breathe_sfx.mute();
                            attack_sfx.play();
                        }
                        attacking = false;
                    }
                    break;
                case mood_enum.angry:
                case mood_enum.invincible:
                    mood = mood_enum.neutral;
                    recharge = 0;
                    break;
            }
        }

        /// <summary>
        /// King behavior. Reaching e[1] advances the respawn sequence. Otherwise it runs a melee
        /// charge path and, once recharged, a ranged shock path similar to the wizard's.
        /// </summary>
        public void king_act()
        {
            if (is_talking() || parent.e[1].is_talking()) return;

            // e[1].hp serves as a step counter. Steps 0, 1 and 2 move e[1] to (100,0), (0,-100)
            // and (-100,0); step 3 wakes it and gives FRAMERATE ticks of grace. hp is then
            // incremented, so after step 3 no case matches. mdelay 0 makes move_victim aim the
            // king at e[1]'s new spot on its next idle check.
            if (distance(this, parent.e[1]) < PLAYER_ATK_RANGE) //time to respawn
            {
                breathe_sfx.mute();
                switch (parent.e[1].hp)
                {
                    case 0:
                        parent.play_through(bank_enum.bank_king, "king_sigil1", pos);
                        parent.e[1].y = 0;
                        parent.e[1].x = 100;
                        break;
                    case 1:
                        parent.play_through(bank_enum.bank_king, "king_sigil2", pos);
                        parent.e[1].y = -100;
                        parent.e[1].x = 0;
                        break;
                    case 2:
                        parent.play_through(bank_enum.bank_king, "king_sigil3", pos);
                        parent.e[1].y = 0;
                        parent.e[1].x = -100;
                        break;
                    case 3:
                        parent.play_through(bank_enum.bank_king, "king_sigil4", pos);
                        parent.grace = FRAMERATE;
                        parent.e[1].wake_up();
                        break;
                }
                parent.e[1].hp++;
                mdelay = 0;
            }
            else//charge at player
            {
                // The charge path ignores recharge. The first call after victim_attacks stands
                // still and plays the war cry; the next, once the cry ends, lunges at 0.3 as
                // angry; the one after that ends the charge. mdelay 300 holds the lunge speed
                // until move_victim counts down to 50.
                if (mood == mood_enum.invincible)//start charging!
                {
                    breathe_sfx.mute();
                    mdelay = RECHARGE_MAX;
                    if (!attacking)//start shocking
                    {
                        call_sfx.play();
                        attacking = true;
                        rot = angle(this, parent.player);
                        speed = 0;
                    }
                    else//finish charging
                    {
                        attack_sfx.play();

                        mood = mood_enum.angry;
                        speed = 0.3;
                    }
                }
                else if (mood == mood_enum.angry)
                {
                    // Mood becomes neutral here, so if recharge is already full, the switch below
                    // starts the ranged cycle in this same call.
                    attacking = false;
                    mdelay = 0;
                    mood = mood_enum.neutral;
                }

                // Everything below is the ranged cycle and waits for a full recharge.
                if (recharge < RECHARGE_MAX) return;
                switch (mood)
                {
                    case mood_enum.neutral:
                        breathe_sfx.mute();
                        speed = 0;
                        parent.e[1].helper_play(1);
                        mood = mood_enum.curious;
                        break;
                    case mood_enum.curious:
                        // Unlike the wizard, the king reacts up to 75 away. A player within
                        // SHOCK_RANGE triggers victim_attacks and the charge path instead of a
                        // shot.
                        if (parent.player.is_underwater() || dist > 75)//player is approaching but not close
                        {
                            mood = mood_enum.neutral;
                            recharge = 0;
                        }
                        else if (dist > SHOCK_RANGE)
                        {
                            mood = mood_enum.scared;
                            breathe_sfx.mute();
                            scared_sfx.play();
                            rot = angle(this, parent.player);
                        }
                        else
                        {
                            recharge = 0;
                            victim_attacks();//ready to charge, doesn't know where player is
                        }
                        break;
                    case mood_enum.scared://player has approached, release the shock

                        // The shot always plays through e[1]'s attack sound. The hit is judged on
                        // the next call, against the aim taken when the king became scared.
                        if (!attacking)//shocking
                        {
                            attacking = true;
                            breathe_sfx.mute();
                            parent.e[1].helper_play(2);
                        }
                        else//hurt player if aligned
                        {
                            if (angle_diff(rot, angle(this, parent.player)) < 0.2)//shock ray hits player
                                hurt_player();
                            mood = mood_enum.neutral;
                            recharge = 0;
                            attacking = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Decision step, run by update after movement. It first makes a type-specific state
        /// change. Then a single else-if chain applies at most one of: this sprite damaging the
        /// player, the player hitting it, its reaction to the player attacking nearby, or its
        /// reaction to a splash.
        /// </summary>
        public void act()
        {
            switch (type)
            {
                case 3://thief, approaching pitcher
                    // The thief turns angry once e[1] has died and its scream has ended; the
                    // princess case below does the same for e[0].
                    if ((!parent.e[1].is_alive() && mood < mood_enum.angry) && !is_talking())
                    {
                        breathe_sfx.mute();
                        call_sfx.play();
                        mood = mood_enum.angry;
                    }
                    break;

                case 4://princess, approaching thief
                    if ((!parent.e[0].is_alive() && mood < mood_enum.angry) && !is_talking())
                    {
                        breathe_sfx.mute();
                        call_sfx.play();
                        mood = mood_enum.angry;
                    }
                    break;

                case 5://player has heard gladius fight, approaching gladius
                    if (is_talking())
                        break;
                    // Gladius sequence. From scared it plays the find line and becomes invincible.
                    // From invincible (also set by victim_attacks) it stands and cries, then
                    // lunges at 0.3 as angry, and angry returns it to neutral. Each step waits for
                    // the previous line to end, and act's final checks deal melee damage while
                    // angry within PLAYER_ATK_RANGE.
                    switch (mood)
                    {
                        case mood_enum.scared:
                            mood = mood_enum.invincible;
                            breathe_sfx.mute();
                            scared_sfx.play();
                            break;
                        case mood_enum.invincible://gladius steps forward to attack
                            breathe_sfx.mute();
                            mdelay = RECHARGE_MAX;
                            if (!attacking)//start slashing
                            {
                                call_sfx.play();
                                attacking = true;
                                rot = angle(this, parent.player);
                                speed = 0;
                            }
                            else//finish slashing
                            {
                                attack_sfx.play();

                                mood = mood_enum.angry;
                                speed = 0.3;
                            }
                            break;
                        case mood_enum.angry:
                            attacking = false;
                            mood = mood_enum.neutral;
                            break;
                    }
                    break;

                case 7://lantern brings player to thief and gladius
                    if (is_talking())
                        break;
                    // This kind starts inactive, so it runs only after wake_up. Within 20 and not
                    // yet scared it winds up. From invincible it plays its attack line and turns
                    // angry; from angry it becomes scared and wakes e[0].
                    if (dist < 20 && mood < mood_enum.scared)
                    {
                        victim_attacks();
                    }
                    else
                    {//double usage: gladius does the jumpscare, thief starts the attack

                        if (mood == mood_enum.invincible)//gladius starts charging!
                        {
                            breathe_sfx.mute();
                            mdelay = RECHARGE_MAX;
                            attack_sfx.play();

                            mood = mood_enum.angry;
                        }
                        else if (mood == mood_enum.angry)//gladius is done, thief's turn to jumpscare
                        {
                            mood = mood_enum.scared;
                            parent.e[0].wake_up();
                        }
                    }
                    break;

                case 8: //pigers, multipurpose
                    // Pigers act only once move_victim's countdown is at 0 and no line is playing.
                    // A piger that is not curious becomes curious with attacking set, which stops
                    // move_victim from restarting its wander. The next step charges at 0.4 if the
                    // player is at the surface, or settles back to neutral if the player is
                    // underwater.
                    if (is_talking() || mdelay > 0)
                        break;
                    if (mood == mood_enum.curious)//player is coming straight for you
                    {
                        if (!parent.player.is_underwater())//charge
                        {
                            mood = mood_enum.angry;
                            breathe_sfx.mute();
                            call_sfx.play();
                            rot = angle(this, parent.player);
                            speed = 0.4;
                            mdelay = RECHARGE_MAX;
                        }
                        else //just play current animation
                        {
                            mood = mood_enum.neutral;
                            attacking = false;
                        }
                    }
                    else //curious - turn around and run away
                    {
                        mood = mood_enum.curious;
                        breathe_sfx.mute();
                        scared_sfx.play();
                        attacking = true;
                    }
                    break;

                case 9://archer 
                    if (is_talking())
                        break;
                    // Archer. When idle with mdelay under 10 it becomes curious for 100 ticks,
                    // which also freezes its wander. It then either pins a moving player within 50
                    // through victim_attacks, or plays its throw line and returns to neutral. From
                    // invincible it heats up (angry, mdelay 300). From angry it looses the arrow
                    // if still aimed within 0.2, and the set attacking flag makes the checks below
                    // deal the damage.
                    if (mood == mood_enum.neutral && mdelay < 10)//curious but not enough to get close
                    {
                        mood = mood_enum.curious;
                        breathe_sfx.mute();
                        mdelay = 100;
                    }
                    else if (mood == mood_enum.curious && mdelay == 0)//throw the arrow
                    {
                        if (parent.player.speed != 0 && dist < 50) victim_attacks(); //glue the player down if he's in range
                        else
                        {
                            mood = mood_enum.neutral;
                            call_sfx.play(); //throwing sound
                        }
                    }
                    else if (mood == mood_enum.invincible)//player is attacking, heat up
                    {
                        breathe_sfx.mute();
                        mdelay = RECHARGE_MAX;
                        attack_sfx.play();

                        mood = mood_enum.angry;
                    }
                    else if (mood == mood_enum.angry)//cool down and do arrow
                    {
                        if (angle_diff(rot, angle(this, parent.player)) < 0.2) attacking = true;
                        mood = mood_enum.neutral;
                    }
                    break;

                case 10:
                    wizard_act();

                    break;

                case 12: //enemy of the respawn king
                    king_act();
                    break;
            }

            // Only the first true condition applies. Type 11 always takes its branch, so it hurts
            // the player on every call (limited by grace) and never reaches the player-attack
            // checks. The ogre does the same while burning a player at the surface.
            if(type == 6 && attacking && !parent.player.is_underwater())//burning
                hurt_player();
            else if(type == 11) hurt_player(); //from the shot missile 
            else if (type == 5 && mood == mood_enum.angry && dist < PLAYER_ATK_RANGE) hurt_player();//gladius melee damage
            else if (type == 12 && mood == mood_enum.angry && dist < PLAYER_ATK_RANGE) hurt_player();//king charge damage
            else if (type == 10 && mood == mood_enum.angry && dist < SHOCK_RANGE) hurt_player();//wizard laser damage
            else if (type == 8 && mood == mood_enum.angry && dist < PLAYER_ATK_RANGE)//piger melee damage
            {
                // Contact ends the piger's charge: neutral with mdelay 300, so act skips this
                // piger until the countdown drains.
                attack_sfx.play();
                hurt_player();
                mood = mood_enum.neutral;
                mdelay = RECHARGE_MAX;
            }
            else if (type == 9 && attacking)//arrow shot
            {
                hurt_player();
                attacking = false;
                mood = mood_enum.neutral;
            }
            else if (parent.player.attacking && dist < SHOCK_RANGE * 2)
            {
                // A sprite with hp left takes hurt_victim, which also makes it invincible. A
                // sprite at hp 0 dies, except the ogre and missile kinds, which never die here.
                if (dist < PLAYER_ATK_RANGE && mood != mood_enum.invincible && parent.grace == 0)//hurt this victim
                {
                    if(hp > 0)//hurt with response
                        hurt_victim();
                    else
                    {
                        if (type != 6 && type != 11)
                        {
                            die();
                        }
                    }

                }
                else if (!is_talking() && !helper_talking())//dive
                {
                    // Dive reaction, only when neither this sprite nor, for types 10 and up, e[1]
                    // is talking. Types 2 to 4 get scared, and mdelay 0 lets move_victim pick a
                    // fresh heading at once. Gladius, archer and king wind up. The lantern girl
                    // winds up the first time and afterward only gasps. The piger's wait is cut
                    // short, and the wizard turns scared if it still has hp.
                    switch (type)
                    {
                        case 2:
                        case 3:
                        case 4:
                            breathe_sfx.mute();
                            scared_sfx.play();
                            if (mood < mood_enum.scared) mood = mood_enum.scared;
                            mdelay = 0;
                            break;
                        case 5:
                        case 9:
                        case 12:
                            victim_attacks();
                            break;
                        case 7:
                            if (mood < mood_enum.scared)
                            {
                                victim_attacks();
                            }
                            else
                            {
                                breathe_sfx.mute();
                                scared_sfx.play();
                                mdelay = 0;
                            }
                            break;
                        case 8://asleep
                            mdelay = 0;
                            break;
                        case 10:
                            if (mood == mood_enum.neutral && hp > 0)//make him scared
                            {
                                mood = mood_enum.scared;
                                breathe_sfx.mute();
                                scared_sfx.play();
                                rot = angle(this, parent.player);
                            }
                            break;
                    }
                }
            }
            else if (parent.player.is_splashing() && dist < SHOCK_RANGE*5)//someone else dove
            {
                // Splash reactions within 50. Type 2 grows curious, or if already scared or
                // beyond, gasps and restarts its wander. Types 3, 4 and 7 react only if already
                // past curious. Types 5, 9 and 12 wind up, and the wizard reacts as it does to a
                // dive.
                switch (type)
                {
                    case 2://curious about the splash
                        if (mood < mood_enum.scared)
                        {
                            breathe_sfx.mute();
                            if (!is_talking()) call_sfx.play();
                            mood = mood_enum.curious;
                        }
                        else
                        {
                            breathe_sfx.mute();
                            if (!is_talking()) scared_sfx.play();
                            mdelay = 0;
                        }
                        break;
                    case 3:
                    case 4:
                    case 7:
                        if (mood > mood_enum.curious)
                        {
                            breathe_sfx.mute();
                            if (!is_talking())
                            {
                                scared_sfx.play();
                            }
                            mdelay = 0;
                        }
                        break;
                    case 5:
                    case 9:
                    case 12:
                        if (!is_talking() && !helper_talking()) victim_attacks();
                        break;
                    case 8:
                        break;
                    case 10:
                        if(mood == mood_enum.neutral && hp > 0)//make him scared
                        {
                            mood = mood_enum.scared;
                            breathe_sfx.mute();
                            scared_sfx.play();
                            rot = angle(this, parent.player);
                        }
                        break;
                }

            }
        }

        public void init_player()//should be called only by player
        {
            // Player-only setup. Breathe and heart sounds are started and then muted at once, so
            // they already exist when is_underwater and the tutorial later toggle only their mute
            // state. hp 1 gives the player two hits before dying, as traced in hurt_player.
            scared_sfx = new sound(this, bank_enum.bank_creature, "roar");
            call_sfx = new sound(this, bank_enum.bank_creature, "attack");
            scream_sfx = new sound(this, bank_enum.bank_creature, "creature_die");
            attack_sfx = new sound(this, bank_enum.bank_creature, "attack");
            breathe_sfx = new sound(this, bank_enum.bank_creature, "underwater");
            heart_sfx = new sound(this, bank_enum.bank_tutorial, "tutorial_beep");

            breathe_sfx.play();
            breathe_sfx.mute();
            heart_sfx.play();
            heart_sfx.mute();

            hp = 1;
            parent.grace = 0;
        }

        public void init_victim()
        {
            // Places the sprite at y 50 (x is 0 from the constructor) and computes pos first,
            // because the play_through calls below use it. It then loads the five role sounds for
            // the kind and sets hp, alive and position where they differ.
            y = 50;
            set_position();
            switch (type)
            {
                case 1: // type 1 - generic victim
                    scream_sfx = new sound(this, bank_enum.bank_root, "scream");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "breathing");
                    call_sfx = new sound(this, bank_enum.bank_root, "breathing");
                    scared_sfx = new sound(this, bank_enum.bank_root, "breathing");
                    attack_sfx = new sound(this, bank_enum.bank_root, "silence");
                    parent.play_through(bank_enum.bank_root, "big_sploosh", pos);
                    break;
                case 2: // type 2 - princess
                    scream_sfx = new sound(this, bank_enum.bank_root, "f_scream");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "f_breathing");
                    call_sfx = new sound(this, bank_enum.bank_princess, "hello");
                    scared_sfx = new sound(this, bank_enum.bank_princess, "gasp");
                    attack_sfx = new sound(this, bank_enum.bank_root, "silence");
                    parent.play_through(bank_enum.bank_root, "big_sploosh", pos);
                    break;
                case 3: // type 3 - thief
                    scream_sfx = new sound(this, bank_enum.bank_root, "scream");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "breathing");
                    call_sfx = new sound(this, bank_enum.bank_thieves, "m_call");
                    scared_sfx = new sound(this, bank_enum.bank_thieves, "m_gasp");
                    attack_sfx = new sound(this, bank_enum.bank_root, "silence");
                    parent.play_through(bank_enum.bank_thieves, "thieves_intro", pos);
                    break;
                case 4: // type 4 - female theif
                    scream_sfx = new sound(this, bank_enum.bank_root, "f_scream");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "f_breathing");
                    call_sfx = new sound(this, bank_enum.bank_thieves, "f_call");
                    scared_sfx = new sound(this, bank_enum.bank_princess, "gasp");
                    attack_sfx = new sound(this, bank_enum.bank_root, "silence");
                    break;
                case 5: // type 5 - gladius
                    scream_sfx = new sound(this, bank_enum.bank_root, "scream");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "breathing");
                    call_sfx = new sound(this, bank_enum.bank_gladius, "gladius_attack");
                    scared_sfx = new sound(this, bank_enum.bank_gladius, "gladius_find");
                    attack_sfx = new sound(this, bank_enum.bank_root, "slashes");
                    hp = 1;
                    parent.play_through(bank_enum.bank_gladius, "gladius_intro", pos);
                    break;
                case 6: // type 6 - ogre
                    scream_sfx = new sound(this, bank_enum.bank_root, "silence");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "silence");
                    call_sfx = new sound(this, bank_enum.bank_root, "ignite");
                    scared_sfx = new sound(this, bank_enum.bank_root, "silence");
                    attack_sfx = new sound(this, bank_enum.bank_root, "fire");
                    // Fixed at y 0 with speed 0. rot 0 is the value move_victim's ogre cycle reads
                    // as ready to ignite, and hp 2 gives two burn cycles before it dies.
                    y = 0;
                    rot = 0;//locked in one place
                    hp = 2;//2 hp
                    set_position();
                    call_sfx.play();
                    break;
                case 7: // type 7 - lantern girl
                    scream_sfx = new sound(this, bank_enum.bank_root, "f_scream");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "f_breathing");
                    call_sfx = new sound(this, bank_enum.bank_lantern, "lantern_intro");
                    scared_sfx = new sound(this, bank_enum.bank_lantern, "lantern_scared");
                    attack_sfx = new sound(this, bank_enum.bank_lantern, "lantern_attack");
                    // Starts inactive; update skips it until wake_up is called.
                    alive = false;
                    break;
                case 8: // type 8 - piger
                    scream_sfx = new sound(this, bank_enum.bank_piger, "piger_die");
                    breathe_sfx = new sound(this, bank_enum.bank_piger, "piger_breathing");
                    call_sfx = new sound(this, bank_enum.bank_piger, "piger_snort");
                    scared_sfx = new sound(this, bank_enum.bank_piger, "piger_sniff");
                    attack_sfx = new sound(this, bank_enum.bank_piger, "piger_attack");
                    hp = 1;
                    parent.play_through(bank_enum.bank_root, "big_sploosh", pos);
                    break;
                case 9: // type 9 - archer
                    scream_sfx = new sound(this, bank_enum.bank_root, "scream");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "breathing");
                    call_sfx = new sound(this, bank_enum.bank_archer, "archer_hmm");
                    scared_sfx = new sound(this, bank_enum.bank_archer, "archer_gotcha");
                    attack_sfx = new sound(this, bank_enum.bank_archer, "arrow_shot");
                    parent.play_through(bank_enum.bank_archer, "archer_intro", pos);
                    break;
                case 10: // type 10 - wizard
                    scream_sfx = new sound(this, bank_enum.bank_root, "scream");
                    breathe_sfx = new sound(this, bank_enum.bank_wizard, "wiz_chant");
                    call_sfx = new sound(this, bank_enum.bank_wizard, "wiz_force");
                    scared_sfx = new sound(this, bank_enum.bank_wizard, "wiz_find");
                    attack_sfx = new sound(this, bank_enum.bank_root, "shock");
                    hp = 1;
                    parent.play_through(bank_enum.bank_wizard, "wiz_intro", pos);
                    break;
                case 11: // type 11 - the shot missile
                    scream_sfx = new sound(this, bank_enum.bank_root, "silence");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "silence");
                    call_sfx = new sound(this, bank_enum.bank_wizard, "wiz_shock");
                    scared_sfx = new sound(this, bank_enum.bank_wizard, "wiz_vision");
                    attack_sfx = new sound(this, bank_enum.bank_wizard, "wiz_blast");
                    alive = false;
                    break;
                case 12:// type 12 - king of the pit
                    scream_sfx = new sound(this, bank_enum.bank_king, "king_scream");
                    breathe_sfx = new sound(this, bank_enum.bank_king, "king_breathing");
                    call_sfx = new sound(this, bank_enum.bank_king, "king_attack");
                    scared_sfx = new sound(this, bank_enum.bank_king, "king_find");
                    attack_sfx = new sound(this, bank_enum.bank_root, "slashes");
                    hp = 3;
                    parent.play_through(bank_enum.bank_king, "king_intro", pos);
                    break;
                case 13: // type 13 - champion - the respawn-sigil!
                    scream_sfx = new sound(this, bank_enum.bank_root, "silence");
                    breathe_sfx = new sound(this, bank_enum.bank_root, "silence");
                    call_sfx = new sound(this, bank_enum.bank_king, "luminus"); //Luminus Luminus Luminus LAAAH!
                    scared_sfx = new sound(this, bank_enum.bank_king, "king_vision");
                    attack_sfx = new sound(this, bank_enum.bank_king, "king_blast");
                    alive = false;
                    // Placed at (0,100) and then treated as type 11. It therefore skips
                    // set_position, damages the player whenever it is active, and gets a silent
                    // heartbeat below.
                    y = 100;
                    type = 11; //attack mechanics similar to the shot missile, hurts only the player (until hp = 4)
                    break;
                case 14:// type 14 - Dwayne The Rock Johnson
                    scream_sfx = new sound(this, bank_enum.bank_root, "scream");
                    breathe_sfx = new sound(this, bank_enum.bank_dwayne, "dwayne_hooray");
                    call_sfx = new sound(this, bank_enum.bank_root, "breathing");
                    scared_sfx = new sound(this, bank_enum.bank_root, "breathing");
                    attack_sfx = new sound(this, bank_enum.bank_root, "silence");
                    // Handled as a generic type 1 from here on; only its sounds differ.
                    type = 1;
                    parent.play_through(bank_enum.bank_dwayne, "dwayne_intro", pos);
                    break;
            }

            //heartbeats (not for shit)
            if (type == 6 || type == 11) heart_sfx = new sound(this, bank_enum.bank_root, "silence");
            else
            {
                // Every other kind starts breathing, which lets recharge build, and a heartbeat
                // that update mutes or unmutes by distance. The lantern girl's breathing starts
                // muted.
                breathe_sfx.play();
                if (type == 7) breathe_sfx.mute();//lantern girl is scared
                heart_sfx = new sound(this, bank_enum.bank_root, "heartbeat");
                heart_sfx.play();
            }
        }

        /// <summary>
        /// Negative t is clamped to type 0 and gets the player setup. parent is stored first
        /// because rand_rot and both init methods read it. splash_sfx is created here so it exists
        /// before init runs. hp starts at 0, so kinds that never set it die on the first hit.
        /// </summary>
        public sprite_class(int t, main_class p)
        {
            parent = p;

            if(t < 1)
                splash_sfx = new sound(this, bank_enum.bank_creature, "creature_splash");
            else
                splash_sfx = new sound(this, bank_enum.bank_root, "splash");

            x = 0;
            y = 0;
            speed = 0;
            type = (t < 0) ? 0 : t;
            mood = mood_enum.neutral;
            mdelay = 0;
            recharge = 0;

            rand_rot();
            // t 0 starts not alive; update returns for type 0 either way, and the player is driven
            // by move_player.
            if (t != 0) alive = true;
            else alive = false;
            attacking = false;
            hp = 0;

            if (type != 0) init_victim();
            else init_player();
        }

        //stop all sounds (rare)
        public void silence()
        {
            breathe_sfx.mute();
            heart_sfx.mute();
            splash_sfx.mute();
            scream_sfx.mute();
            scared_sfx.mute();
            call_sfx.mute();
            attack_sfx.mute();
        }

        public bool is_talking()
        {
            // Only the four voice sounds count; breathing, heartbeat and splash do not. Much of
            // act and move_victim waits on this, so each state step runs only after the previous
            // line has finished.
            if (scream_sfx.is_playing() || call_sfx.is_playing() || scared_sfx.is_playing() || attack_sfx.is_playing()) return true;
            return false;
        }

        public bool is_alive()
        {
            if (alive || scream_sfx.is_playing()) return true;
            return false;
        }

        //play single syllable from gladius
        public void helper_play(int n)
        {
            // Uses e[0]'s distance and plays at e[0]'s emitter, so the line is heard from e[0]'s
            // position. Nothing plays beyond 100 or for any n other than 0, 1 or 2. As a side
            // effect, this sprite's dist is overwritten.
            dist = parent.e[0].dist;
            if (dist > SHOCK_RANGE*10) return;

            switch (n)
            {
                case 0://call
                    call_sfx.Apply3D(parent.listener, parent.e[0].emitter);
                    call_sfx.play();
                    break;
                case 1://scared
                    scared_sfx.Apply3D(parent.listener, parent.e[0].emitter);
                    scared_sfx.play();
                    break;
                case 2://attack
                    attack_sfx.Apply3D(parent.listener, parent.e[0].emitter);
                    attack_sfx.play();
                    break;
            }
        }

        public void wake_up()
        {
            // The call line plays from this sprite's own emitter, which only set_position moves.
            alive = true;
            call_sfx.Apply3D(parent.listener, emitter);
            call_sfx.play();
        }

        public bool is_splashing()
        {
            return splash_sfx.is_playing();
        }

        public bool is_underwater()
        {
            // For the player this is true while the dive input is held, because move_player
            // unmutes breathe_sfx only then.
            return !breathe_sfx.is_muted();
        }

        private bool is_hurt()
        {
            if (scared_sfx.is_playing() || scream_sfx.is_playing()) return true;
            return false;
        }

        //do not call without the constructor
        public void move_player()
        {
            // Player-only step: it reads parent.player for the wall test. It counts grace down to
            // 0, moves, handles the wall, computes rumble from the mindist the other sprites have
            // gathered, and syncs breathing with the dive input. With hp below 0, after the final
            // hit, nothing runs.
            if (hp < 0) return;
            if (parent.grace > 0) parent.grace--;
            else if (parent.grace < 0) parent.grace = 0;

            x += Math.Sin(rot * PI) * speed;
            y -= Math.Cos(rot * PI) * speed;

            // Past radius 100 the heading snaps to a radial line. If rot points more than 90
            // degrees away from the center (angle_diff over 0.5), it faces straight out and
            // wallpush is the negative overshoot. Otherwise it faces the center and wallpush is
            // the positive overshoot. Example: 102 from center, heading outward, gives wallpush
            // -2.
            if (distance(parent.player, parent.center) > 100)//hit the wall, fix vector
            {
                double bearing = angle(parent.player, parent.center);
                if (Math.Abs(angle_diff(bearing, rot)) > 0.5)//run away
                {
                    parent.wallpush = -(distance(parent.player, parent.center) - 100);
                    rot = angle(parent.center, parent.player);
                }
                else//go back in
                {
                    parent.wallpush = distance(parent.player, parent.center) - 100;
                    rot = angle(parent.player, parent.center);
                }
            }
            else
            {
                // PLAYER ISN'T TOUCHING WALL - DON'T PUSH HIM!!!
                parent.wallpush = 0;
            }

            // Fast movement starts the splash sound, and is_splashing reports that sound to nearby
            // victims.
            if (Math.Abs(speed) > 0.35)
            {
                if (!splash_sfx.is_playing()) splash_sfx.play();
            }

            // Rumble is full when any sprite is within PLAYER_ATK_RANGE; otherwise it scales
            // linearly from 0 at distance 5 to 1 at distance 0, and it is off during grace.
            // Example: mindist 4 gives (5-4)/5 = 0.2.
            if ((parent.mindist < 5) && parent.grace == 0)
            {
                if (parent.in_range == true) parent.rvibe = 1;
                else parent.rvibe = (5 - parent.mindist) / 5;
            }
            else parent.rvibe = 0;

            // Reset for the next round of set_position calls, which can only lower mindist. 10 is
            // above the rumble threshold, so no nearby sprite means no rumble.
            parent.mindist = SHOCK_RANGE;
            parent.in_range = false;

            // While attacking stays set, the attack sound restarts each time it ends.
            if (attacking && !call_sfx.is_playing()) call_sfx.play();
            if (parent.dive_pressed()) breathe_sfx.unmute();
            else breathe_sfx.mute();

            if (parent.tutorial_running)
            {

                // Tutorial aim check. Facing within 0.1 half-turns (18 degrees) of e[0] unmutes
                // the beep and sets hp to 2, otherwise hp is 1. Here hp acts as a flag rather than
                // health.
                double bearing = angle(parent.player, parent.e[0]);
                if (Math.Abs(angle_diff(bearing, rot)) < 0.1) //toward the vicim
                {
                    heart_sfx.unmute();
                    hp = 2;
                }
                else
                {
                    heart_sfx.mute();
                    hp = 1;
                }
            }
        }

        //is there company?
        public bool helper_talking()
        {
            // Below type 10 there is no partner. For types 10 and up, e[1] talking counts as
            // company and blocks reactions.
            if (type < 10) return false;
            return parent.e[1].is_talking();
        }

        public bool curious_archer()
        {
            if (type == 9 && mood == mood_enum.curious) return true;
            return false;
        }

        public void update()
        {
            // Inactive sprites and the player skip all of this. The order matters: move_victim
            // refreshes pos, the emitter and dist before the sounds are re-aimed and before act
            // reads dist.
            if (!alive || type == 0) return;

            move_victim();
            breathe_sfx.Apply3D(parent.listener, emitter);
            heart_sfx.Apply3D(parent.listener, emitter);
            call_sfx.Apply3D(parent.listener, emitter);
            scared_sfx.Apply3D(parent.listener, emitter);
            splash_sfx.Apply3D(parent.listener, emitter);
            attack_sfx.Apply3D(parent.listener, emitter);
            // The heartbeat is audible only within 20.
            if (dist > SHOCK_RANGE * 2) heart_sfx.mute(); else heart_sfx.unmute();
            if (speed != 0 && !splash_sfx.is_playing()) splash_sfx.play();
            // Runs before act, so this update counts toward recharge only if breathing was unmuted
            // on entry.
            check_recharge();
            act();

            // Resumes breathing once no voice line plays. The many act branches that mute
            // breathe_sfx before a line depend on this to bring it back.
            if (!is_talking() && !curious_archer() && !helper_talking()) breathe_sfx.unmute();
        }
    }
}
