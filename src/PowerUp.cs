using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanriTro
{
    /// <summary>
    /// A power-up falling through one measure, like the instruments do.
    /// </summary>
    public class PowerUp
    {
        public string powerUpName;
        public Vector3 position3D;
        public BoundingSphere boundingSphere;

        Model model;
        MusicalRainScreen game;

        /// <summary>
        /// Constructor: picks a random place across the playfield.
        /// </summary>
        public PowerUp(string name, Model model, MusicalRainScreen game)
        {
            powerUpName = name;
            this.model = model;
            this.game = game;

            // Same range as the falling instruments, -159 to 160
            position3D.X = 160 - game.r.Next(320);
            boundingSphere = new BoundingSphere(position3D, 10);
        }

        /// <summary>
        /// Falls from the level's falling height down to the ground as the measure plays.
        /// </summary>
        public void Update(GameTime gameTime, float playedPercent)
        {
            // The instruments' height for one player: 720 / (4 - speedFactor)
            float fallingHeight = 720 / (4 - game.currentLevel.speedFactor);

            position3D.Y = fallingHeight - fallingHeight * playedPercent;
            boundingSphere.Center = position3D;
        }

        /// <summary>
        /// Draws the model at its place.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            Matrix world = Matrix.CreateTranslation(position3D);

            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basicEffect = effect as BasicEffect;
                    if (basicEffect != null)
                    {
                        basicEffect.World = transforms[mesh.ParentBone.Index] * world;
                        basicEffect.View = game.view;
                        basicEffect.Projection = game.projection;
                    }
                    else
                    {
                        // The skin effect takes the world folded into its "View"
                        effect.Parameters["View"].SetValue(world * game.view);
                        effect.Parameters["Projection"].SetValue(game.projection);
                    }
                }
                mesh.Draw();
            }
        }
    }
}
