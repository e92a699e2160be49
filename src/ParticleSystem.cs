using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LanriTro
{
    /// <summary>
    /// A simple particle system: particles move, age and expire on the CPU, and are drawn as
    /// sprites at their projected place, fading with age. Each kind sets its texture and
    /// timing in its constructor.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        /// <summary>
        /// One particle.
        /// </summary>
        class Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public float Age;
        }

        const int MaxParticles = 300;
        const int SpriteSize = 24;

        static Random random = new Random();

        ContentManager content;
        SpriteBatch spriteBatch;
        Texture2D texture;
        List<Particle> particles = new List<Particle>();
        Matrix view = Matrix.Identity;
        Matrix projection = Matrix.Identity;

        // Settings of each kind
        protected string textureName;
        protected float duration = 1;        // seconds a particle lives
        protected float velocitySpread;      // largest random speed on each axis, units a second
        protected float gravity;             // vertical pull, units a second squared; positive rises

        /// <summary>
        /// Constructor.
        /// </summary>
        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            this.content = content;
        }

        /// <summary>
        /// Loads the kind's texture.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            texture = content.Load<Texture2D>(textureName);
        }

        /// <summary>
        /// Adds a particle moving with the given velocity plus a random spread. When the system
        /// is full, the particle is dropped.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            if (particles.Count >= MaxParticles)
                return;

            Particle particle = new Particle();
            particle.Position = position;
            particle.Velocity = velocity + velocitySpread * new Vector3(
                (float)random.NextDouble() * 2 - 1,
                (float)random.NextDouble() * 2 - 1,
                (float)random.NextDouble() * 2 - 1);
            particles.Add(particle);
        }

        /// <summary>
        /// Sets the camera the particles are projected with.
        /// </summary>
        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        /// <summary>
        /// Moves and ages the particles, removing the expired ones.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle particle = particles[i];
                particle.Age += elapsed;
                if (particle.Age >= duration)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                particle.Velocity.Y += gravity * elapsed;
                particle.Position += particle.Velocity * elapsed;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws each particle as a sprite centred on its projected place.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (particles.Count > 0)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                foreach (Particle particle in particles)
                {
                    Vector3 screen = GraphicsDevice.Viewport.Project(particle.Position, projection, view, Matrix.Identity);
                    byte alpha = (byte)(255 * (1 - particle.Age / duration));

                    spriteBatch.Draw(texture,
                        new Rectangle((int)screen.X - SpriteSize / 2, (int)screen.Y - SpriteSize / 2, SpriteSize, SpriteSize),
                        new Color(255, 255, 255, alpha));
                }

                spriteBatch.End();
            }

            base.Draw(gameTime);
        }
    }
}
