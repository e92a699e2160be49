// Stand-in for XNA 3.1's NetworkSession: only the members the game calls; nothing creates one.
using System;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionState
    {
        Creating,
        Lobby,
        Playing,
        Ended
    }

    public sealed class NetworkSession : IDisposable
    {
        NetworkSession()
        {
        }

        public NetworkSessionState SessionState { get; private set; }

        public void Dispose()
        {
        }
    }
}
