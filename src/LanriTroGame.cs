using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanriTro
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class LanriTroGame : Game
    {
        public GraphicsDeviceManager graphics;
        ScreenManager screenManager;

        public LanriTroGame()
        {
            graphics = new GraphicsDeviceManager(this);

            // Set Window Size
            graphics.PreferredBackBufferWidth = 1280;
            // 1280x720 back buffer; MakeMusicScreen places sprites at fixed pixel positions that
            // assume this size.
            graphics.PreferredBackBufferHeight = 720;

            // Create screenManager	
            screenManager = new ScreenManager(this);
            // Screens draw through this component, so it is added before the first screens.
            Components.Add(screenManager);
            Components.Add(new MessageDisplayComponent(this));
            Components.Add(new GamerServicesComponent(this));

            // Activate the first screens.
            screenManager.AddScreen(new BackgroundScreen());
            screenManager.AddScreen(new MainMenuScreen());
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
