/*
 * Draws one texture stretched over the whole viewport and darkened by the screen's transition, so
 * it fades in and out over half a second each way. LoadContent loads the texture and UnloadContent
 * releases it.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace LanriTro
{
    /// <summary>
    /// The picture behind the menus; it stays drawn whatever is on top of it.
    /// </summary>
    class BackgroundScreen : GameScreen
    {
        ContentManager content;
        Texture2D backgroundTexture;

        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            // A ContentManager of its own means Unload frees only what this screen loaded.
            content = new ContentManager(ScreenManager.Game.Services);
            backgroundTexture = content.Load<Texture2D>("Content/background");
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Never covered, so the menus over it do not hide it.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            byte fade = TransitionAlpha;

            ScreenManager.SpriteBatch.Begin();
            // The fade goes into the colour, not alpha, so the picture darkens toward black:
            // halfway through a transition, 255 - 0.5 * 255 gives 127, a half-bright tint.
            ScreenManager.SpriteBatch.Draw(backgroundTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(fade, fade, fade));
            ScreenManager.SpriteBatch.End();
        }
    }
}
