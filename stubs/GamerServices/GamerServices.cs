// Stand-in for XNA 3.1's gamer services: one gamer signed in on PlayerIndex.One, the game always in
// trial mode unless a test says otherwise, and a marketplace that only prints `marketplace: PLAYER`.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
    }

    /// <summary>The signed-in gamers: only player one has one.</summary>
    public sealed class SignedInGamerCollection
    {
        SignedInGamer one = new SignedInGamer(PlayerIndex.One);

        public SignedInGamer this[PlayerIndex index]
        {
            get { return index == PlayerIndex.One ? one : null; }
        }
    }

    public static class Guide
    {
        static Guide()
        {
            SimulateTrialMode = true;
        }

        /// <summary>True (unpaid) unless a test sets it false.</summary>
        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        /// <summary>No purchase happens: prints `marketplace: PLAYER`.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("marketplace: " + player);
        }
    }
}
