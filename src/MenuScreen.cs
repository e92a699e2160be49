#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace LanriTro
{
    /// <summary>
    /// A screen with a title and a list of entries: Up/Down move the selection, Enter picks,
    /// Escape cancels.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        List<MenuEntry> menuEntries = new List<MenuEntry>();
        int selectedEntry;
        string menuTitle;
        Vector2 position;

        /// <summary>
        /// The title is drawn at position, the entries below it (at position when the title is empty).
        /// </summary>
        public MenuScreen(string menuTitle, Vector2 position)
        {
            this.menuTitle = menuTitle;
            this.position = position;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        public override void HandleInput(InputState input)
        {
            // The selection wraps at both ends.
            if (input.MenuUp)
                selectedEntry = (selectedEntry + menuEntries.Count - 1) % menuEntries.Count;

            if (input.MenuDown)
                selectedEntry = (selectedEntry + 1) % menuEntries.Count;

            if (input.MenuSelect)
                menuEntries[selectedEntry].OnSelectEntry();
            else if (input.MenuCancel)
                OnCancel();
        }

        /// <summary>
        /// Cancelling a menu closes it.
        /// </summary>
        protected virtual void OnCancel()
        {
            ExitScreen();
        }

        /// <summary>
        /// OnCancel as an event handler, for an entry's Selected.
        /// </summary>
        protected void OnCancel(object sender, EventArgs e)
        {
            OnCancel();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Vector2 place = position;

            spriteBatch.Begin();

            if (menuTitle.Length > 0)
            {
                spriteBatch.DrawString(font, menuTitle, place, new Color(255, 255, 255, TransitionAlpha));
                // Leave a blank line under the title.
                place.Y += font.LineSpacing * 2;
            }

            for (int i = 0; i < menuEntries.Count; i++)
            {
                menuEntries[i].Draw(this, place, i == selectedEntry, gameTime);
                place.Y += menuEntries[i].GetHeight(this);
            }

            spriteBatch.End();
        }
    }
}
