/*
 * Runs a free-play screen where the player builds a musical loop from one level's instruments.
 * LoadContent calls Initialize to pick tempo, loop length and instrument list by level number,
 * then loads a sprite for each instrument. HandleInput moves a highlight along the instrument row
 * and toggles the highlighted one in activeInstruments. Update advances a loop clock and, just
 * before each loop ends, plays the loop cue of every active instrument. Draw shows a scrolling,
 * pulsing background, the row, and the active instruments riding an ellipse that turns once per
 * loop. If a network session returns to its lobby, the screen hands over to the lobby screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;


namespace LanriTro
{
    /// <summary>
    /// The gameplay screen during the level.
    /// </summary>
    /// 
    class MakeMusicScreen : GameScreen
    {

        /// <summary>
        /// Null in single-player; when set, IsActive and the lobby check in Update follow its
        /// state.
        /// </summary>
        private NetworkSession networkSession;

        private ContentManager content;
        private SpriteFont gameFont;

        private Vector2 playerPosition = new Vector2(100, 100);
        private Vector2 enemyPosition = new Vector2(100, 100);

        private Random random = new Random();

        /// <summary>
        /// Time into the current loop, shared by Update and PlayedPercent.
        /// </summary>
        public TimeSpan musicTimeSpan = TimeSpan.Zero;
        public TimeSpan lastMusicTimeSpan = TimeSpan.Zero;
        /// <summary>
        /// availableInstruments is filled by Initialize and indexed through SelectedIndex.
        /// activeInstruments holds the toggled-on names, without duplicates, in the order they were
        /// switched on.
        /// </summary>
        public List<string> availableInstruments = new List<string>();
        public List<string> activeInstruments = new List<string>();
        public Dictionary<string, Texture2D> textureInstruments = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Starts on the third entry, which every list Initialize builds has.
        /// </summary>
        private int selectedIndex = 2;
        private int levelNumber;

        #region Sounds

        AudioEngine audioEngine;
        WaveBank waveBank;
        public SoundBank soundBank;
        public VirtualOrchestra virtualOrchestra;
        AudioCategory defaultCategory;

        public int BPM;
        public int numMeasures;


        #endregion

        /// <summary>
        /// Constructs a new gameplay screen for a level mode.
        /// </summary>
        public MakeMusicScreen(int levelNumber, NetworkSession networkSession)
        {
            this.networkSession = networkSession;

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            this.levelNumber = levelNumber;
        }

        private void Initialize()
        {
            // The engine must exist before the wave and sound banks built from it; Update looks up
            // its loop cues by name in the sound bank.
            audioEngine = new AudioEngine(@"Content\Audio\RalviVel - Musical Rain.xgs");
            waveBank = new WaveBank(audioEngine, @"Content\Audio\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content\Audio\Sound Bank.xsb");

            defaultCategory = audioEngine.GetCategory("Default"); //Category setup
            // Only levels 1 to 5 are listed; any other number leaves BPM at zero, and the
            // loop-length division in Update needs a nonzero BPM. Each list ends with the level's
            // extra instrument, the one Level keeps apart as finalInstrument; level 5 here uses
            // the settings Level gives theme 6.
            if (levelNumber == 1)
            {
                BPM = 90;
                numMeasures = 8;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Drums");
                availableInstruments.Add("Glass");
                availableInstruments.Add("Piano");
                availableInstruments.Add("Final");
            }
            else if (levelNumber == 2)
            {
                BPM = 122;
                numMeasures = 16;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Drums");
                availableInstruments.Add("Sax");
                availableInstruments.Add("Synth");
                availableInstruments.Add("Frog");
                availableInstruments.Add("ET");
                availableInstruments.Add("Helicopter");
            }
            else if (levelNumber == 3)
            {
                BPM = 135;
                numMeasures = 16;

                availableInstruments.Add("Timbals");
                availableInstruments.Add("Bells");
                availableInstruments.Add("Violins");
                availableInstruments.Add("Cello");
                availableInstruments.Add("Contrabass");
                availableInstruments.Add("Clarinet");
            }
            else if (levelNumber == 4)
            {
                BPM = 89;
                numMeasures = 16;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Bongo");
                availableInstruments.Add("Clave");
                availableInstruments.Add("Congas");
                availableInstruments.Add("Maracas");
                availableInstruments.Add("Timbal");
                availableInstruments.Add("Trombon");
                availableInstruments.Add("Trumpet");
                availableInstruments.Add("Piano");
            }
            else if (levelNumber == 5)
            {
                BPM = 150;
                numMeasures = 8;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Drums");
                availableInstruments.Add("Guitar");
                availableInstruments.Add("EGuitar");
                availableInstruments.Add("Synth");
                availableInstruments.Add("Joker");
            }
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services);

            gameFont = content.Load<SpriteFont>("Content/gamefont");

            // Initialize must run before the texture loop because it fills availableInstruments.
            // Textures are keyed by instrument name from Content\Sprites, and Dictionary.Add
            // throws on a repeated name.
            Initialize();

            foreach (String instrument in availableInstruments)
            {
                textureInstruments.Add(instrument, content.Load<Texture2D>(@"Content\Sprites\" + instrument));
            }

            backgroundTexture = content.Load<Texture2D>("MakeMusic/background");
            backgroundMovingTexture = content.Load<Texture2D>("MakeMusic/movingbackground");
            logoTexture = content.Load<Texture2D>("Content/Loading/DokeeAndTheMusicalRain");
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // The banks are disposed before the engine they were created from; then Unload frees
            // everything loaded through this screen's content manager.
            soundBank.Dispose();
            waveBank.Dispose();
            audioEngine.Dispose();
            content.Unload();
        }

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // base.Update runs first so IsExiting and the transition state are current for the
            // checks below.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Only check in on the game if it is active.
            if (this.IsActive)
            {
                enemyPosition.X += (float)(random.NextDouble() - 0.5) * 10;
                enemyPosition.Y += (float)(random.NextDouble() - 0.5) * 10;

                enemyPosition = Vector2.Lerp(enemyPosition, new Vector2(200, 200), 0.05f);


                musicTimeSpan += gameTime.ElapsedGameTime;
                // One loop lasts 60000·numMeasures/BPM ms in integer maths: level 1 gives
                // 480000/90 = 5333 ms, and level 2 gives 960000/122 = 7868 ms. With the 50 ms
                // lead, level 1 fires once the clock passes 5283 ms, and a frame landing at 5290
                // plays the cues and leaves -43 ms. Cue names follow "<BPM>_<instrument>_Loop",
                // e.g. "90_Bass_Loop".
                if (musicTimeSpan.Add(TimeSpan.FromMilliseconds(StimatedPlayCueDelay())) > TimeSpan.FromMilliseconds(60000 * numMeasures / BPM))
                {
                    foreach (String instrument in activeInstruments)
                    {
                        soundBank.PlayCue(BPM.ToString() + "_" + instrument + "_Loop");
                    }

                    // Taking off one loop length keeps the lead and the overshoot, so no drift
                    // builds up over many loops.
                    lastMusicTimeSpan = musicTimeSpan;
                    musicTimeSpan -= TimeSpan.FromMilliseconds(60000 * numMeasures / BPM);
                }

                // The moving layer scrolls 1 px per 50 ms (20 px/s) and jumps back to 0 once past
                // half the viewport width, which is exactly one tile width, so the jump lines up
                // with the neighbouring tile.
                backgroundMovingTextureCoordinates.X += gameTime.ElapsedGameTime.Milliseconds / 50f;
                if (backgroundMovingTextureCoordinates.X > ScreenManager.GraphicsDevice.Viewport.Width / 2)
                {
                    backgroundMovingTextureCoordinates.X = 0;
                }
                // Brightness moves 0.5 per 50 ms (10 units a second), turning down above 250 and
                // up below 100. Starting from 0, it climbs into that band before the bouncing
                // begins.
                backgroundMovingfade += (backgroundMovingLightSpeed) * gameTime.ElapsedGameTime.Milliseconds / 50f;
                if (backgroundMovingfade > 250)
                {
                    backgroundMovingLightSpeed = -0.5f;
                }
                if (backgroundMovingfade < 100)
                {
                    backgroundMovingLightSpeed = 0.5f;
                }
            }
            // A network session back in the lobby state moves this screen to the lobby.
            if ((networkSession != null)
                && !IsExiting
                && (networkSession.SessionState == NetworkSessionState.Lobby))
            {
                // This check sits outside the IsActive block, so it runs even while another screen
                // covers this one; !IsExiting keeps it from firing again once this screen is
                // leaving.
                LoadingScreen.Load(ScreenManager, true,
                    new BackgroundScreen(),
                    new LobbyScreen(networkSession));
            }
        }
        public int SelectedIndex
        {
            get { return selectedIndex; }
            // Out-of-range values wrap to the far end rather than by modulo: with 5 instruments, 4
            // + 1 becomes 0 and 0 - 1 becomes 4.
            set
            {
                if (value >= availableInstruments.Count)
                {
                    selectedIndex = 0;
                }
                else if (value < 0)
                {
                    selectedIndex = availableInstruments.Count - 1;
                }
                else
                {
                    selectedIndex = value;
                }
            }
        }
        public string SelectedName
        {
            get
            {
                // Relies on the setter having kept selectedIndex inside the list.
                return availableInstruments[selectedIndex];
            }
        }
        /// <summary>
        /// Hides the base IsActive: in a network session the screen keeps updating, even under the
        /// pause menu, until it starts exiting.
        /// </summary>
        private bool IsActive
        {
            get
            {
                if (networkSession == null)
                    return base.IsActive;
                else
                    return !IsExiting;
            }
        }
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Pausing pushes the pause menu and skips the rest of this frame's input.
            if (input.PauseGame)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(networkSession));
                return;
            }

            if (input.IsNewKeyPress(Keys.Right) || input.IsNewButtonPress(Buttons.DPadRight) || input.IsNewButtonPress(Buttons.LeftThumbstickRight))
            {
                SelectedIndex += 1;
            }

            if (input.IsNewKeyPress(Keys.Left) || input.IsNewButtonPress(Buttons.DPadLeft) || input.IsNewButtonPress(Buttons.LeftThumbstickLeft))
            {
                SelectedIndex -= 1;
            }

            if (input.IsNewKeyPress(Keys.Enter) || input.IsNewKeyPress(Keys.Space) || input.IsNewButtonPress(Buttons.A) || input.IsNewButtonPress(Buttons.B) || input.IsNewButtonPress(Buttons.X) || input.IsNewButtonPress(Buttons.Y))
            {
                // Any confirm key or face button toggles the highlighted instrument. A re-added
                // instrument goes to the end of the list, which changes its place on the ring.
                if (activeInstruments.Contains(SelectedName))
                {
                    activeInstruments.Remove(SelectedName);
                }
                else
                {
                    activeInstruments.Add(SelectedName);
                }
            }



            // Otherwise move the player position.
            Vector2 movement = Vector2.Zero;

            for (int i = 0; i < InputState.MaxInputs; i++)
            {
                if (input.CurrentKeyboardStates[i].IsKeyDown(Keys.Left)) movement.X--;
                if (input.CurrentKeyboardStates[i].IsKeyDown(Keys.Right)) movement.X++;
                if (input.CurrentKeyboardStates[i].IsKeyDown(Keys.Up)) movement.Y--;
                if (input.CurrentKeyboardStates[i].IsKeyDown(Keys.Down)) movement.Y++;

                Vector2 thumbstick = input.CurrentGamePadStates[i].ThumbSticks.Left;

                movement.X += thumbstick.X;
                movement.Y -= thumbstick.Y;
            }

            if (movement.Length() > 1)
                movement.Normalize();

            playerPosition += movement * 2;
        }

        Texture2D backgroundTexture;
        Texture2D backgroundMovingTexture;
        Texture2D logoTexture;
        Vector2 backgroundMovingTextureCoordinates;
        float backgroundMovingfade;
        float backgroundMovingLightSpeed = 0.5f;

        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // This game has a blue background. Why? Because!
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target,
                                               Color.CornflowerBlue, 0, 0);


            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            var fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            var tile = new Rectangle(0, 0, viewport.Width / 2, viewport.Height);

            // Three half-width copies at X, X+W and X−W, with X between 0 and W, cover the whole
            // viewport; at 1280 wide with X = 300 they span -340 to 1580.
            tile.X = (int)backgroundMovingTextureCoordinates.X;
            spriteBatch.Draw(backgroundMovingTexture, tile, Color.White);
            tile.X += tile.Width;
            spriteBatch.Draw(backgroundMovingTexture, tile, Color.White);
            tile.X -= tile.Width * 2;
            spriteBatch.Draw(backgroundMovingTexture, tile, Color.White);
            // The static background is drawn on top, tinted grey by the fade value, so under alpha
            // blending the moving layer shows only where that texture is transparent.
            spriteBatch.Draw(backgroundTexture, fullscreen, new Color((byte)backgroundMovingfade, (byte)backgroundMovingfade, (byte)backgroundMovingfade));
            var alpha = TransitionAlpha;
            spriteBatch.Draw(logoTexture, new Vector2(100, 400), new Color(alpha, alpha, alpha));

            double totalSeconds = gameTime.TotalGameTime.TotalSeconds;
            // sin(6t) + 1 runs from 0 to 2, so the highlighted icon's scale pulses between 1 and
            // 1.1 about once a second (period 2π/6 ≈ 1.05 s).
            float pulsate = (float)Math.Sin(totalSeconds * 6) + 1;
            float scale = 1 + pulsate * 0.05f;
            // Draw the instrument menu
            Vector2 position = new Vector2(140, 100);
            foreach (String instrument in availableInstruments)
            {
                // Row icons are centred on their position, starting at x = 140; each step right
                // adds twice the current icon's width.
                if (instrument == SelectedName)
                {
                    spriteBatch.Draw(textureInstruments[instrument], position, null, Color.Yellow, 0, new Vector2(textureInstruments[instrument].Width / 2f, textureInstruments[instrument].Height / 2f), scale, SpriteEffects.None, 0);
                }
                else
                {
                    spriteBatch.Draw(textureInstruments[instrument], position, null, Color.White, 0, new Vector2(textureInstruments[instrument].Width / 2f, textureInstruments[instrument].Height / 2f), 1, SpriteEffects.None, 0);
                }
                position.X += textureInstruments[instrument].Width * 2;
            }

            // Draw the sequence of instruments
            float spaceBetweenInstruments = MathHelper.TwoPi / activeInstruments.Count;
            float startAngle = 0;
            // Each active instrument gets an equal share of a full turn, so the first sits one
            // share past angle 0 and the last at a full turn. Points lie on an ellipse of radii
            // 170 by 150 around (800, 380). Adding 2π·PlayedPercent turns the whole ring once per
            // loop, e.g. at 0.25 every icon has advanced 90°. These icons are placed by their
            // top-left corner, not centred like the row.
            foreach (String instrument in activeInstruments)
            {
                startAngle += spaceBetweenInstruments;
                position = new Vector2((float)Math.Cos(startAngle + (Math.PI * 2 * PlayedPercent())) * 170 + 800, (float)Math.Sin(startAngle + (Math.PI * 2 * PlayedPercent())) * 150 + 380);
                spriteBatch.Draw(textureInstruments[instrument], position, Color.White);
            }

            spriteBatch.End();

            // During a transition, the back buffer is faded by the remaining alpha, 255 minus
            // TransitionAlpha.
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        public float PlayedPercent()
        {
            // Fraction of the current loop played, just under 0 (the cue's lead) to about 1; uses
            // the same integer loop length as Update.
            return (float)(musicTimeSpan.TotalMilliseconds / (60000 * numMeasures / BPM));
        }

        /// <summary>
        /// Calculate the StimatedPlayCueDelay 
        /// </summary>
        private double StimatedPlayCueDelay()
        {
            // A fixed 50 ms lead, so cues are requested just before the loop boundary.
            return 50f;
        }
    }
}
