#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace LanriTro
{
    /// <summary>
    /// One line of text in a MenuScreen; raises Selected when picked.
    /// </summary>
    class MenuEntry
    {
        /// <summary>
        /// The text shown; may change while the menu is open.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Raised when the entry is picked.
        /// </summary>
        public event EventHandler<EventArgs> Selected;

        public MenuEntry(string text)
        {
            Text = text;
        }

        public void OnSelectEntry()
        {
            if (Selected != null)
                Selected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Draws the text yellow when selected, white otherwise, faded by the screen's transition.
        /// </summary>
        public void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
        {
            byte alpha = screen.TransitionAlpha;
            Color color = isSelected ? new Color(255, 255, 0, alpha) : new Color(255, 255, 255, alpha);

            screen.ScreenManager.SpriteBatch.DrawString(screen.ScreenManager.Font, Text, position, color);
        }

        public int GetHeight(MenuScreen screen)
        {
            return screen.ScreenManager.Font.LineSpacing;
        }
    }
}
