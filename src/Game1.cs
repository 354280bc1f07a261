using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace InThePit_XNA
{
    /// <summary>
    /// The host game. It owns the audio engine, runs main_class's flow on a thread of its own and
    /// rings bigben once per tick. Nothing is drawn: the game is heard.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        AudioEngine audioEngine;
        main_class game;
        /// <summary>
        /// Set by main_class when the game is over; the next tick exits.
        /// </summary>
        public bool finishedflag;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
        }

        protected override void Initialize()
        {
            audioEngine = new AudioEngine("Content\\audio.xgs");
            game = new main_class(audioEngine, this);

            //The game flow waits on bigben, so it runs apart from the XNA loop.
            Thread flow = new Thread(game.main);
            flow.IsBackground = true;
            flow.Start();

            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            audioEngine.Update();
            game.bigben = true;
            if (finishedflag) Exit();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }
    }
}
