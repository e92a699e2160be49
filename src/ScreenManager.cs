#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace LanriTro
{
    /// <summary>
    /// Holds the game's screens as a stack: updates them top-down, gives input to the top
    /// active one, and draws the visible ones bottom-up.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        List<GameScreen> screens = new List<GameScreen>();
        InputState input = new InputState();
        ContentManager content;
        SpriteBatch spriteBatch;
        SpriteFont font;
        Texture2D blankTexture;
        bool contentLoaded;

        public ScreenManager(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// The sprite batch every screen draws with.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        /// <summary>
        /// The menu font.
        /// </summary>
        public SpriteFont Font
        {
            get { return font; }
        }

        protected override void LoadContent()
        {
            content = new ContentManager(Game.Services);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("Content/menufont");
            blankTexture = content.Load<Texture2D>("Content/blank");

            // Screens added before the game was initialised load now.
            foreach (GameScreen screen in screens)
                screen.LoadContent();
            contentLoaded = true;
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
                screen.UnloadContent();
            content.Unload();
        }

        public override void Update(GameTime gameTime)
        {
            input.Update();

            // Screens may add or remove screens while updating, so walk a copy.
            GameScreen[] current = screens.ToArray();
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            for (int i = current.Length - 1; i >= 0; i--)
            {
                GameScreen screen = current[i];
                // Skip a screen removed earlier in this frame.
                if (!screens.Contains(screen))
                    continue;

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    // The first such screen from the top takes the input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }

                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);
            }
        }

        /// <summary>
        /// Puts a screen on top; it loads its content now if the game is already running.
        /// </summary>
        public void AddScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            if (contentLoaded)
                screen.LoadContent();
            screens.Add(screen);
        }

        /// <summary>
        /// Takes a screen off at once (ExitScreen is the gradual way).
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (contentLoaded)
                screen.UnloadContent();
            screens.Remove(screen);
        }

        /// <summary>
        /// A copy of the screens, bottom first.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Darkens the whole back buffer: alpha 0 leaves it, 255 makes it black.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();
            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(0, 0, 0, (byte)alpha));
            spriteBatch.End();
        }
    }
}
