/*
 * Runs a music game level in which one or two dogs catch falling 3D instruments in time with the
 * music, plus the loading animation, fades, exit prompt and credits around it. LoadContent
 * prepares audio, the level and particle systems. gameState then advances as Draw and Update take
 * turns: Update loads the heavy assets while a worker thread redraws loading frames, and Draw
 * fades out and back in. In play, each new measure from virtualOrchestra settles catches and
 * respawns instruments and power-ups, while Draw moves, draws and tests the instruments every
 * frame. HandleGeneralInput captures the input states that Update forwards to the dogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;

using Xclna.Xna.Animation;
using Microsoft.Xna.Framework.Net;

namespace LanriTro
{
    /// <summary>
    /// A GameScreen that passes itself to the constructors of Level, Doggy, HUD, PowerUp,
    /// VirtualOrchestra and PostProcessingEffect, and keeps its gameplay state in public fields:
    /// audio, camera matrices, and the instrument and power-up collections.
    /// </summary>
    public class MusicalRainScreen : GameScreen
    {
        private NetworkSession networkSession;
        /// <summary>
        /// Hides the base property. Without a network session it defers to base.IsActive. In a
        /// session it ignores base.IsActive and is true whenever the screen is not exiting.
        /// </summary>
        bool IsActive
        {
            get { return (networkSession == null) ? base.IsActive : !IsExiting; }
        }

        /// <summary>
        /// Byte counter shared by every fade. FadingOut lowers it by three per frame, FadingIn by
        /// five, and Credits by one while also offsetting the credit text. Each of these states is
        /// entered with it set back to 255.
        /// </summary>
        private byte fade = 255; // used for transition fx
        public GraphicsDeviceManager graphics;
        public ContentManager content;

        // Audio objects for gameplay
        AudioEngine audioEngine;
        /// <summary>
        /// Created in Initialize from fixed XACT file paths and disposed in UnloadContent, banks
        /// before the engine.
        /// </summary>
        WaveBank waveBank;
        public SoundBank soundBank;
        public VirtualOrchestra virtualOrchestra;
        /// <summary>
        /// The "Default" category, whose volume Update lowers in quarter steps during the win
        /// countdown and sets back to full when the next level starts.
        /// </summary>
        AudioCategory defaultCategory;
        public SpriteBatch spriteBatch;
        /// <summary>
        /// cameraPosition is set from the aspect ratio at start and on full screen toggles, nudged
        /// by the D-pads and drifted during the win countdown; view and projection are rebuilt from
        /// it in every main-game Draw.
        /// </summary>
        public Vector3 cameraPosition;
        public float aspectRatio;
        public float fieldOfView;
        public Matrix view;
        public Matrix projection;

        // Doggy information
        private Doggy doggy01;
        private Doggy doggy02;
        /// <summary>
        /// Set at load if the second pad is connected, then recomputed on every HandleGeneralInput
        /// call. Gates the second dog's input, update, drawing, catches and power-ups, and also
        /// shortens the fall time of instruments.
        /// </summary>
        private bool playerTwoIsActive;
        /// <summary>
        /// Once the 2 key sets it, nothing here clears it, so player two stays active without a
        /// connected pad.
        /// </summary>
        private bool forcePlayerTwo = false;

        private HUD hud;

        // Input states, indexes, etcs.
        private KeyboardState keyState;
        /// <summary>
        /// Captured in HandleGeneralInput and read by Update when it forwards input to the dogs.
        /// </summary>
        private GamePadState gamePadState1;
        private GamePadState gamePadState2;
        /// <summary>
        /// Chosen by CalculateRecommendedPlayerIndexes at load and again on every input call.
        /// </summary>
        private PlayerIndex playerOneIndex;
        private PlayerIndex playerTwoIndex;

        // Full screen transition trigger and back button pressed
        private bool justWentFullScreen;
        /// <summary>
        /// Edge flags. justWentFullScreen stays set until Enter is released, so holding Alt+Enter
        /// toggles only once. justHitBack stays set until no back input is held.
        /// </summary>
        private bool justHitBack;

        // Game state type, available game states
        private enum GameState
        {
            /// <summary>
            /// Order of use: LoadContent sets Initializing (through Initialize) and then
            /// LoadingLightContent. Draw advances to LoadingHeavyContent, and Update loads and sets
            /// FadingOut. Draw then goes on to FadingIn and MainGame. ConfirmExit leads to Credits,
            /// which ends by exiting the game.
            /// </summary>
            Initializing,
            LoadingLightContent,
            LoadingHeavyContent,
            FadingOut,
            FadingIn,
            MainGame,
            ConfirmExit,
            Credits
        };

        private GameState gameState;

        private Texture2D backgroundTexture;
        private Texture2D loadingTexture;
        /// <summary>
        /// The five loading animation frames, all filled in LoadingScreenBG; loadingSequence
        /// indexes them modulo the array length.
        /// </summary>
        private Texture2D[] loadingTextures = new Texture2D[5];
        private Texture2D blankTexture;
        
        private Viewport viewport;
        private Rectangle fullscreen;

        // Used to draw the load animation while the content is loading
        private Thread backgroundThread;
        /// <summary>
        /// The worker thread keeps redrawing loading frames until this event is set; loadStartTime,
        /// the GameTime of the Update that started it, bases the worker's timings.
        /// </summary>
        private EventWaitHandle backgroundThreadExit;
        GameTime loadStartTime;

        // Counter for loading animations
        private int loadingSequence = 0;

        // Used to calculate FPS
        private float fps;

        // Lateral movement direction of the falling instruments
        int lateralSpeed;

        // Frame counters for FPS
        int framesPassed;
        /// <summary>
        /// ShowFPS averages over frameResetValue + 1 frames before it updates fps.
        /// </summary>
        float framesTimeElapsed;
        int frameResetValue = 60;

        // Game fonts
        public SpriteFont gameFont;

        public Level currentLevel;
        /// <summary>
        /// Level number passed to the constructor; Update increments it each time it builds the
        /// next Level.
        /// </summary>
        int levelNumber;
        
        // Available Instruments
        string[] allInstruments = new string[]
        {
            "Bass",
            "Drums",
            "ET",
            "Final",
            "Frog",
            "Glass",
            "Helicopter",
            "Piano",
            "Sax",
            "Synth",

            "Bells",
            "Violins",
            "Cello",
            "Contrabass",
            "Clarinet",

            "Timbals",
            "Bongo",
            "Clave",
            "Congas",
            "Maracas",
            "Timbal",
            "Trombon",
            "Trumpet",
            "Guitar",
            "EGuitar",

            "Joker"
        };

        // Instrument lists
        public List<string> activeInstruments = new List<string>();
        /// <summary>
        /// activeInstruments holds every instrument caught and still kept; caughtInstruments holds
        /// only those caught during the current measure. Each name is added at most once, and at
        /// each new measure the uncaught falling instruments are dropped from activeInstruments.
        /// </summary>
        public List<string> caughtInstruments = new List<string>();
        /// <summary>
        /// Positions of the falling instruments missed in the measure that just ended, filled and
        /// then cleared within the same new-measure step.
        /// </summary>
        public List<Vector3> failedInstruments = new List<Vector3>();

        # region Collections for falling instruments

        // The falling instruments, a collection
        // textures, and a collection of 3d models
        // for each instrument
        public Dictionary<string, FallingInstrument> fallingInstruments = new Dictionary<string, FallingInstrument>();
        /// <summary>
        /// Keyed by instrument name; LoadHeavyContent fills the texture and model for each name in
        /// allInstruments. Drawing indexes modelInstruments by a falling instrument's name, so any
        /// name a level supplies must be among them.
        /// </summary>
        public Dictionary<string, Texture2D> textureInstruments = new Dictionary<string, Texture2D>();
        public Dictionary<string, Model> modelInstruments = new Dictionary<string, Model>();

        #endregion

        # region Powerups variables
        
        // These two hold the available powerups and the details of
        // those which are currently active
        string[] allPowerUps = new string[]
        {
            "dogbone",
            "butterfly",
            "bat",
            "bluefish"
        };

        /// <summary>
        /// Names of power-ups a dog has collected in the current measure. HandlePowerUps uses it to
        /// avoid applying one twice and to drop collected ones from fallingPowerUps.
        /// </summary>
        public List<string> activePowerUps = new List<string>();

        // The falling powerups, a collection
        // textures, and a collection of 3d models
        // for each instrument
        public Dictionary<string, PowerUp> fallingPowerUps = new Dictionary<string, PowerUp>();
        /// <summary>
        /// Keyed by the names in allPowerUps; a queued name from the level is looked up here when
        /// its power-up starts falling.
        /// </summary>
        public Dictionary<string, Model> modelPowerUps = new Dictionary<string, Model>();

        #endregion

        // An instance of the random number generator
        public Random r = new Random();

        // Particle systems
        ParticleSystem explosionParticles;
        /// <summary>
        /// Created in Initialize, added to the game's Components there and removed in
        /// UnloadContent; Draw hands them each frame's view and projection.
        /// </summary>
        ParticleSystem explosionSmokeParticles;
        ParticleSystem musicalNoteParticleSystem;

        // Rendertargets
        public RenderTarget2D sceneRenderTarget;
        /// <summary>
        /// Disposed and set to null in UnloadContent when set.
        /// </summary>
        public RenderTarget2D normalDepthRenderTarget;

        // Post processing effects
        public int PostProcessingEffectSettingsIndex = 0;

        public PostProcessingEffect postProcessingEffect;

        /// <summary>
        /// Loaded in LoadHeavyContent; each bat and butterfly mesh part receives its own clone of
        /// it.
        /// </summary>
        public Effect skinFX;

        /// <summary>
        /// Set in LoadContent to the game's own collections so the particle systems can be added
        /// and removed.
        /// </summary>
        public GameComponentCollection Components;
        public GameServiceContainer Services;

        /// <summary>
        /// Only stores the level number and session and sets transition times. Graphics, content
        /// and audio are set up later in LoadContent, which reaches them through ScreenManager.
        /// </summary>
        public MusicalRainScreen(int levelNumber, NetworkSession networkSession)
        {
            this.networkSession = networkSession;

            // Allows the screen to be grayed out when a pop-up dialog appears on top of it
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            this.levelNumber = levelNumber;
        }

        /// <summary>
        /// Requires graphics, content and Components, which LoadContent sets first. Sets the
        /// full-screen preference, derives the aspect ratio, field of view and starting camera,
        /// opens the XACT audio, builds the first Level and registers the three particle systems.
        /// </summary>
        void Initialize()
        {
            gameState = GameState.Initializing;

            // Set full screen mode
            graphics.IsFullScreen = true;

            // Example: a 1280×720 preferred back buffer gives 1.78, which SuggestedCameraPosition
            // maps to the closer widescreen camera.
            aspectRatio = (float)graphics.PreferredBackBufferWidth / graphics.PreferredBackBufferHeight;
            // π/4 scaled by √(1280/853) ≈ 1.225 gives about 0.962 radians; ToggleFullScreen
            // recomputes the same value.
            fieldOfView = MathHelper.PiOver4 * (float)Math.Sqrt(1280.0 / 853.0);
            cameraPosition = SuggestedCameraPosition(aspectRatio);

            // Load default sound settings
            audioEngine = new AudioEngine("Content\\Audio\\RalviVel - Musical Rain.xgs");
            // The banks are built on the engine, so the engine must exist first; UnloadContent
            // disposes them in reverse order.
            waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Audio\\Sound Bank.xsb");
            virtualOrchestra = new VirtualOrchestra(this);
            defaultCategory = audioEngine.GetCategory("Default");
            
            // Create first level
            currentLevel = new Level(this, levelNumber);
            
            // Create the particle systems
            explosionParticles = new ExplosionParticleSystem(ScreenManager.Game, content);
            explosionSmokeParticles = new ExplosionSmokeParticleSystem(ScreenManager.Game, content);
			musicalNoteParticleSystem = new MusicalNoteParticleSystem(ScreenManager.Game, content);
			
			// Configure the particle systems order
			explosionSmokeParticles.DrawOrder = 200;
            // Lower DrawOrder draws first, so musical notes (100) go under smoke (200), which goes
            // under explosions (400).
            explosionParticles.DrawOrder = 400;
            musicalNoteParticleSystem.DrawOrder = 100;

            // Add the particle systems to the game Components collections
            Components.Add(explosionParticles);
            // Registered with the game so it updates and draws them; UnloadContent removes these
            // same three.
            Components.Add(explosionSmokeParticles);
            Components.Add(musicalNoteParticleSystem);
        }

        /// <summary>
        /// Runs on the update thread while the worker thread shows the loading animation. Loads the
        /// font, effect, every instrument sprite and model and the power-up models, rebuilds the
        /// bat and butterfly materials, then creates both dogs, picks pad indexes and builds the
        /// HUD. Dictionary.Add throws if a name is added twice, so a second run would fail on the
        /// first repeated name.
        /// </summary>
        void LoadHeavyContent()
        {
            blankTexture = content.Load<Texture2D>(@"Content/blank");
            gameFont = content.Load<SpriteFont>(@"Content/gamefont");

            // Load shaders and effects
            skinFX = content.Load<Effect>(@"Content/Models/skinFX");

            // Initialize Post processing Effect
            postProcessingEffect = new PostProcessingEffect(this);

            #region Load instrument models, textures

            foreach (string instrumentName in allInstruments)
            {
                // Asset paths are the folder plus the instrument name, so each entry of
                // allInstruments needs both a sprite and a model asset.
                textureInstruments.Add(instrumentName, content.Load<Texture2D>(@"Content\Sprites\" + instrumentName));
                modelInstruments.Add(instrumentName, content.Load<Model>(@"Content\Instruments\" + instrumentName));
            }

            #endregion

            #region Load powerup models, asign shader to them

            foreach (string power in allPowerUps)
            {
                // Each power-up name also maps to a model asset in the PowerUps folder.
                modelPowerUps.Add(power, content.Load<Model>(@"Content\PowerUps\" + power));

                // Cambiamos o no el shader para los objetos que se mueven 
                if (power == "bat" || power == "butterfly")
                {
                    foreach (ModelMesh mesh in modelPowerUps[power].Meshes)
                    {
                        foreach (ModelMeshPart mp in mesh.MeshParts)
                        {
                            // The cast requires these mesh parts to carry a BasicPaletteEffect.
                            // Its texture is copied into the clone along with the current view and
                            // projection, and the old effect is disposed once it has been
                            // replaced.
                            BasicPaletteEffect bpe = (BasicPaletteEffect)mp.Effect;

                            // A separate clone per mesh part, so parameters set on one part do not
                            // change the others.
                            Effect mpEfect = skinFX.Clone(graphics.GraphicsDevice);
                            mpEfect.Parameters["BasicTexture"].SetValue(bpe.Texture);
                            mpEfect.Parameters["View"].SetValue(view);
                            mpEfect.Parameters["Projection"].SetValue(projection);
                            mp.Effect = mpEfect;
                            bpe.Dispose();
                        }
                    }
                }
            }

            #endregion

            // Both dogs are created together here; UnloadContent checks only doggy01 before
            // cleaning up both.
            doggy01 = new Doggy(this, 1);
            doggy02 = new Doggy(this, 2);

            // Get controllers PlayerIndex
            CalculateRecommendedPlayerIndexes(ref playerOneIndex, ref playerTwoIndex);

            // Is player two connected?
            if (GamePad.GetState(playerTwoIndex).IsConnected)
            {
                // Only ever set to true at this point; HandleGeneralInput later recomputes it from
                // the pad and the 2 key.
                playerTwoIsActive = true;
            }
            
            hud = new HUD(this);
        }

        /// <summary>
        /// Order matters: graphics, content and Components must be set before Initialize uses them.
        /// LoadingLightContent is set only after Initialize, which first sets Initializing. The
        /// ContentManager is created once and reused if LoadContent runs again.
        /// </summary>
        public override void LoadContent()
        {
            // Get graphics
            graphics = ((LanriTroGame)ScreenManager.Game).graphics;

            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services);
            }

            // Get Game Component Collection
            Components = ScreenManager.Game.Components;
            Services = ScreenManager.Game.Services;
            
            TransitionPosition = 0;

            Initialize();

            // Advance to the LoadingLightContent state so the LoadingScreen can start drawing
            gameState = GameState.LoadingLightContent;

            // Spritebatch
            spriteBatch = ScreenManager.SpriteBatch;
            
            // Needs graphics and content from above to load the loading images and measure the
            // viewport.
            LoadingScreenBG();
        }

        // This loads the loading animation background
        void LoadingScreenBG()
        {
            backgroundTexture = content.Load<Texture2D>(@"Content/Loading/gradient");
            // All loading frames are loaded here, on the main thread, so the animation thread
            // never uses the content manager while the heavy content loads.
            for (int i = 0; i < loadingTextures.Length; i++)
                loadingTextures[i] = content.Load<Texture2D>(@"Content/Loading/background" + i.ToString());
            // Shows the frame matching loadingSequence, which starts at 0.
            loadingTexture = loadingTextures[loadingSequence];

            // Full screen
            viewport = graphics.GraphicsDevice.Viewport;
            // Sized once from the current viewport and used by the loading and fading draws.
            fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
        }

        /// <summary>
        /// Provides a suggested camera position based on the current aspect ratio given.
        /// Adapts to be able to show both characters on screen at all
        /// times.
        /// </summary>
        public Vector3 SuggestedCameraPosition(float aspectRatio)
        {
            // Four Thirds, higher zoom
            if (Math.Round(aspectRatio, 2) <= 1.4f)
            {
                // The ratio is rounded to two places before comparing: 4:3 gives 1.33 and takes Z
                // 230, while 16:9 and 853×480 both give 1.78 and take Z 175.
                return new Vector3(0, 80, 230);
            }
                // Widescreen, lower zoom
            else
            {
                return new Vector3(0, 80, 175);
            }
        }

        /// <summary>
        /// Disposes any render targets, then the banks and the engine. Removes the particle systems
        /// and the dogs' components from the game, and finally unloads every asset held by this
        /// screen's ContentManager. doggy01 is null if the heavy load never ran, which skips both
        /// dogs.
        /// </summary>
        public override void UnloadContent()
        {
            if (sceneRenderTarget != null) { sceneRenderTarget.Dispose(); sceneRenderTarget = null; }
            if (normalDepthRenderTarget != null) { normalDepthRenderTarget.Dispose(); normalDepthRenderTarget = null; }

            soundBank.Dispose();
            waveBank.Dispose();
            audioEngine.Dispose();

            // The particle systems and the dogs' animation components leave the game with the
            // screen.
            Components.Remove(explosionParticles);
            Components.Remove(explosionSmokeParticles);
            Components.Remove(musicalNoteParticleSystem);
            if (doggy01 != null) { doggy01.RemoveComponents(); doggy02.RemoveComponents(); }

            content.Unload();
        }

        /// <summary>
        /// A simple tool that finds out this players index numbers including recommended
        /// number for each player based on which device is plugged in
        /// </summary>
        private void CalculateRecommendedPlayerIndexes(ref PlayerIndex playerOneIndex, ref PlayerIndex playerTwoIndex)
        {
            // Defaults
            playerOneIndex = PlayerIndex.One;
            playerTwoIndex = PlayerIndex.Two;
            // Examples: pads on indexes 1 and 3 give Two and Four. A single pad on index 1 gives
            // Two for player one, nothing for player two, and Three below. No pads leave the
            // defaults One and Two.
            int startPlayerTwo = 0;

            // Find initial index for player one
            for (int i = 0; i < InputState.MaxInputs; i++)
            {
                GamePadState gpState = GamePad.GetState((PlayerIndex)i);
                if (gpState.IsConnected)
                {
                    // Player two's search starts just after player one's pad.
                    startPlayerTwo = i;
                    playerOneIndex = (PlayerIndex)i;
                    break;
                }
            }

            // Find recommended index for player two
            for (int i = startPlayerTwo + 1; i < InputState.MaxInputs; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsConnected)
                {
                    playerTwoIndex = (PlayerIndex)i;
                    break;
                }
            }

            // If they haven't go their seperate indexes assign it a vitual index
            if (playerOneIndex == playerTwoIndex)
            {
                // Equal only when player one landed on Two and no later pad was found, because the
                // second search starts after player one's index; player two then gets Three.
                playerTwoIndex = PlayerIndex.Three;
            }
        }

        /// <summary>
        /// While IsActive, runs the gameplay step in MainGame and FadingIn, or the heavy load in
        /// LoadingHeavyContent. The network lobby check at the end runs even when the screen is not
        /// active.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                if ((gameState == GameState.MainGame || gameState == GameState.FadingIn))
                {
                    // Check for a win condition
                    if (currentLevel.availableInstruments.Count < this.activeInstruments.Count && !currentLevel.hasWon)
                    {
                        // Win when more instruments are active than the level makes available.
                        // countdown 4 allows four more measures: volume falls to 3/4, 2/4 and 1/4,
                        // and on the fourth the next level loads at full volume.
                        currentLevel.hasWon = true;
                        currentLevel.countdown = 4;

                        doggy01.Dance();
                        if(playerTwoIsActive) doggy02.Dance();
                    }

                    // These input states are the ones captured by the last HandleGeneralInput
                    // call.
                    doggy01.HandleInput(gamePadState1, keyState);

                    if (playerTwoIsActive)
                    {
                        doggy02.HandleInput(gamePadState2, keyState);
                    }

                    virtualOrchestra.Update(gameTime);

                    // Runs once per measure, when the orchestra reports a new one; both branches
                    // end by asking the orchestra to play the next measure.
                    if (virtualOrchestra.isNewMeasure)
                    {
                        // Did we win already?
                        if (currentLevel.hasWon)
                        {
                            if (--currentLevel.countdown == 0)
                            {
                                #region Load new level, back to normal playing

                                // In trial mode a BuyScreen is added on top, but the level still
                                // advances below it.
                                if (Guide.IsTrialMode)
                                {
                                    ScreenManager.AddScreen(new BuyScreen());
                                }

                                // The next Level is built from the current level's number plus
                                // one, and the state returns to FadingIn with a full black fade.
                                currentLevel = new Level(this, currentLevel.levelNumber + 1);
                                levelNumber++;

                                defaultCategory.SetVolume(1f);
                                gameState = GameState.FadingIn;
                                fade = 255;

                                #endregion
                            }
                            else
                            {
                                defaultCategory.SetVolume(currentLevel.countdown / 4f);
                            }

                            virtualOrchestra.PlayNextMeasure();
                        }
                        else
                        {
                            #region Remove uncaught instruments from activeInstruments collection

                            // Instruments still falling at the end of the measure and not caught
                            // are lost: they are removed from activeInstruments and their
                            // positions recorded.
                            foreach (string instrumentName in fallingInstruments.Keys)
                            {
                                if (!caughtInstruments.Contains(instrumentName))
                                {
                                    if (activeInstruments.Contains(instrumentName)) activeInstruments.Remove(instrumentName);
                                    failedInstruments.Add(fallingInstruments[instrumentName].position3D);
                                }
                            }

                            #endregion

                            #region Remove all powerups, record falls, and add powerup if new combination starts

                            // Power-ups last at most one measure. A new one falls only when
                            // something was caught this measure, the level is not won and the
                            // active count is 3, 5 or 7; it takes the next name from the level's
                            // queue.
                            fallingPowerUps.Clear();
                            activePowerUps.Clear();

                            if (caughtInstruments.Count > 0 && !currentLevel.hasWon)
                            {
                                if (activeInstruments.Count == 3 || activeInstruments.Count == 5 || activeInstruments.Count == 7)
                                {
                                    if (currentLevel.availablePowerUps.Count > 0)
                                    {
                                        string newName = currentLevel.availablePowerUps.Dequeue();
                                        fallingPowerUps.Add(newName, new PowerUp(newName, modelPowerUps[newName], this));
                                    }
                                }
                            }

                            #endregion

                            // Clear previous instruments
                            fallingInstruments.Clear();

                            // Add new instrument
                            AddNewFallingInstrument(currentLevel.maxFallingInstruments);

                            // Start new measure
                            virtualOrchestra.PlayNextMeasure();

                            // Clear lists
                            caughtInstruments.Clear();
                            // The catch lists are cleared last because the loss and power-up
                            // checks above must first read this measure's catches.
                            failedInstruments.Clear();
                        }
                    }

                    // The dogs update after input and measure handling; power-ups are then moved
                    // and tested against the dogs.
                    doggy01.Update(gameTime);
                    if (playerTwoIsActive) doggy02.Update(gameTime);

                    HandlePowerUps(gameTime);
                }
                else if (gameState == GameState.LoadingHeavyContent)
                {
                    // Load rest of content in a background thread while displaying
                    // a load animation
                    backgroundThread = new Thread(BackgroundWorkerThread);
                    // The worker draws while LoadHeavyContent blocks this thread; loadStartTime
                    // anchors the worker's GameTime values.
                    backgroundThreadExit = new ManualResetEvent(false);
                    if (backgroundThread != null)
                    {
                        loadStartTime = gameTime;
                        backgroundThread.Start();
                    }

                    // Synchronous: this Update does not return until every heavy asset is loaded.
                    LoadHeavyContent();

                    // The state and fade are set before the worker is signalled, so any frame the
                    // worker draws from here on uses the FadingOut branch.
                    gameState = GameState.FadingOut;
                    fade = 255;

                    // If we had a background thread for load animation, cancel it
                    if (backgroundThread != null)
                    {
                        // Join waits for the worker, which may be inside its one-second sleep, so
                        // this can block for up to about another second.
                        backgroundThreadExit.Set();
                        backgroundThread.Join();
                    }
                }
            }

            //
            // In a network session, return to the lobby when the session is back in the lobby state.
            //
            if (networkSession != null)
            {
                // Only fires once the session itself is back in the lobby; LoadingScreen then
                // loads the background and lobby screens.
                if (!IsExiting && networkSession.SessionState == NetworkSessionState.Lobby)
                {
                    LoadingScreen.Load(ScreenManager, true, new GameScreen[] { new BackgroundScreen(), new LobbyScreen(networkSession) });
                }
            }
        }

        /// <summary>
        /// Loop: wait up to 33 ms for the exit signal, and on each timeout draw one loading frame.
        /// Each draw also sleeps for a second, so frames advance about once per second.
        /// </summary>
        private void BackgroundWorkerThread()
        {
            long lastTime = Stopwatch.GetTimestamp();

            // Wait for 33ms for exit signal
            while (!backgroundThreadExit.WaitOne(33, false))
            {
                GameTime gameTime = GetGameTime(ref lastTime);
                DrawLoadAnimation(gameTime);
            }
        }

        /// <summary>
        /// Helper for generating the GameTime structure used by the current frame.
        /// Takes a reference to the last time the info was calculated, and updates that
        /// reference for the next frame.
        /// </summary>
        GameTime GetGameTime(ref long lastTime)
        {
            long now = Stopwatch.GetTimestamp();
            long elapsedTicks = now - lastTime;
            lastTime = now;

            // Converts Stopwatch ticks to TimeSpan ticks. With a 3,000,000 Hz Stopwatch, 99,000
            // elapsed ticks become 99,000 × 10,000,000 / 3,000,000 = 330,000 TimeSpan ticks, which
            // is 33 ms.
            TimeSpan elapsedTime = TimeSpan.FromTicks(elapsedTicks * TimeSpan.TicksPerSecond / Stopwatch.Frequency);

            // The totals are loadStartTime's totals plus only this interval, not a running sum.
            return new GameTime(loadStartTime.TotalRealTime + elapsedTime, elapsedTime, loadStartTime.TotalGameTime + elapsedTime, elapsedTime);
        }

        /// <summary>
        /// Draws through the normal Draw, which in LoadingHeavyContent shows the background and the
        /// current frame. It then presents, waits a second and advances loadingSequence through 0,
        /// 1, 2, 3, 4 and back to 0.
        /// </summary>
        private void DrawLoadAnimation(GameTime gameTime)
        {
            // This runs on the worker thread. Any exception from drawing is swallowed so the load
            // can continue.
            if (graphics.GraphicsDevice == null || graphics.GraphicsDevice.IsDisposed)
                return;
            try
            {
                Draw(gameTime);
                graphics.GraphicsDevice.Present();

                // Just to see the animation, really not that necessary
                Thread.Sleep(1000);

                loadingSequence = (loadingSequence + 1) % loadingTextures.Length;
                
                loadingTexture = loadingTextures[loadingSequence];
            }
            catch
            {
            }
        }

        private void AddNewFallingInstrument()
        {
            AddNewFallingInstrument(1);
        }

        /// <summary>
        /// Fills fallingInstruments, which Update clears just before calling. Once every available
        /// instrument is active, only the final instrument drops. Otherwise up to max random picks
        /// are tried, and picks already falling are skipped, so fewer than max may drop.
        /// </summary>
        private void AddNewFallingInstrument(int max)
        {
            #region Final instrument seciton

            if (currentLevel.availableInstruments.Count == activeInstruments.Count)
            {
                FallingInstrument newInstrumentInstance = new FallingInstrument(currentLevel.finalInstrument);

                // r.Next(320) returns 0 to 319, so X lands between -159 and 160.
                newInstrumentInstance.X = 160 - r.Next(320);
                newInstrumentInstance.Y = 0;

                fallingInstruments.Add(currentLevel.finalInstrument, newInstrumentInstance);

                return;
            }

            #endregion

            for (int i = 0; i < max; i++)
            {
                // Select a random instrument, if it is the last dropped instrument...
                int nextRandom = r.Next(currentLevel.availableInstruments.Count);

                // A pick equal to the last dropped name is swapped for the first available
                // instrument that is not yet active; if none is found, the pick stands.
                if (currentLevel.availableInstruments[nextRandom].Equals(lastRandomIntrument))
                {
                    // ... override it with the first available new instrument
                    for (int j = 0; j < currentLevel.availableInstruments.Count; j++)
                    {
                        if (!activeInstruments.Contains(currentLevel.availableInstruments[j]))
                        {
                            nextRandom = j;
                            break;
                        }
                    }
                }
                
                if (!fallingInstruments.ContainsKey(currentLevel.availableInstruments[nextRandom]))
                {
                    FallingInstrument newInstrumentInstance = new FallingInstrument(currentLevel.availableInstruments[nextRandom]);

                    newInstrumentInstance.X = 160 - r.Next(320);

                    foreach (FallingInstrument fi in fallingInstruments.Values)
                    {
                        // While the two spheres intersect, moves the new instrument right and the
                        // existing one left by 5 units each, 10 apart per step.
                        while (newInstrumentInstance.boundingSphere.Intersects(fi.boundingSphere))
                        {
                            newInstrumentInstance.X += 5;
                            fi.X -= 5;
                        }
                    }

                    newInstrumentInstance.Y = 0;

                    fallingInstruments.Add(newInstrumentInstance.instrumentName, newInstrumentInstance);
                    // Recorded for the repeat check on the next pick, including picks in later
                    // measures.
                    lastRandomIntrument = newInstrumentInstance.instrumentName;
                }
            }
        }

        /// <summary>
        /// Name of the most recently added non-final falling instrument; null until the first one.
        /// </summary>
        private string lastRandomIntrument;

        /// <summary>
        /// Moves each falling power-up by the measure's played fraction and tests it against each
        /// dog. Player one is checked first, so if both dogs touch a power-up in the same frame
        /// only player one receives it. Collected names are removed after the loop, because a
        /// Dictionary cannot change while it is being enumerated.
        /// </summary>
        private void HandlePowerUps(GameTime gameTime)
        {
            // Update physics and handle collisions
            foreach (PowerUp pu in fallingPowerUps.Values)
            {
                // Pass the measure time and current music time
                pu.Update(gameTime, virtualOrchestra.PlayedPercent);

                // Collided with player
                if (pu.boundingSphere.Intersects(doggy01.boundingBox) && !activePowerUps.Contains(pu.powerUpName))
                {
                    // Add to active power ups
                    activePowerUps.Add(pu.powerUpName);

                    // Big explosion at item
                    for (int i = 0; i < 20; i++)
                    {
                        // Twenty explosion particles, 7 units above the item, moving with the
                        // dog's velocity.
                        explosionParticles.AddParticle(pu.position3D + new Vector3(0, 7, 0), doggy01.velocity3D);
                    }

                    // The cue plays for every power-up, but of the names in allPowerUps only
                    // dogbone, butterfly and bat change the dog below.
                    soundBank.PlayCue("Abduction");

                    // Handle particular effects
                    if (pu.powerUpName == "dogbone") doggy01.Grow();
                    else if (pu.powerUpName == "butterfly") doggy01.Fly();
                    else if (pu.powerUpName == "bat") doggy01.Turbo();
                }

                // Collided with player two
                if (playerTwoIsActive && pu.boundingSphere.Intersects(doggy02.boundingBox) && !activePowerUps.Contains(pu.powerUpName))
                {
                    // Add to active power ups
                    activePowerUps.Add(pu.powerUpName);

                    // Big explosion at item
                    for (int i = 0; i < 20; i++)
                    {
                        explosionParticles.AddParticle(pu.position3D + new Vector3(0, 7, 0), doggy02.velocity3D);
                    }

                    soundBank.PlayCue("Abduction");

                    // Handle particular effects
                    if (pu.powerUpName == "dogbone") doggy02.Grow();
                    else if (pu.powerUpName == "butterfly") doggy02.Fly();
                    else if (pu.powerUpName == "bat") doggy02.Turbo();
                }
            }

            // Had previous once but now expired powerups
            foreach (string oldPowerUp in activePowerUps)
            {
                // activePowerUps lasts until the next measure clears it, so after the first pass
                // this finds nothing left to remove.
                if (fallingPowerUps.ContainsKey(oldPowerUp))
                {
                    fallingPowerUps.Remove(oldPowerUp);
                }
            }
        }

        /// <summary>
        /// Allows the game to respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // A null InputState is rejected. Pausing opens a PauseMenuScreen carrying the session;
            // otherwise general input runs.
            if (input == null)
                throw new ArgumentNullException("input");

            if (input.PauseGame)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(networkSession));
            }
            else
            {
                HandleGeneralInput();
            }
        }

        /// <summary>
        /// Re-picks pad indexes on every call, so plugging or unplugging pads mid-game changes
        /// which pads drive the dogs and whether player two plays. Then refreshes the input states.
        /// In MainGame it handles Alt+Enter, D-pad camera moves and the level-adjust keys; in
        /// ConfirmExit it handles the confirm keys.
        /// </summary>
        private void HandleGeneralInput()
        {
            CalculateRecommendedPlayerIndexes(ref playerOneIndex, ref playerTwoIndex);

            // Is player two connected?
            GamePadState gpTwo = GamePad.GetState(playerTwoIndex);
            if (gpTwo.IsConnected || forcePlayerTwo)
            {
                playerTwoIsActive = true;
            }
            else
            {
                playerTwoIsActive = false;
            }

            // Test it is player two
            if (keyState.IsKeyDown(Keys.D2))
            {
                // keyState still holds the previous call's keyboard here, since it is refreshed
                // only below.
                forcePlayerTwo = true;
            }

            // Save for other functions use
            keyState = Keyboard.GetState();
            gamePadState1 = GamePad.GetState(playerOneIndex);
            gamePadState2 = GamePad.GetState(playerTwoIndex);

            // Back button pressed in gameplay, ignore
            if (gamePadState1.Buttons.Back == ButtonState.Pressed
                || gamePadState2.Buttons.Back == ButtonState.Pressed
                || keyState.IsKeyDown(Keys.Escape))
            {

            }
            else
            {
                // Clears the flag once no back input is held, so the next press counts as new.
                justHitBack = false;
            }

            if (gameState.Equals(GameState.MainGame))
            {
                if (gamePadState1.Buttons.Back == ButtonState.Pressed
                    || gamePadState2.Buttons.Back == ButtonState.Pressed
                    || keyState.IsKeyDown(Keys.Escape))
                {
                    if (!justHitBack)
                    {
                        justHitBack = true;
                    }
                }

                // FullScreen toggling
                if (keyState.IsKeyDown(Keys.RightAlt) || keyState.IsKeyDown(Keys.LeftAlt))
                {
                    // Alt plus Enter toggles once per Enter press; the flag clears when Enter is
                    // released.
                    if (keyState.IsKeyDown(Keys.Enter) && !justWentFullScreen)
                    {
                        ToggleFullScreen();

                        // Toggle flag
                        justWentFullScreen = true;
                    }
                }

                if (keyState.IsKeyUp(Keys.Enter))
                {
                    justWentFullScreen = false;
                }

                // Move camera
                if (GamePad.GetState(playerOneIndex).DPad.Down == ButtonState.Pressed
                    && cameraPosition.Z < 300)
                {
                    // Each pad's D-pad moves the camera one unit per call, keeping Z roughly
                    // within 150 to 300 and X within -100 to 100. Both pads pressing the same way
                    // move it two units.
                    cameraPosition.Z += 1;
                }
                if (GamePad.GetState(playerOneIndex).DPad.Up == ButtonState.Pressed
                    && cameraPosition.Z > 150)
                {
                    cameraPosition.Z -= 1;
                }
                if (GamePad.GetState(playerOneIndex).DPad.Left == ButtonState.Pressed
                    && cameraPosition.X > -100)
                {
                    cameraPosition.X -= 1;
                }
                if (GamePad.GetState(playerOneIndex).DPad.Right == ButtonState.Pressed
                    && cameraPosition.X < 100)
                {
                    cameraPosition.X += 1;
                }

                if (GamePad.GetState(playerTwoIndex).DPad.Down == ButtonState.Pressed
                    && cameraPosition.Z < 300)
                {
                    cameraPosition.Z += 1;
                }
                if (GamePad.GetState(playerTwoIndex).DPad.Up == ButtonState.Pressed
                    && cameraPosition.Z > 150)
                {
                    cameraPosition.Z -= 1;
                }
                if (GamePad.GetState(playerTwoIndex).DPad.Left == ButtonState.Pressed
                    && cameraPosition.X > -100)
                {
                    cameraPosition.X -= 1;
                }
                if (GamePad.GetState(playerTwoIndex).DPad.Right == ButtonState.Pressed
                    && cameraPosition.X < 100)
                {
                    cameraPosition.X += 1;
                }

                // Adjust Level
                if (keyState.IsKeyDown(Keys.H))
                {
                    // Keyboard nudges to the level model's position and rotation, by one unit or
                    // 0.001 per call while the key is held.
                    currentLevel.position3D.Z += 1;
                }
                if (keyState.IsKeyDown(Keys.Y))
                {
                    currentLevel.position3D.Z -= 1;
                }
                if (keyState.IsKeyDown(Keys.G))
                {
                    currentLevel.position3D.X -= 1;
                }
                if (keyState.IsKeyDown(Keys.J))
                {
                    currentLevel.position3D.X += 1;
                }
                if (keyState.IsKeyDown(Keys.N))
                {
                    currentLevel.modelRotation += 0.001f;
                }
            }
            else if (gameState.Equals(GameState.ConfirmExit))
            {
                // Overide exit
                if (gamePadState1.Buttons.Back == ButtonState.Pressed
                    || gamePadState2.Buttons.Back == ButtonState.Pressed
                    || keyState.IsKeyDown(Keys.Escape))
                {
                    // Only a fresh back press resumes play, and the return skips the confirm check
                    // in the same call.
                    if (!justHitBack)
                    {
                        gameState = GameState.MainGame;
                        justHitBack = true;
                        return;
                    }
                }

                // Confirm exit
                if (gamePadState1.Buttons.A == ButtonState.Pressed
                    || gamePadState2.Buttons.A == ButtonState.Pressed
                    || keyState.IsKeyDown(Keys.Enter))
                {
                    // Entering Credits with fade 255 puts the credit text 255 pixels lower, from
                    // where Draw scrolls it up.
                    gameState = GameState.Credits;
                    fade = 255;
                }
            }
        }

        /// <summary>
        /// Picks the new back buffer size from the current mode: leaving full screen uses 853×480,
        /// entering it uses the desktop display mode. The aspect ratio and camera are recomputed
        /// before the switch, which resets any D-pad camera changes, and viewport is read again
        /// after it.
        /// </summary>
        private void ToggleFullScreen()
        {
            PresentationParameters presParams = graphics.GraphicsDevice.PresentationParameters;
            if (presParams.IsFullScreen)
            {
                graphics.PreferredBackBufferWidth = 853;
                graphics.PreferredBackBufferHeight = 480;
            }
            else
            {
                // First obtain adapter object associated with the display device;
                GraphicsAdapter adapter = graphics.GraphicsDevice.CreationParameters.Adapter;

                // Set the preferred back buffer height to the same height as the desktop;
                graphics.PreferredBackBufferWidth = adapter.CurrentDisplayMode.Width;
                graphics.PreferredBackBufferHeight = adapter.CurrentDisplayMode.Height;
            }

            // ...recalculate the aspect ratio so that AR_VALUE is accurate
            aspectRatio = (float)graphics.PreferredBackBufferWidth / graphics.PreferredBackBufferHeight;

            fieldOfView = MathHelper.PiOver4 * (float)Math.Sqrt(1280.0 / 853.0);
            cameraPosition = SuggestedCameraPosition(aspectRatio);

            graphics.ToggleFullScreen();
            viewport = graphics.GraphicsDevice.Viewport;
        }

        /// <summary>
        /// Draws the screen according to the current game state.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // MainGame and FadingIn draw the full scene. FadingIn also lays a black overlay whose
            // alpha falls by 5 per frame, from 255 to 0 in 51 frames, then switches to MainGame.
            if (gameState == GameState.MainGame || gameState == GameState.FadingIn)
            {
                #region Draw level and instruments

                // Clean window
                graphics.GraphicsDevice.Clear(Color.CornflowerBlue);

                // Called before the level and again after it, so the instruments draw with the
                // states RenderState3D sets even if the level's drawing changed them.
                RenderState3D();

                if (currentLevel.hasWon && currentLevel.countdown < 4)
                {
                    // From the second win measure on, the camera drifts back 0.35, up 0.1 and left
                    // 0.1 per frame, and looks at the higher of dog one's height and its own.
                    cameraPosition.Z += 0.35f;
                    cameraPosition.Y += 0.1f;
                    cameraPosition.X -= 0.1f;

                    view = Matrix.CreateLookAt(cameraPosition, new Vector3(cameraPosition.X, Math.Max(doggy01.position3D.Y, cameraPosition.Y), 0), Vector3.Up);
                }
                else
                    view = Matrix.CreateLookAt(cameraPosition, new Vector3(cameraPosition.X, cameraPosition.Y, 0), Vector3.Up);

                // Near plane 1 and far plane 60000, rebuilt each frame from the current
                // fieldOfView and aspectRatio.
                projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, 1.0f, 60000.0f);

                currentLevel.Draw(gameTime);

                RenderState3D();

                FallingInstruments_3D(gameTime);

                doggy01.Draw(gameTime);
                if (playerTwoIsActive) doggy02.Draw(gameTime);

                // xna fx particles
                explosionParticles.SetCamera(view, projection);
                // Hands each particle system this frame's camera matrices.
                explosionSmokeParticles.SetCamera(view, projection);
                musicalNoteParticleSystem.SetCamera(view, projection);

                #endregion

                #region Draw HUD and effects

                // Immediate sort mode draws sprites in call order, so the fade overlay goes over
                // the HUD.
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

                hud.Draw();

                // Transition effect for starting and ending parts
                if (gameState == GameState.FadingIn)
                {
                    // fade is a byte, so the <= test is true only at 0; 255 is a multiple of 5, so
                    // the count lands on 0 exactly.
                    if (fade <= 0) gameState = GameState.MainGame;
                    else
                    {
                        spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(0, 0, 0, fade));
                        fade -= 5;
                    }
                }

                // Powerups not in the event of a fall
                foreach (PowerUp pu in fallingPowerUps.Values) pu.Draw(gameTime);

                spriteBatch.End();

                #endregion
            }
            else if (gameState == GameState.LoadingLightContent)
            {
                // LoadingLightContent is only set in LoadContent; switching here means at least
                // one Draw happens before Update starts the heavy load.
                gameState = GameState.LoadingHeavyContent;
            }
            else if (gameState == GameState.LoadingHeavyContent)
            {
                // Animated background load
                graphics.GraphicsDevice.Clear(Color.Black);

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                // fade tints both layers, and it stays at 255 throughout loading, so they draw
                // untinted.
                spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));
                spriteBatch.Draw(loadingTexture, fullscreen, new Color(fade, fade, fade));

                spriteBatch.End();
            }
            else if (gameState == GameState.FadingOut)
            {
                // Each frame takes three decrements from fade inside the Color constructor, so 255
                // reaches 0 after 85 frames; the background darkens to black, then FadingIn
                // begins.
                if (fade <= 0)
                {
                    graphics.GraphicsDevice.Clear(Color.Black);

                    gameState = GameState.FadingIn;
                    fade = 255;
                }
                else
                {
                    spriteBatch.Begin(SpriteBlendMode.None);
                    spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade--, fade--, fade--));
                    spriteBatch.End();
                }
            }
            else if (gameState == GameState.ConfirmExit)
            {
                // Draws only the level, dims it with a black overlay of alpha 160 and shows the
                // two choices that HandleGeneralInput acts on.
                graphics.GraphicsDevice.Clear(Color.CornflowerBlue);

                // Draw black screen before
                RenderState3D();
                currentLevel.Draw(gameTime);

                // Draw black sprite on top
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(0, 0, 0, 160));

                spriteBatch.DrawString(gameFont, "Press (A) or Enter to Exit", new Vector2(40, viewport.Height / 2 - 80), Color.LightBlue);
                spriteBatch.DrawString(gameFont, "Press Back or ESC again to resume game", new Vector2(40, viewport.Height / 2), Color.LightBlue);

                spriteBatch.End();
            }
            else if (gameState == GameState.Credits)
            {
                // Clean
                graphics.GraphicsDevice.Clear(Color.Black);

                // Draw background
                spriteBatch.Begin(SpriteBlendMode.Additive);

                // Draw Credits
                spriteBatch.DrawString(gameFont, "Game Design and XNA Programming", new Vector2(50, 0 + fade), Color.White);
                spriteBatch.DrawString(gameFont, "Pat Jordan", new Vector2(50, 30 + fade), Color.DodgerBlue);

                spriteBatch.DrawString(gameFont, "Music and XACT Audio Design", new Vector2(50, 80 + fade), Color.White);
                spriteBatch.DrawString(gameFont, "Pat Jordan", new Vector2(50, 110 + fade), Color.DodgerBlue);

                spriteBatch.DrawString(gameFont, "Beta Testers (Age)", new Vector2(50, 160 + fade), Color.White);
                spriteBatch.DrawString(gameFont, "Sam Jordan (1)", new Vector2(50, 190 + fade), Color.DodgerBlue);
                spriteBatch.DrawString(gameFont, "Lena Jordan (2)", new Vector2(50, 220 + fade), Color.DodgerBlue);
                spriteBatch.DrawString(gameFont, "Max and Mia Fenwick twins (3)", new Vector2(50, 250 + fade), Color.DodgerBlue);
                spriteBatch.DrawString(gameFont, "Oscar Jordan (4)", new Vector2(50, 280 + fade), Color.DodgerBlue);
                spriteBatch.DrawString(gameFont, "Leo Hartley (6)", new Vector2(50, 310 + fade), Color.DodgerBlue);
                spriteBatch.DrawString(gameFont, "Ben Hartley (8)", new Vector2(50, 340 + fade), Color.DodgerBlue);

                spriteBatch.DrawString(gameFont, "Vocals on Level 1", new Vector2(50, 390 + fade), Color.White);
                spriteBatch.DrawString(gameFont, "Nora Whitfield", new Vector2(50, 420 + fade), Color.DodgerBlue);

                // Each line's Y is its base offset plus fade, so the block scrolls up one pixel
                // per frame. The post-decrement below exits once fade was already 0, after 256
                // frames.
                spriteBatch.End();

                // End credit roll
                if (fade-- == 0) ScreenManager.Game.Exit();
            }

            // If the game is transitioning on or off, draw the fade
            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// State on return: counter-clockwise culling, depth buffer on, alpha blending and alpha
        /// testing off, and linear filtering with wrap addressing on sampler 0, with bias 0 and
        /// MaxMipLevel 0. The blend, alpha-test and clamp values set first are replaced later in
        /// the same call.
        /// </summary>
        public void RenderState3D()
        {
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            graphics.GraphicsDevice.RenderState.DepthBufferEnable = false;
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            graphics.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
            graphics.GraphicsDevice.RenderState.AlphaTestEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
            graphics.GraphicsDevice.RenderState.ReferenceAlpha = 0;

            graphics.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Clamp;
            graphics.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Clamp;
            graphics.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[0].MipFilter = TextureFilter.Linear;
            graphics.GraphicsDevice.SamplerStates[0].MipMapLevelOfDetailBias = 0.0f;
            graphics.GraphicsDevice.SamplerStates[0].MaxMipLevel = 0;

            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;

            graphics.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            graphics.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
        }

        /// <summary>
        /// Counts frames and real milliseconds, and recomputes fps once more than frameResetValue
        /// frames have passed: 61 frames in 1016.7 ms give 61 × 1000 / 1016.7 ≈ 60. It then prints
        /// debug values for dog one, the orchestra and the level.
        /// </summary>
        private void ShowFPS(SpriteBatch spriteBatch, GameTime gameTime)
        {
            framesPassed++;
            framesTimeElapsed += (float)gameTime.ElapsedRealTime.TotalMilliseconds;
            if (framesPassed > frameResetValue)
            {
                fps = (framesPassed * 1000.0f) / framesTimeElapsed;
                framesPassed = 0;
                framesTimeElapsed = 0.0f;
            }
            spriteBatch.DrawString(gameFont, "FPS: " + fps.ToString("N"), new Vector2(20, 20), Color.Black);
            spriteBatch.DrawString(gameFont, "Last Time Span: " + virtualOrchestra.lastMusicTimeSpan.TotalMilliseconds.ToString("N"), new Vector2(20, 60), Color.Black);
            spriteBatch.DrawString(gameFont, "Doggy01 Position: " + doggy01.position3D.ToString(), new Vector2(20, 100), Color.Black);
            spriteBatch.DrawString(gameFont, "Doggy01 Velocity: " + doggy01.velocity3D.ToString(), new Vector2(20, 140), Color.Black);
            spriteBatch.DrawString(gameFont, "Doggy01 InputState: " + doggy01.doggyInputState.ToString(), new Vector2(20, 180), Color.Black);
            spriteBatch.DrawString(gameFont, "Doggy01 currentAnimation: " + doggy01.currentAnimation, new Vector2(20, 220), Color.Black);
            spriteBatch.DrawString(gameFont, "Doggy01 nextAnimation: " + doggy01.nextAnimation, new Vector2(20, 260), Color.Black);
            spriteBatch.DrawString(gameFont, "Level Position: " + currentLevel.position3D.ToString(), new Vector2(20, 300), Color.Black);
            spriteBatch.DrawString(gameFont, "Level Rotation: " + currentLevel.modelRotation.ToString(), new Vector2(20, 340), Color.Black);
        }

        /// <summary>
        /// Called from Draw each frame to move, draw and test catches for every uncaught falling
        /// instrument. Height follows the orchestra's played fraction of the measure, so one fall
        /// spans one measure. Caught instruments are skipped and stay hidden until the list is
        /// cleared at the next measure.
        /// </summary>
        private void FallingInstruments_3D(GameTime gameTime)
        {
            // Example: speedFactor 1 with two players gives 4 - 1 - 1 = 2, so fallingSpeed is 720
            // / 2 = 360; with one player it is 3, giving 240.
            int fallingTimeSpan = 4 - currentLevel.speedFactor - (playerTwoIsActive ? 1 : 0);
            int fallingSpeed = 720 / fallingTimeSpan;
            
            bool leftOk = true, rightOk = true;
            
            // Horizontal position for 3D space
            if (currentLevel.levelNumber == 3 || currentLevel.levelNumber == 5)
            {
                // Levels 3 and 5 slide the uncaught instruments sideways together. Any instrument
                // beyond ±130 blocks that side. With both sides free, a resting direction is
                // picked at random as 1 - r.Next(3), giving -1, 0 or 1. Otherwise the direction
                // points away from the blocked side, or stops if both sides are blocked.
                foreach (FallingInstrument fi in fallingInstruments.Values)
                {
                    if (!caughtInstruments.Contains(fi.instrumentName))
                    {
                        // This seems to be the best "screen edges" measure in 3D
                        if (fi.X < -130) leftOk = false;
                        if (fi.X > 130) rightOk = false;
                    }
                }

                if (rightOk && leftOk)
                {
                    if (lateralSpeed == 0) lateralSpeed = 1 - r.Next(3);
                }
                else if (rightOk) lateralSpeed = 1;
                else if (leftOk) lateralSpeed = -1;
                else lateralSpeed = 0;

                // Shift per frame is milliseconds × 0.004 × level number: about 16.7 ms on level 3
                // gives 0.2 units.
                if (lateralSpeed != 0) foreach (FallingInstrument fi in fallingInstruments.Values) fi.X += (float)(gameTime.ElapsedGameTime.TotalMilliseconds * 0.004 * currentLevel.levelNumber) * lateralSpeed;
            }

            foreach (FallingInstrument fi in fallingInstruments.Values)
            {
                if (!caughtInstruments.Contains(fi.instrumentName))
                {
                    // Final instrument bounces instead of being caught
                    if (fi.instrumentName == currentLevel.finalInstrument
                        && currentLevel.finalInstrumentMaxCount > 0
                        && fi.verticalDirection < 0 && fi.position3D.Y > 0 && fi.position3D.Y < 70)
                    {
                        // The final instrument turns upward while it is between 0 and 70 high on
                        // its way down, at most finalInstrumentMaxCount times.
                        fi.verticalDirection = 1;
                        currentLevel.finalInstrumentMaxCount--;
                    }

                    // Bring back up level 6, 9, 12 instruments
                    if ((currentLevel.levelNumber == 6 || currentLevel.levelNumber == 9 || currentLevel.levelNumber == 12) &&
                        fi.verticalDirection < 0 && fi.position3D.Y > 0 && fi.position3D.Y < 70)
                    {
                        // Levels 6, 9 and 12 turn every instrument upward in the same band, with
                        // no limit. Going down, Y is fallingSpeed × (1 − played), e.g. 240, then
                        // 120 at half a measure, then 0; going up, it is 140 minus that.
                        fi.verticalDirection = 1;
                    }

                    // 3D Position based on previous 2D function
                    if (fi.verticalDirection > 0) fi.Y = 140 - (fallingSpeed - fallingSpeed * virtualOrchestra.PlayedPercent);
                    else fi.Y = (fallingSpeed - fallingSpeed * virtualOrchestra.PlayedPercent);

                    // Rotation over measure length
                    fi.rotation = MathHelper.TwoPi * virtualOrchestra.PlayedPercent;

                    // World transform is scale 0.5, then a Y rotation of one full turn per
                    // measure, then the instrument's position. The shared model's effects are
                    // rewritten before each draw.
                    foreach (ModelMesh mesh in modelInstruments[fi.instrumentName].Meshes)
                    {
                        foreach (BasicEffect be in mesh.Effects)
                        {
                            be.AmbientLightColor = new Vector3(0.25f, 0.25f, 0.25f);
                            be.World = Matrix.CreateScale(0.5f)
                                * Matrix.CreateRotationY(fi.rotation)
                                * Matrix.CreateTranslation(fi.position3D);
                            be.View = view;
                            be.Projection = projection;
                        }
                        mesh.Draw();
                    }

                    // A catch adds the name to activeInstruments and caughtInstruments at most
                    // once, fires 15 note particles and plays the Catch cue; from the next frame
                    // on, the caught check skips this instrument.
                    if (fi.boundingSphere.Intersects(doggy01.boundingBox))
                    {
                        if (!activeInstruments.Contains(fi.instrumentName)) activeInstruments.Add(fi.instrumentName);
                        if (!caughtInstruments.Contains(fi.instrumentName)) caughtInstruments.Add(fi.instrumentName);                        

                        // Fire party particles
                        for (int i = 0; i < 15; i++)
                        {
                            musicalNoteParticleSystem.AddParticle(fi.position3D + new Vector3(0, 7, 0), doggy01.velocity3D);
                        }

                        // Play sound
                        soundBank.PlayCue("Catch");

                        System.GC.Collect();
                    }

                    // Both dogs can catch the same instrument in one frame; the Contains checks
                    // keep duplicates out of the lists, though particles and the cue fire for each
                    // dog.
                    if (playerTwoIsActive && fi.boundingSphere.Intersects(doggy02.boundingBox))
                    {
                        if (!activeInstruments.Contains(fi.instrumentName)) activeInstruments.Add(fi.instrumentName);
                        if (!caughtInstruments.Contains(fi.instrumentName)) caughtInstruments.Add(fi.instrumentName);
                        
                        // Fire party particles
                        for (int i = 0; i < 15; i++)
                        {
                            musicalNoteParticleSystem.AddParticle(fi.position3D + new Vector3(0, 7, 0), doggy02.velocity3D);
                        }

                        // Play sound
                        soundBank.PlayCue("Catch");
                    }
                }
            }
        }
    }
}
