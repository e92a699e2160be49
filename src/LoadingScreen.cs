#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace LanriTro
{
    /// <summary>
    /// Goes between two sets of screens: the old ones go off, then this one puts the new ones on.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        bool loadingIsSlow;
        GameScreen[] screensToLoad;

        LoadingScreen(bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Exits every screen and loads the given ones once they are gone. A slow load shows
        /// "Loading..." meanwhile.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, params GameScreen[] screensToLoad)
        {
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            screenManager.AddScreen(new LoadingScreen(loadingIsSlow, screensToLoad));
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Only this screen left: the old ones have finished going off.
            if (ScreenManager.GetScreens().Length == 1)
            {
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                    ScreenManager.AddScreen(screen);

                // Loading took time the new screens should not see as one long frame.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (loadingIsSlow)
            {
                const string message = "Loading...";
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                Vector2 textSize = ScreenManager.Font.MeasureString(message);
                Vector2 textPosition = (new Vector2(viewport.Width, viewport.Height) - textSize) / 2;

                ScreenManager.SpriteBatch.Begin();
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, message, textPosition, new Color(255, 255, 255, TransitionAlpha));
                ScreenManager.SpriteBatch.End();
            }
        }
    }
}
