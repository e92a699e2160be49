using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace LanriTro
{
    /// <summary>
    /// Slow smoke that drifts up and lingers after an explosion.
    /// </summary>
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
            textureName = "Content/Particles/smoke";
            duration = 3;
            velocitySpread = 10;
            gravity = 5;
        }
    }
}
