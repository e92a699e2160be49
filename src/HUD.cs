using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanriTro
{
    /// <summary>
    /// Heads-up display of the Musical Rain screen: the level number and the level's
    /// instruments, lit when they are in the song.
    /// </summary>
    public class HUD
    {
        const int IconSize = 48;

        MusicalRainScreen game;

        /// <summary>
        /// Constructor.
        /// </summary>
        public HUD(MusicalRainScreen game)
        {
            this.game = game;
        }

        /// <summary>
        /// Draws inside the screen's sprite batch Begin/End.
        /// </summary>
        public void Draw()
        {
            Vector2 position = new Vector2(60, 40);

            game.spriteBatch.DrawString(game.gameFont, "Level " + game.currentLevel.levelNumber, position, Color.White);

            Rectangle icon = new Rectangle((int)position.X, (int)position.Y + game.gameFont.LineSpacing, IconSize, IconSize);

            foreach (string instrumentName in game.currentLevel.availableInstruments)
            {
                Color color = game.activeInstruments.Contains(instrumentName) ? Color.White : Color.Gray;
                game.spriteBatch.Draw(game.textureInstruments[instrumentName], icon, color);
                icon.X += IconSize + 8;
            }
        }
    }
}
