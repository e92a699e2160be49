#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace LanriTro
{
    /// <summary>
    /// The first menu: play Musical Rain, make music with the chosen song, choose the song, exit.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        // The song Make Music plays; MakeMusicScreen knows songs 1 to 5.
        int song = 1;
        MenuEntry songMenuEntry;

        public MainMenuScreen()
            : base("Main Menu", new Vector2(100, 150))
        {
            MenuEntry musicalRainMenuEntry = new MenuEntry("Musical Rain");
            MenuEntry makeMusicMenuEntry = new MenuEntry("Make Music");
            songMenuEntry = new MenuEntry("Song: " + song);
            MenuEntry exitMenuEntry = new MenuEntry("Exit");

            musicalRainMenuEntry.Selected += MusicalRainMenuEntrySelected;
            makeMusicMenuEntry.Selected += MakeMusicMenuEntrySelected;
            songMenuEntry.Selected += SongMenuEntrySelected;
            exitMenuEntry.Selected += OnCancel;

            MenuEntries.Add(musicalRainMenuEntry);
            MenuEntries.Add(makeMusicMenuEntry);
            MenuEntries.Add(songMenuEntry);
            MenuEntries.Add(exitMenuEntry);
        }

        void MusicalRainMenuEntrySelected(object sender, EventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, new MusicalRainScreen(1, null));
        }

        void MakeMusicMenuEntrySelected(object sender, EventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, new MakeMusicScreen(song, null));
        }

        /// <summary>
        /// Steps the song 1, 2, ... 5 and back to 1.
        /// </summary>
        void SongMenuEntrySelected(object sender, EventArgs e)
        {
            song = song % 5 + 1;
            songMenuEntry.Text = "Song: " + song;
        }

        /// <summary>
        /// Exit and Escape leave the game.
        /// </summary>
        protected override void OnCancel()
        {
            ScreenManager.Game.Exit();
        }
    }
}
