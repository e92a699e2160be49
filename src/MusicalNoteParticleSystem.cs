using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace LanriTro
{
    /// <summary>
    /// Musical notes that float up from a caught instrument.
    /// </summary>
    public class MusicalNoteParticleSystem : ParticleSystem
    {
        public MusicalNoteParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
            textureName = "Content/Particles/note";
            duration = 2;
            velocitySpread = 20;
            gravity = 15;
        }
    }
}
