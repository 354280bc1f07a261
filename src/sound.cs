using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace InThePit_XNA
{
    public class sound
    {
        private Cue cue;
        private int bank;
        private string name;
        private sprite_class parent;
        private bool muted;

        // apply 3d properties to the sound
        public void Apply3D(AudioListener l, AudioEmitter e)
        {
            cue.Apply3D(l, e);
        }

        // loads the cue from the sound bank
        private void load_sound()            
        {
            // Cues from GetCue play once, so a stopped cue is replaced from the same bank and
            // name.
            cue = parent.parent.soundbank[bank].GetCue(name);
            Apply3D(parent.parent.listener, parent.emitter);
        }

        // constructor
        public sound(sprite_class p, bank_enum b, string n)
        {
            parent = p;
            bank = (int)b;
            name = n;
            muted = false;

            load_sound();
        }

        // plays the sound
        public void play()
        {
            // Muting is done by pausing, so play clears it first; otherwise a paused cue would
            // stay silent after Play.
            if (muted) unmute();

            // reload the cue if it has stopped
            if (cue.IsStopped) load_sound();

            // play the sound, unless it is already playing (or was resumed by unmute above)
            if (!cue.IsPlaying) cue.Play();
        }

        // immediately stops the sound (no transition period)
        public void stop()
        {
            // Stop is only issued to an active cue, so stopping an already stopped cue leaves it
            // as it is.
            if (cue.IsPlaying || cue.IsPaused) cue.Stop(AudioStopOptions.Immediate);
        }

        // checks whether the sound is muted
        public bool is_muted()
        {
            return muted;
        }

        // checks whether the sound is playing
        public bool is_playing()
        {
            return cue.IsPlaying;
        }

        public void mute()
        {
            muted = true;
            if (!cue.IsPaused)
                cue.Pause();            
        }

        public void unmute()
        {
            muted = false;
            // Resume only acts on a paused cue, so unmuting a stopped or never-started cue does
            // not start it; play still has to be called.
            if (cue.IsPaused)
                cue.Resume();
        }
    }
}
