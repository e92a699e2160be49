/*
 * Shows a purchase prompt as a menu screen with two entries over a dimmed backdrop. Choosing the
 * first opens the marketplace for the gamer signed in as player one, and choosing the second
 * closes the screen through the inherited cancel handler. Draw paints the message text in its own
 * sprite batch before the base class draws the menu entries on top of it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanriTro
{
    /// <summary>
    /// The screen that invites the player to buy the full game.
    /// </summary>
    class BuyScreen : MenuScreen
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public BuyScreen()
            : base("", new Vector2(0, 200))
        {

            // Create our menu entries.
            MenuEntry buyGameMenuEntry = new MenuEntry("Buy Game and Help");

            // Hook up menu event handlers.
            buyGameMenuEntry.Selected += BuyGameMenuEntrySelected;
            MenuEntries.Add(buyGameMenuEntry);

            MenuEntry cancelBuyMenuEntry = new MenuEntry("No thanks, but keep the good work.");
            // The second entry reuses the inherited OnCancel, so picking it behaves like backing
            // out of the screen.
            cancelBuyMenuEntry.Selected += OnCancel;
            MenuEntries.Add(cancelBuyMenuEntry);
        }

        void BuyGameMenuEntrySelected(object sender, EventArgs e)
        {
            // Any exception from the gamer lookup or from ShowMarketplace is swallowed, so a
            // failed attempt leaves this screen open and unchanged.
            try
            {
                var signedInGamer = Gamer.SignedInGamers[PlayerIndex.One];
                Guide.ShowMarketplace(signedInGamer.PlayerIndex);
            }
            catch
            {
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Dims whatever is behind to two thirds of the transition alpha in integer maths, e.g.
            // 255 gives 510 / 3 = 170.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.DrawString(
                    ScreenManager.Font,
                    "In my country, Venezuela, children does not have a proper school to assist,\n" +
                    "nor they have proper food or medicines.\n" +
                    "So they grow with a very limited education becoming a social burden.\n" +
                    "Help educate these kids by buying this game.\n" +
                    "This is not a Microsoft or XBOX offer,\n" +
                    "this is just my humble personal promise:\n" +
                    "To give most of the earned money to Venezuela's best known\n" +
                    "child care organizations.\n\n" +
                    "Of course, you will also get 4 additional new levels with really cool music.",
                    new Vector2(90, 70),
                    Color.Cyan);
            ScreenManager.SpriteBatch.End();
            // The text batch is ended first so the base class can begin its own batch and draw the
            // menu entries over the message.
            base.Draw(gameTime);            
        }
    }
}
