/*
 * Shows nothing itself and starts Musical Rain on the session through LoadingScreen once the
 * session plays.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
#endregion

namespace LanriTro
{
    /// <summary>
    /// Waits in the network session's lobby and starts Musical Rain once the session plays.
    /// </summary>
    class LobbyScreen : GameScreen
    {
        NetworkSession networkSession;

        public LobbyScreen(NetworkSession networkSession)
        {
            this.networkSession = networkSession;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Load calls ExitScreen on this screen, which sets IsExiting because the off time is
            // not zero, so frames during the half-second fade do not start a second load.
            if (!IsExiting && networkSession.SessionState == NetworkSessionState.Playing)
                LoadingScreen.Load(ScreenManager, true, new MusicalRainScreen(1, networkSession));
        }
    }
}
