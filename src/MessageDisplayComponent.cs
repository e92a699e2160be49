#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace LanriTro
{
    /// <summary>
    /// The game's message component. Nothing in this program hands it a message, so it is
    /// only a component in the game's list.
    /// </summary>
    class MessageDisplayComponent : GameComponent
    {
        public MessageDisplayComponent(Game game)
            : base(game)
        {
        }
    }
}
