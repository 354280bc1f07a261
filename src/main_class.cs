/*
 * Runs an audio-only game from title to credits. It paces itself off a tick flag that another
 * thread sets. main plays the title lines and runs the main menu, which can start the tutorial,
 * then plays levels 1 to 10 through main_loop and repeats a lost level after the continue menu.
 * Nearly every spoken line goes through play_through, which blocks until the cue ends while
 * polling the pad so Back or Start can cut it short. Each menu, pause and level loop reads the
 * pad, does its work and calls bigben_wait, so each loop makes at most one pass per tick. Once
 * exitflag is set, every loop unwinds and play_through returns at once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace InThePit_XNA
{
    /// <summary>
    /// Holds the whole game flow and the state shared with the sprites. It is built from the audio
    /// engine and the owning Game1, whose IsActive and finishedflag it uses.
    /// </summary>
    public class main_class
    {
    //Constants.
        const int FRAMERATE = 60;
        /// <summary>
        /// Rotation is kept in half-turns from -1 to 1, so multiplying by this constant gives
        /// radians for the listener's facing.
        /// </summary>
        const double PI = 3.141593;

    //Instance vars.
        public sprite_class player;
        public sprite_class center;
        /// <summary>
        /// The current level's two opponents. Levels with only one opponent put sprite code 0 in
        /// the second slot, and main_loop counts how many of the two are alive to decide when the
        /// level is won.
        /// </summary>
        public sprite_class[] e = new sprite_class[2];
        /// <summary>
        /// The nearest sprite's distance this tick: each sprite's set_position lowers it, and
        /// move_player reads it for the rumble and then resets it.
        /// </summary>
        public double mindist = 100;
        
        /// <summary>
        /// Ticks spent inside level loops, summed over all levels and retries; tally_time turns it
        /// into spoken minutes and seconds.
        /// </summary>
        private int total_time;
        /// <summary>
        /// read_controls sets the left motor's resting strength to grace/360, so a value of 180
        /// gives 0.5, and 360 or more is clipped to full.
        /// </summary>
        public int grace;
        /// <summary>
        /// Number of read_controls passes still left during which the rumble is not changed, so the
        /// full-strength buzz from control_hit can last.
        /// </summary>
        private int vibehit;
        /// <summary>
        /// When nonzero, read_controls replaces the stick speed with this value and runs the left
        /// motor at full.
        /// </summary>
        public double wallpush;
        
        /// <summary>
        /// Result of the last main_loop, set by win_level or lose_level; main reads it to advance
        /// or to offer a retry.
        /// </summary>
        private bool win;
        /// <summary>
        /// Raised by code outside these loops; main_loop runs midpoint for the level once, then
        /// clears it.
        /// </summary>
        public bool mid_flag;
        public bool in_range;
        /// <summary>
        /// Set true once per tick by another thread and cleared by bigben_wait. It is volatile so
        /// the waiting loop sees the write instead of a cached value.
        /// </summary>
        public volatile bool bigben;
        /// <summary>
        /// Once set, every loop here ends, play_through and the menus return at once, and main
        /// skips the credits.
        /// </summary>
        private bool exitflag = false;
        
        public System.Random rand = new System.Random();
        
        /// <summary>
        /// Right motor strength sent on every normal feedback update in read_controls. The tutorial
        /// moves to its last stage when this becomes positive.
        /// </summary>
        public double rvibe;
        /// <summary>
        /// True only from the tutorial's sprite setup until its closing lines have played.
        /// </summary>
        public bool tutorial_running;
                
        /// <summary>
        /// Pad snapshot from the last update_control call. Every button check in this class reads
        /// this snapshot rather than polling again.
        /// </summary>
        private GamePadState control;
        /// <summary>
        /// Pad used for input, rumble and purchases. main starts it at One, and it can change once,
        /// while controller_chosen is still false.
        /// </summary>
        private PlayerIndex player_index;
        /// <summary>
        /// Once true, the pad scan in update_control stops and player_index stays fixed for the
        /// run.
        /// </summary>
        private bool controller_chosen;
        
        /// <summary>
        /// main puts the listener at the origin and rotate_listener turns it; each 3D cue is placed
        /// relative to it.
        /// </summary>
        public AudioListener listener = new AudioListener();
        /// <summary>
        /// play_through indexes this array by (int)bank_enum, and pause and the menus use the raw
        /// slots 9 and 0. The slot order therefore has to match the load order in the constructor.
        /// </summary>
        public SoundBank[] soundbank = new SoundBank[16];
        public WaveBank[] wavebank = new WaveBank[16];
        
        private Game1 parent;

    //Constructor.
        public main_class(AudioEngine audioEngine, Game1 p)
        {
            //Set up our banks.
            wavebank[0] = new WaveBank(audioEngine, "Content\\root.xwb");
            // Slot numbers are shared between the wave bank and sound bank arrays, so slot i in
            // each loads files with the same base name.
            wavebank[1] = new WaveBank(audioEngine, "Content\\archer.xwb");
            wavebank[2] = new WaveBank(audioEngine, "Content\\creature.xwb");
            wavebank[3] = new WaveBank(audioEngine, "Content\\dwayne.xwb");
            wavebank[4] = new WaveBank(audioEngine, "Content\\gladius.xwb");
            wavebank[5] = new WaveBank(audioEngine, "Content\\hints.xwb");
            wavebank[6] = new WaveBank(audioEngine, "Content\\king.xwb");
            wavebank[7] = new WaveBank(audioEngine, "Content\\lantern.xwb");
            wavebank[8] = new WaveBank(audioEngine, "Content\\level.xwb");
            wavebank[9] = new WaveBank(audioEngine, "Content\\nondiegetic.xwb");
            wavebank[10] = new WaveBank(audioEngine, "Content\\piger.xwb");
            wavebank[11] = new WaveBank(audioEngine, "Content\\princess.xwb");
            wavebank[12] = new WaveBank(audioEngine, "Content\\thieves.xwb");
            wavebank[13] = new WaveBank(audioEngine, "Content\\time.xwb");
            wavebank[14] = new WaveBank(audioEngine, "Content\\tutorial.xwb");
            wavebank[15] = new WaveBank(audioEngine, "Content\\wizard.xwb");
            // Sound bank slot i pairs with wave bank slot i. The raw slot 9 used for the menu
            // prompts is nondiegetic.xsb, and the slot 0 used for the resume cue is root.xsb.
            soundbank[0] = new SoundBank(audioEngine, "Content\\root.xsb");
            soundbank[1] = new SoundBank(audioEngine, "Content\\archer.xsb");
            soundbank[2] = new SoundBank(audioEngine, "Content\\creature.xsb");
            soundbank[3] = new SoundBank(audioEngine, "Content\\dwayne.xsb");
            soundbank[4] = new SoundBank(audioEngine, "Content\\gladius.xsb");
            soundbank[5] = new SoundBank(audioEngine, "Content\\hints.xsb");
            soundbank[6] = new SoundBank(audioEngine, "Content\\king.xsb");
            soundbank[7] = new SoundBank(audioEngine, "Content\\lantern.xsb");
            soundbank[8] = new SoundBank(audioEngine, "Content\\level.xsb");
            soundbank[9] = new SoundBank(audioEngine, "Content\\nondiegetic.xsb");
            soundbank[10] = new SoundBank(audioEngine, "Content\\piger.xsb");
            soundbank[11] = new SoundBank(audioEngine, "Content\\princess.xsb");
            soundbank[12] = new SoundBank(audioEngine, "Content\\thieves.xsb");
            soundbank[13] = new SoundBank(audioEngine, "Content\\time.xsb");
            soundbank[14] = new SoundBank(audioEngine, "Content\\tutorial.xsb");
            soundbank[15] = new SoundBank(audioEngine, "Content\\wizard.xsb");
            
            //We want to do this so the whole game can reach Parent's retrace function.
            parent = p;
        }

    //Instance methods.
        //Tell the main loop to exit.
        private void shutdown(){ exitflag = true; }

        //Change the feedback level of the controller using the vibrate function.
        public void set_feedback(double l, double r)
        {
            //Clip the values at maximum strength.
            if (l > 1){ l = 1; }
            // Only values above 1 are clipped; the doubles are cast to float in the SetVibration
            // call below.
            if (r > 1){ r = 1; }

            //It frequently fails to actually change the feedback, so this hack... retries once a
            //tick while the pad is connected, as a lost pad never takes it.
            while (!GamePad.SetVibration(player_index, (float)l, (float)r)
                && GamePad.GetState(player_index).IsConnected) { bigben_wait(); }
        }
        
        //Kill vibration.
        public void kill_control()
        { 
            // Makes a single SetVibration call with no retry loop, unlike set_feedback.
            GamePad.SetVibration(player_index, 0, 0);
        }

        //Check for the dive button.
        public bool dive_pressed(){ return control.Buttons.LeftStick == ButtonState.Pressed; }
        
        //Check for the cheat codes.
        public bool cheat_check()
        {
            // True only when all three buttons are held in the same snapshot from the last
            // update_control call.
            if (control.Buttons.RightStick == ButtonState.Pressed &&
                control.Buttons.LeftShoulder == ButtonState.Pressed &&
                control.Buttons.RightShoulder == ButtonState.Pressed) { return true; }
            return false;
        }

        //Some hacky code to make it so the audio listener listens in the direction the character's facing.
        public void rotate_listener()
        {
            // rot times PI is the heading in radians. rot 0 faces (0,0,-1), rot 0.5 faces (1,0,0),
            // and rot 1 or -1 faces (0,0,1).
            listener.Forward = new Vector3((float)Math.Sin(player.rot*PI), 0, -(float)Math.Cos(player.rot*PI));
        }

    //Private methods.
        //Read in the controls.
        private void read_controls()
        {
            // A full stick deflection turns 0.01 half-turns per pass, so a full circle of 2
            // half-turns takes 200 passes.
            player.rot += control.ThumbSticks.Left.X/100d;
                // Wraps rot back into -1..1 without changing the heading: 0.995 plus 0.01 gives
                // 1.005, which becomes -0.995.
                if (player.rot > 1){ player.rot -= 2; }
                else if (player.rot < -1){ player.rot += 2; }
            // Stick Y maps to a speed from -0.5 to 0.5, which wallpush may replace further down.
            player.speed = control.ThumbSticks.Left.Y/2d;
            
            // Turns the listener on every input pass so that newly started positional cues match
            // the current heading.
            rotate_listener();
            
            // Attacking is recomputed on every pass, so it lasts only while A is held and the
            // player is not underwater.
            if (control.Buttons.A == ButtonState.Pressed && !player.is_underwater()){ player.attacking = true; }
            else { player.attacking = false; }
            
            // While a hit's countdown runs, the rumble from control_hit is left alone; normal
            // feedback resumes 30 passes after the hit.
            if (vibehit > 0)
            {
                vibehit--;
            }
            else
            {
                // A wall push takes priority over the stick: the left motor goes to full and the
                // speed is forced to wallpush until wallpush returns to 0.
                if (wallpush != 0)
                {
                    set_feedback(1, rvibe);
                    player.speed = wallpush;
                }
                else { set_feedback(grace/360d, rvibe); }
            }
        }

        //Do conroller feedback for a hit.
        public void control_hit() 
        { 
            // Both motors go to full, and vibehit keeps read_controls from changing them for its
            // next 30 passes.
            set_feedback(1, 1); 
            vibehit = 30;
        }
        
        //This seems a bit complicated, just to play a sound.
        public void play_through(bank_enum bank, string filename, Vector3 p)
        {
            Cue sound;
            AudioEmitter emitter;
            
            // During exit no cue is fetched, so each remaining line is skipped and the calling
            // loops unwind quickly.
            if (exitflag){ return; }
            
            // The enum value picks the sound bank slot directly, and the cue name must exist in
            // that bank.
            sound = soundbank[(int)bank].GetCue(filename);
            
            // A position of exactly (0,0,0) means non-positional playback, so a cue can never be
            // placed at the origin itself.
            if (p.X != 0 || p.Y != 0 || p.Z != 0)
            {
                emitter = new AudioEmitter();
                emitter.Position = p;
        
                // 3D settings are applied once, before Play, and never again, so turning the
                // listener while the cue plays does not move it.
                sound.Apply3D(listener, emitter);
                
            }
            
            sound.Play();
            
            // Blocks the calling thread until the cue ends, with one pad read per tick. This is
            // how each spoken line holds up menus and levels.
            while (sound.IsPlaying)
            {
                update_control();
                // Back and Start both skip only the current line; they neither quit nor pause
                // here.
                if (control.Buttons.Back == ButtonState.Pressed)
                {
                    sound.Stop(AudioStopOptions.Immediate);
                }
                else if (control.Buttons.Start == ButtonState.Pressed)
                {
                    sound.Stop(AudioStopOptions.Immediate);
                }
                // Waits for Start and Back to be released so the press that skipped this line
                // doesn't also skip the next one, trigger a pause or quit.
                while (control.Buttons.Start == ButtonState.Pressed
                    || control.Buttons.Back == ButtonState.Pressed) { bigben_wait(); update_control(); }
                // Keeps this loop to one pass per tick while the cue is still playing.
                bigben_wait();
            }
        }
        
        /// <summary>
        /// Plays without 3D by passing the origin, which the other overload treats as no position.
        /// </summary>
        public void play_through(bank_enum bank, string filename)
        {
            play_through(bank, filename, new Vector3(0));
        }

        //Speaks the nunmbers up to 60.
        private void say_number(int n)
        {
            int tens;
            
            // Zero plays nothing; negative values match no case in either switch and also play
            // nothing.
            if (n == 0) return;
            
            // From 20 up, the tens word plays first and then the ones digit. For example, 47 plays
            // "40" then "7", and 30 plays only "30" because ones case 0 is silent.
            if (n > 19)
            {
                tens = n/10;
                n %= 10;
                // Only tens digits 2 to 6 have cues, so for a tens digit of 7 or more only the
                // ones digit is spoken.
                switch(tens)
                {
                    case 2: play_through(bank_enum.bank_time, "20"); break;
                    case 3: play_through(bank_enum.bank_time, "30"); break;
                    case 4: play_through(bank_enum.bank_time, "40"); break;
                    case 5: play_through(bank_enum.bank_time, "50"); break;
                    case 6: play_through(bank_enum.bank_time, "60"); break;
                }
            }
            // Values 1 to 19 each have their own cue, since 10 to 19 are spoken as single words.
            switch(n)
            {
                case 0: break;
                case 1: play_through(bank_enum.bank_time, "1"); break;
                case 2: play_through(bank_enum.bank_time, "2"); break;
                case 3: play_through(bank_enum.bank_time, "3"); break;
                case 4: play_through(bank_enum.bank_time, "4"); break;
                case 5: play_through(bank_enum.bank_time, "5"); break;
                case 6: play_through(bank_enum.bank_time, "6"); break;
                case 7: play_through(bank_enum.bank_time, "7"); break;
                case 8: play_through(bank_enum.bank_time, "8"); break;
                case 9: play_through(bank_enum.bank_time, "9"); break;
                
                case 10: play_through(bank_enum.bank_time, "10"); break;
                case 11: play_through(bank_enum.bank_time, "11"); break;
                case 12: play_through(bank_enum.bank_time, "12"); break;
                case 13: play_through(bank_enum.bank_time, "13"); break;
                case 14: play_through(bank_enum.bank_time, "14"); break;
                case 15: play_through(bank_enum.bank_time, "15"); break;
                case 16: play_through(bank_enum.bank_time, "16"); break;
                case 17: play_through(bank_enum.bank_time, "17"); break;
                case 18: play_through(bank_enum.bank_time, "18"); break;
                case 19: play_through(bank_enum.bank_time, "19"); break;   
            }
        }
        
        //Wait for the bigben flag.
        private void bigben_wait()
        {
            // Waits, looking every millisecond rather than holding a whole core, until the other
            // thread marks a new tick, then consumes the flag, so each caller loop runs at most
            // once per tick. Exiting also releases the wait.
            while (!bigben && !exitflag) { System.Threading.Thread.Sleep(1); }
            bigben = false;
        }
        
        //Finds the correct controller player_index.
        private bool button_check(PlayerIndex p)
        {
            // True when Start, Back or A is held on the given pad; update_control uses it to pick
            // the player's pad.
            GamePadState s;
            s = GamePad.GetState(p);
            if(s.Buttons.Start == ButtonState.Pressed) 
            { 
                return true;
            }
            s = GamePad.GetState(p);
            if(s.Buttons.Back == ButtonState.Pressed) 
            { 
                return true;
            }
            s = GamePad.GetState(p);
            if(s.Buttons.A == ButtonState.Pressed) 
            { 
                return true;
            }
            return false; 
        }
        
        //Controller reading function, to make updating them easier.
        private void update_control() { 
            // The snapshot is read from the current index before the scan below, so a newly chosen
            // pad's buttons are first seen on the next call.
            control = GamePad.GetState(player_index);
            // Until a pad is chosen, pads One to Four are scanned in order on every call. The
            // first one holding Start, Back or A is kept for the rest of the run, and the lowest
            // index wins if several are pressed.
            if (!controller_chosen)
            {
                if(button_check(PlayerIndex.One)) 
                { 
                    player_index = PlayerIndex.One;
                    controller_chosen = true;
                }
                else if(button_check(PlayerIndex.Two)) 
                { 
                    player_index = PlayerIndex.Two;
                    controller_chosen = true;
                }
                else if(button_check(PlayerIndex.Three)) 
                { 
                    player_index = PlayerIndex.Three;
                    controller_chosen = true;
                }
                else if(button_check(PlayerIndex.Four)) 
                { 
                    player_index = PlayerIndex.Four;
                    controller_chosen = true;
                }
            }
        }
        
        //Ensure that the controller is hooked up.
        private void check_control()
        {
            update_control(); 
            // With no connected pad, the controller line plays and then the run ends.
            if (!control.IsConnected)
            {
                play_through(bank_enum.bank_nondiegetic, "controller");
                shutdown();
            }
        }

        //Say the time
        private void tally_time()
        {
            int minutes, seconds;
            
            if (exitflag){ return; }
            minutes = 0;
            seconds = 0;
            
            play_through(bank_enum.bank_time, "total_time");
            
            // Dividing by FRAMERATE, the ticks per second, drops any part-second remainder; 5000
            // ticks become 83 seconds. total_time itself is replaced by the seconds, so a second
            // call would divide again.
            total_time/=FRAMERATE;
            
            // The seconds split into minutes and seconds. 83 seconds gives 1 and 23, which plays
            // "1_minute", then "20", "3", "seconds".
            minutes = total_time / FRAMERATE;
            // The same constant serves as seconds per minute here and as minutes per hour below,
            // since all three values are 60.
            seconds = total_time % FRAMERATE;
            
            // At 60 minutes or more only "hour" is spoken. main_loop caps total_time at 216060
            // ticks, which is 3601 seconds, so this is the longest case.
            if (minutes >= FRAMERATE) { play_through(bank_enum.bank_time, "hour"); }
            else
            {
                if (minutes > 0)
                {
                    // Exactly one uses its own singular cue, so 61 seconds plays "1_minute" then
                    // "1_second".
                    if (minutes == 1) { play_through(bank_enum.bank_time, "1_minute"); }
                    else
                    {
                        say_number(minutes);
                        play_through(bank_enum.bank_time, "minutes");
                    }
                }
                // A zero part is skipped: 120 seconds gives 2 minutes and 0 seconds, so it plays
                // only "2" and "minutes".
                if (seconds > 0)
                {
                    if (seconds == 1) { play_through(bank_enum.bank_time, "1_second"); }
                    else
                    {
                        say_number(seconds);
                        play_through(bank_enum.bank_time, "seconds");
                    }
                }
            }
        }
        
        //The tutorial.
        private void tutorial()
        {
            // Sets each signed-in gamer's presence to the tutorial; main switches them to level
            // presence afterwards.
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                g.Presence.PresenceMode = GamerPresenceMode.TutorialMode;
            }
        
            //The help string.
            play_through(bank_enum.bank_root, "wallhit");
            play_through(bank_enum.bank_tutorial, "tutorial1");
            
            // Trial copies hear an extra line before play starts.
            if (Guide.IsTrialMode) play_through(bank_enum.bank_tutorial, "tutorial_trial");
            
            play_through(bank_enum.bank_root, "wallhit");
            
            if (exitflag){ return; }
            
            //Run for the tutorial.
            tutorial_running = true;
            // Uses the same sprite codes as level 1: player -1, center 0, opponent 1, and 0 in the
            // second slot.
            player = new sprite_class(-1, this);
            center = new sprite_class(0, this);
            // Must run after the player is created, since rotate_listener reads player.rot.
            rotate_listener();
            e[0] = new sprite_class(1, this);
            e[1] = new sprite_class(0, this);
            play_through(bank_enum.bank_tutorial, "tutorial2");
            
            play_through(bank_enum.bank_root, "wallhit");
            
            //Move through the tutorial assests, showing how they work.
            int stage = 2;
            // Stages run in order: 2 until the player's hp reaches 2, then 3 until rvibe becomes
            // positive, then 4. The loop ends, with stage set to 0, when the opponent dies at any
            // stage.
            while (stage > 0)
            {
                update_control();
                // Losing focus or losing the pad opens the pause menu. Unlike main_loop, a Start
                // press does not pause here.
                if (!parent.IsActive || !control.IsConnected) pause();
                // Back leaves the tutorial and ends the whole run by setting exitflag directly.
                if (control.Buttons.Back == ButtonState.Pressed) 
                { 
                    exitflag = true;
                    break; 
                }
                // Input is read even if the player is dead, and only the first opponent is
                // updated, unlike main_loop.
                read_controls();
                player.move_player();
                e[0].update();
                if (!e[0].is_alive()){ stage = 0; }
                // Each check only fires from the stage before it, so each explanation plays once
                // even if its condition holds again later.
                if (player.hp == 2 && stage == 2)
                {
                    play_through(bank_enum.bank_tutorial, "tutorial3");
                    play_through(bank_enum.bank_root, "wallhit");
                    stage = 3;
                }
                else if (rvibe > 0 && stage == 3)
                {
                    play_through(bank_enum.bank_tutorial, "tutorial4");
                    play_through(bank_enum.bank_root, "wallhit");
                    stage = 4;
                }
                bigben_wait();
            }
            
            //Kill the controller at the end.
            set_feedback(0,0);
            
            //End the tutorial.
            player.silence();
            // Both opponent slots are silenced, including the unused second one.
            e[0].silence();
            e[1].silence();
            
            play_through(bank_enum.bank_tutorial, "tutorial5");
            play_through(bank_enum.bank_root, "wallhit");
            
            // Cleared only after the closing lines have played.
            tutorial_running = false;
        }
        
        //Pause the game.
        private void pause() 
        {
            //Start the sound.
            Cue sound;
            bool stop = false;
            // Starts at 1 so the cue started below is not replayed at once. The loop replays it
            // each time the counter wraps to 0, which is every 600 ticks.
            int big_ben = 1;
            // Waits for the Start press that opened the pause to be released; otherwise it would
            // close the pause on the first pass.
            while(control.Buttons.Start == ButtonState.Pressed) { bigben_wait(); update_control(); }
            sound = soundbank[9].GetCue("pause");
            sound.Play();
            
            while (!stop)
            {
                // Only the newest cue is kept in sound, so that is the one the buttons below stop.
                if (big_ben == 0){
                    sound = soundbank[9].GetCue("pause");
                    sound.Play();
                }
                
                update_control();
                // Back quits from the pause, and Y plays the controls help and then resumes. Start
                // resumes only while the window is active, so a pause opened by losing focus stays
                // open until focus returns.
                if(control.Buttons.Back == ButtonState.Pressed) 
                { 
                    sound.Stop(AudioStopOptions.Immediate); 
                    shutdown();
                    stop = true;
                }
                else if(control.Buttons.Y == ButtonState.Pressed) 
                { 
                    sound.Stop(AudioStopOptions.Immediate); 
                    play_through(bank_enum.bank_nondiegetic, "controls");
                    stop = true;
                }
                else if (control.Buttons.Start == ButtonState.Pressed && parent.IsActive)
                {
                    sound.Stop(AudioStopOptions.Immediate);
                    stop = true; 
                }
                
                // Waits out the Start press so the level loop does not read it and pause again at
                // once.
                while (control.Buttons.Start == ButtonState.Pressed) { bigben_wait(); update_control(); }
                
                bigben_wait();
                big_ben++;
                big_ben %= 600;
            }
            
            // Marks the resume with a short cue that is not waited on, so play continues while it
            // sounds.
            if (!exitflag)
            {
                sound = soundbank[0].GetCue("wallhit");
                sound.Play();
            }
        }
        
        //Print victory condition.
        private void win_level(int level)
        {
            // Levels 1 to 8 have an end line; levels 9 and 10 are won without one.
            switch(level)
            {
                case 1: play_through(bank_enum.bank_level, "level1_end"); break;
                case 2: play_through(bank_enum.bank_level, "level2_end"); break;
                case 3: play_through(bank_enum.bank_level, "level3_end"); break;
                case 4: play_through(bank_enum.bank_level, "level4_end"); break;
                case 5: play_through(bank_enum.bank_level, "level5_end"); break;
                case 6: play_through(bank_enum.bank_level, "level6_end"); break;
                case 7: play_through(bank_enum.bank_level, "level7_end"); break;
                case 8: play_through(bank_enum.bank_level, "level8_end"); break;
            }
            // Set whatever the level, so main treats any call as a win and moves on.
            win = true;
        }
            
        //Losing condition.
        private void lose_level(int level)
        {
            // Only levels 4 to 9 have a losing line; other levels end without one.
            switch(level)
            {
                case 4: play_through(bank_enum.bank_level, "level4_lose"); break;
                case 5: play_through(bank_enum.bank_level, "level5_lose"); break;
                case 6: play_through(bank_enum.bank_level, "level6_end"); break;
                case 7: play_through(bank_enum.bank_level, "level7_lose"); break;
                case 8: play_through(bank_enum.bank_level, "level8_lose"); break;
                case 9: play_through(bank_enum.bank_level, "level9_lose"); break;
            }
            win = false;
        }
        
        //Play the hint for the given level.
        private void play_hint(int level)
        {
            // Hints exist for levels 4 to 9; pressing Y on the continue menu at any other level
            // plays nothing.
            switch(level)
            {
                case 4: play_through(bank_enum.bank_hints, "hint4"); break;
                case 5: play_through(bank_enum.bank_hints, "hint5"); break;
                case 6: play_through(bank_enum.bank_hints, "hint6"); break;
                case 7: play_through(bank_enum.bank_hints, "hint7"); break;
                case 8: play_through(bank_enum.bank_hints, "hint8"); break;
                case 9: play_through(bank_enum.bank_hints, "hint9"); break;
            }
        }
        
        //A special sequence for the midpoint of the levels.
        private void midpoint(int level)
        {
            // Only level 5 has a midpoint: the player's sounds stop, the midpoint line plays, and
            // the second opponent, built as sprite 7 for that level, is woken.
            switch(level)
            {
                case 5: 
                    player.silence();
                    play_through(bank_enum.bank_level, "level5_mid");
                    e[1].wake_up();
                    break;
            }
        }

        //Play the level.
        private void main_loop(int level)
        {
            // Each level plays its title and intro before any sprite is built; level 10 has no
            // title cue.
            switch(level)
            {
                case 1: play_through(bank_enum.bank_level, "L1"); 
                        play_through(bank_enum.bank_level, "level1_start"); break;
                case 2: play_through(bank_enum.bank_level, "L2");
                        play_through(bank_enum.bank_level, "level2_start"); break;
                case 3: play_through(bank_enum.bank_level, "L3");
                        play_through(bank_enum.bank_level, "level3_start"); break;
                case 4: play_through(bank_enum.bank_level, "L4");
                        play_through(bank_enum.bank_level, "level4_start"); break;
                case 5: play_through(bank_enum.bank_level, "L5");
                        play_through(bank_enum.bank_level, "level5_start"); break;
                case 6: play_through(bank_enum.bank_level, "L6");
                        play_through(bank_enum.bank_level, "level6_start"); break;
                case 7: play_through(bank_enum.bank_level, "L7");
                        play_through(bank_enum.bank_level, "level7_start"); break;
                case 8: play_through(bank_enum.bank_level, "L8");
                        play_through(bank_enum.bank_level, "level8_start"); break;
                case 9: play_through(bank_enum.bank_level, "L9");
                        play_through(bank_enum.bank_level, "level9_start"); break;
                case 10: play_through(bank_enum.bank_level, "level10_start"); break;
                default: break;
            }
            int end;
            
            // Exiting during the intro returns before any sprite is built.
            if (exitflag) { return; }
            // Fresh sprites are built on every call, so nothing carries over from the previous
            // level or from a failed try.
            player = new sprite_class(-1, this);
            center = new sprite_class(0, this);
            rotate_listener();
            // For levels 1 to 10, the first slot holds the level's main opponent. Levels 1, 2, 4,
            // 6, 7 and 10 put 0 in the second slot.
            switch(level)
            {
                case 1: e[0] = new sprite_class(1, this);
                        e[1] = new sprite_class(0, this);
                        break;
                case 2: e[0] = new sprite_class(2, this);
                        e[1] = new sprite_class(0, this);
                        break;
                case 3: e[0] = new sprite_class(3, this);
                        e[1] = new sprite_class(4, this);
                        break;
                case 4: e[0] = new sprite_class(5, this);
                        e[1] = new sprite_class(0, this);
                        break;
                case 5: e[0] = new sprite_class(6, this);
                        e[1] = new sprite_class(7, this);
                        break;
                case 6: e[0] = new sprite_class(8, this);
                        e[1] = new sprite_class(0, this);
                        break;
                case 7: e[0] = new sprite_class(9, this);
                        e[1] = new sprite_class(0, this);
                        break;
                case 8: e[0] = new sprite_class(10, this);
                        e[1] = new sprite_class(11, this);
                        break;
                case 9: e[0] = new sprite_class(12, this);
                        e[1] = new sprite_class(13, this);
                        break;
                case 10: e[0] = new sprite_class(14, this);
                        e[1] = new sprite_class(0, this);
                        break;
            }
            mid_flag = false;
            // end counts live opponents; it starts at 1 so the loop makes at least one pass.
            end = 1;
            
            //begin loop
            while(end > 0)
            {
                update_control();
                // Start, loss of focus or loss of the pad opens the pause, which returns only
                // after resuming or quitting.
                if (control.Buttons.Start == ButtonState.Pressed 
                    || !parent.IsActive 
                    || !control.IsConnected) pause();
                
                if (exitflag) { break; }
                // A dead player gets no new input, but move_player still runs on every tick.
                if (player.is_alive()){ read_controls(); }
                player.move_player();
                
                e[0].update();
                // end becomes the number of opponents still alive, 0, 1 or 2, and 0 ends the loop
                // as a win.
                end = e[0].is_alive() ? 1 : 0;
                
                e[1].update();
                end += e[1].is_alive() ? 1 : 0;
                
                // Player death takes priority: end becomes -1 and the level ends as a loss, even
                // if an opponent died on the same tick.
                if(!player.is_alive()){ end = -1; }
                else if (mid_flag)
                {
                    // The midpoint sets end back to 1 so the level continues even if both
                    // opponents read as dead this tick.
                    midpoint(level);
                    end = 1;
                    mid_flag = false;
                }
                
                // Caps the count at 216060 ticks, which tally_time turns into 3601 seconds and
                // speaks as "hour".
                if (total_time < 216060) { total_time += 1; }
                bigben_wait();
            }
            
            // Rumble is switched off before the result line plays.
            set_feedback(0,0);
            
            player.silence();
            e[0].silence();
            e[1].silence();
            
            if (end < 0) { lose_level(level); }
            else {  win_level(level); }
        }
        
        //Prints the continue menu.
        private void play_continue(int level)
        {
            // The prompt plays once and is not repeated. Pressing A just returns, so main retries
            // the same level.
            Cue sound = soundbank[9].GetCue("continue"); 
            sound.Play();
            bool stop = false;
            while (!stop) 
            { 
                update_control();
                // Any of A, Y or Back stops the prompt and ends the menu.
                if (control.Buttons.A != ButtonState.Pressed &&
                    control.Buttons.Y != ButtonState.Pressed && 
                    control.Buttons.Back != ButtonState.Pressed) {}
                else
                {
                    sound.Stop(AudioStopOptions.Immediate);
                    stop = true;
                }
                
                // Y plays the level's hint and then returns to the retry; Back ends the run.
                if (control.Buttons.Y == ButtonState.Pressed) { play_hint(level); }
                else if(control.Buttons.Back == ButtonState.Pressed) { shutdown(); }
                bigben_wait();
            }
        }
        
        //Prints the main menu.
        private void main_menu()
        {
            if (exitflag) { return; }
    
            Cue sound = soundbank[9].GetCue("main_menu");
            bool stop = false;
            // Starting at 0 makes the first pass play the prompt; it then replays every 600 ticks
            // until a choice is made.
            int big_ben = 0;
            
            while (!stop)
            {
                if (big_ben == 0){
                    sound = soundbank[9].GetCue("main_menu");
                    sound.Play();
                }
                
                update_control();
                // Start begins at level 1, A runs the tutorial first and then begins, and Back
                // ends the run.
                if (control.Buttons.Start == ButtonState.Pressed) 
                { 
                    sound.Stop(AudioStopOptions.Immediate);
                    stop = true; 
                }
                else if (control.Buttons.A == ButtonState.Pressed)
                {
                    sound.Stop(AudioStopOptions.Immediate);
                    tutorial();
                    stop = true;
                }
                else if(control.Buttons.Back == ButtonState.Pressed) 
                { 
                    sound.Stop(AudioStopOptions.Immediate);
                    shutdown();
                    stop = true;
                }
                
                bigben_wait();
                big_ben++;
                big_ben%= 600;
            }
            
            // Start must be released before play begins, or main_loop would see it held and open
            // the pause at once.
            while (control.Buttons.Start == ButtonState.Pressed) { bigben_wait(); update_control(); }
        }
        
        //Prints the external buy game.
        public void buy_menu()
        {
            play_through(bank_enum.bank_nondiegetic, "demo_end");
            // Loops until the game is bought, which ends trial mode, or until the run exits.
            while (Guide.IsTrialMode && !exitflag)
            {
                update_control();
                if (control.Buttons.A == ButtonState.Pressed)
                {
                    // If no gamer is signed in on this pad, A opens sign-in for one player. Once a
                    // gamer is signed in and allowed to buy, A opens the marketplace.
                    if (Gamer.SignedInGamers[player_index] == null){ Guide.ShowSignIn(1, true); }
                    else if (Gamer.SignedInGamers[player_index].Privileges.AllowPurchaseContent
                        && Guide.IsTrialMode) { Guide.ShowMarketplace(player_index); }
                }
                else if(control.Buttons.Back == ButtonState.Pressed) { shutdown(); }
                //Ugh. Damn UI, thread confusion.
                while (!parent.IsActive);
                bigben_wait();
            }
        }
        
        //The main function.
        public void main()
        {
            // The listener stays at the origin for the whole run; only its facing changes.
            listener.Position = new Vector3(0);
            // Reset so that the first pad to press Start, Back or A, even during the title lines,
            // becomes the player's pad.
            controller_chosen = false;
            player_index = PlayerIndex.One;
            play_through(bank_enum.bank_nondiegetic, "norlavan");
            play_through(bank_enum.bank_nondiegetic, "title");
            
            main_menu();
            set_feedback(0, 0);
            
            // Time counts only from level 1 on; tutorial passes do not add to it.
            total_time = 0;
            tutorial_running = false;
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                g.Presence.PresenceMode = GamerPresenceMode.Level;
            }
            
            int level = 1;
            // Runs levels 1 to 10. A loss repeats the same level after the continue menu, so only
            // winning or exiting moves past a level.
            while (level < 11 && !exitflag)
            {
                foreach (SignedInGamer g in Gamer.SignedInGamers)
                {
                    // Presence shows the current level number.
                    g.Presence.PresenceValue = level;
                }
                
                //enter main loop
                main_loop(level);
                if (win)
                {
                    // In trial mode, winning level 4 leads to the buy menu. That menu returns only
                    // once trial mode ends or the run exits, and an exit then stops this loop.
                    if (level == 4 && Guide.IsTrialMode) buy_menu();
                    level++;
                }
                else
                {
                    play_through(bank_enum.bank_nondiegetic, "gameover");
                    play_continue(level);
                }
            }
            
            if (!exitflag) 
            {
                foreach (SignedInGamer g in Gamer.SignedInGamers)
                {
                    g.Presence.PresenceMode = GamerPresenceMode.WatchingCredits;
                }
            
                // Only a completed run reaches the credits; the time spoken includes every level
                // and every failed try.
                tally_time();
                play_through(bank_enum.bank_nondiegetic, "title");
                play_through(bank_enum.bank_nondiegetic, "credits");
            }
            // Set on every path, including an exit, so the owner knows the game flow has ended.
            parent.finishedflag = true;
        }
    }
}
