#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
#endregion

namespace LanriTro
{
    /// <summary>
    /// The popup over the gameplay: resume it, or quit to the main menu.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        NetworkSession networkSession;

        public PauseMenuScreen(NetworkSession networkSession)
            : base("Paused", new Vector2(100, 150))
        {
            this.networkSession = networkSession;
            IsPopup = true;

            MenuEntry resumeGameMenuEntry = new MenuEntry("Resume Game");
            MenuEntry quitGameMenuEntry = new MenuEntry("Quit Game");

            resumeGameMenuEntry.Selected += OnCancel;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);
        }

        /// <summary>
        /// Leaves the session, if any, and goes back to the main menu.
        /// </summary>
        void QuitGameMenuEntrySelected(object sender, EventArgs e)
        {
            if (networkSession != null)
                networkSession.Dispose();

            LoadingScreen.Load(ScreenManager, false, new BackgroundScreen(), new MainMenuScreen());
        }

        public override void Draw(GameTime gameTime)
        {
            // Dim the game behind the menu.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            base.Draw(gameTime);
        }
    }
}
