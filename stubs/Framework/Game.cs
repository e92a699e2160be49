// Stand-in for XNA 3.1's Game, GameComponent, DrawableGameComponent, GameTime and
// GraphicsDeviceManager: a fixed-step loop at 60 frames a second; the console is the window.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime { get; private set; }
        public TimeSpan ElapsedRealTime { get; private set; }
        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameServiceContainer : IServiceProvider
    {
        Dictionary<Type, object> services = new Dictionary<Type, object>();

        public object GetService(Type type)
        {
            object provider;
            services.TryGetValue(type, out provider);
            return provider;
        }
    }

    /// <summary>The game's components; one added to a running game is initialised at once.</summary>
    public sealed class GameComponentCollection : Collection<GameComponent>
    {
        internal Game game;

        protected override void InsertItem(int index, GameComponent item)
        {
            base.InsertItem(index, item);
            if (game.initialized)
                item.Initialize();
        }
    }

    public class GameComponent : IDisposable
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
            Visible = true;
        }

        public bool Visible { get; set; }
        public int DrawOrder { get; set; }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        /// <summary>Loads the component's content (the device exists by then).</summary>
        public override void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        protected override void Dispose(bool disposing)
        {
            UnloadContent();
        }
    }

    public class Game : IDisposable
    {
        static readonly TimeSpan frame = TimeSpan.FromTicks(166667);

        internal bool initialized;
        internal GraphicsDeviceManager graphicsDeviceManager;
        TimeSpan total;

        public Game()
        {
            Components = new GameComponentCollection();
            Components.game = this;
            Services = new GameServiceContainer();
        }

        public GameComponentCollection Components { get; private set; }
        public GameServiceContainer Services { get; private set; }
        /// <summary>
        /// Fixed at true in this stub, unlike XNA, where IsActive is false while the game window
        /// lacks focus.
        /// </summary>
        public bool IsActive { get { return true; } }

        /// <summary>True once Exit was called (tests read it).</summary>
        internal bool ExitRequested { get; private set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; }
        }

        /// <summary>Ends the loop after the current frame.</summary>
        public void Exit()
        {
            ExitRequested = true;
        }

        /// <summary>Fixed-step time: nothing to reset.</summary>
        public void ResetElapsedTime()
        {
        }

        /// <summary>
        /// Reads standard input into the keyboard on a background thread and runs frames at 60 a
        /// second until Exit, or until the keyboard script has ended and been played.
        /// </summary>
        public void Run()
        {
            Thread reader = new Thread(ReadInput);
            reader.IsBackground = true;
            reader.Start();
            Stopwatch clock = Stopwatch.StartNew();
            long frames = 0;
            while (!ExitRequested)
            {
                if (Keyboard.IsFinished)
                {
                    Exit();
                    break;
                }
                Tick();
                frames++;
                // Each frame is due at a multiple of one frame from the start. A late frame gets
                // no sleep, which lets the loop catch up.
                TimeSpan wait = TimeSpan.FromTicks(frame.Ticks * frames) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }

        static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                try
                {
                    Keyboard.Feed(line);
                }
                catch (ArgumentException e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
            Keyboard.EndOfInput();
        }

        /// <summary>Runs one frame at once; the first call initialises the game.</summary>
        public void Tick()
        {
            if (!initialized)
            {
                if (graphicsDeviceManager != null)
                    graphicsDeviceManager.CreateDevice();
                Initialize();
            }
            Keyboard.NextFrame();
            total += frame;
            // Both real and game time advance by exactly one frame per Tick, however long the
            // frame really took. XNA measures real time separately and, in fixed-step mode, runs
            // extra updates when it falls behind.
            GameTime gameTime = new GameTime(total, frame, total, frame);
            Update(gameTime);
            Draw(gameTime);
            if (GraphicsDevice != null)
                GraphicsDevice.Present();
        }

        protected virtual void Initialize()
        {
            initialized = true;
            foreach (GameComponent component in Components.ToArray())
                component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>Updates the enabled components in UpdateOrder, over a snapshot.</summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.OrderBy(c => c.UpdateOrder).ToArray())
            {
                if (component.Enabled)
                    component.Update(gameTime);
            }
        }

        /// <summary>Draws the visible drawable components in DrawOrder, over a snapshot.</summary>
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder).ToArray())
            {
                if (component.Visible)
                    component.Draw(gameTime);
            }
        }

        public void Dispose()
        {
            foreach (GameComponent component in Components.ToArray())
                component.Dispose();
            UnloadContent();
        }
    }

    /// <summary>Makes the game's device at initialisation, with the preferred back buffer size.</summary>
    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }

        internal void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice();
            ApplyChanges();
        }

        /// <summary>Gives the device the preferred size and full-screen setting.</summary>
        void ApplyChanges()
        {
            PresentationParameters p = GraphicsDevice.PresentationParameters;
            p.BackBufferWidth = PreferredBackBufferWidth;
            p.BackBufferHeight = PreferredBackBufferHeight;
            p.IsFullScreen = IsFullScreen;
            GraphicsDevice.Viewport = new Viewport { Width = p.BackBufferWidth, Height = p.BackBufferHeight, MaxDepth = 1 };
        }

        /// <summary>Flips the device between windowed and full screen, at the preferred size.</summary>
        public void ToggleFullScreen()
        {
            IsFullScreen = !GraphicsDevice.PresentationParameters.IsFullScreen;
            ApplyChanges();
        }
    }
}
