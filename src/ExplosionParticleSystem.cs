using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace LanriTro
{
    /// <summary>
    /// Short, fast burst where a power-up is collected.
    /// </summary>
    public class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
            textureName = "Content/Particles/explosion";
            duration = 1;
            velocitySpread = 40;
            gravity = 0;
        }
    }
}
