using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanriTro
{
    /// <summary>
    /// Draws a cartoon-shaded model into the screen's render targets and puts the result on
    /// screen through a post-process effect (edges, black and white, dream).
    /// </summary>
    public class PostProcessingEffect
    {
        /// <summary>
        /// One entry of the settings table.
        /// </summary>
        class Settings
        {
            public string Technique;
            public float EdgeWidth;
            public float EdgeIntensity;

            public Settings(string technique, float edgeWidth, float edgeIntensity)
            {
                Technique = technique;
                EdgeWidth = edgeWidth;
                EdgeIntensity = edgeIntensity;
            }
        }

        // Picked by the screen's PostProcessingEffectSettingsIndex
        static Settings[] settingsTable =
        {
            new Settings("Normal", 1, 1),           // 0: normal play
            new Settings("Normal", 1, 0.5f),        // 1: unused, softer edges
            new Settings("BlackAndWhite", 1, 1),    // 2: Turbo
            new Settings("Normal", 2, 1),           // 3: unused, wider edges
            new Settings("Dream", 1, 1),            // 4: Fly
        };

        MusicalRainScreen game;
        Effect postprocessEffect;

        /// <summary>
        /// Creates the screen's render targets, the size of the back buffer, and loads the
        /// post-process effect.
        /// </summary>
        public PostProcessingEffect(MusicalRainScreen game)
        {
            this.game = game;

            GraphicsDevice device = game.graphics.GraphicsDevice;
            PresentationParameters pp = device.PresentationParameters;

            game.sceneRenderTarget = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);
            game.normalDepthRenderTarget = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);

            postprocessEffect = game.content.Load<Effect>(@"PostProcessingEffects\PostprocessEffect");
        }

        /// <summary>
        /// Renders the model's normals and depth, then its toon shading, and draws the scene
        /// on screen through the post-process effect.
        /// </summary>
        public void Draw(GameTime gameTime, Model model, Matrix world, Matrix view, Matrix projection)
        {
            GraphicsDevice device = game.graphics.GraphicsDevice;

            // Normals and depth, read by the edge detection
            device.SetRenderTarget(0, game.normalDepthRenderTarget);
            device.Clear(Color.Black);
            DrawModel(model, world, view, projection, "NormalDepth");

            // The toon shaded scene
            device.SetRenderTarget(0, game.sceneRenderTarget);
            device.Clear(Color.CornflowerBlue);
            DrawModel(model, world, view, projection, "Toon");

            // Back to the back buffer
            device.SetRenderTarget(0, null);

            Settings settings = settingsTable[game.PostProcessingEffectSettingsIndex];
            postprocessEffect.CurrentTechnique = postprocessEffect.Techniques[settings.Technique];
            postprocessEffect.Parameters["EdgeWidth"].SetValue(settings.EdgeWidth);
            postprocessEffect.Parameters["EdgeIntensity"].SetValue(settings.EdgeIntensity);
            postprocessEffect.Parameters["SceneTexture"].SetValue(game.sceneRenderTarget.GetTexture());
            postprocessEffect.Parameters["NormalDepthTexture"].SetValue(game.normalDepthRenderTarget.GetTexture());

            // The sprite batch draws the scene texture, the effect shades it
            game.spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            postprocessEffect.Begin();
            postprocessEffect.CurrentTechnique.Passes[0].Begin();

            game.spriteBatch.Draw(game.sceneRenderTarget.GetTexture(),
                new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height), Color.White);

            game.spriteBatch.End();
            postprocessEffect.CurrentTechnique.Passes[0].End();
            postprocessEffect.End();
        }

        /// <summary>
        /// Draws the model's cartoon-effect parts with the given technique.
        /// </summary>
        void DrawModel(Model model, Matrix world, Matrix view, Matrix projection, string technique)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.CurrentTechnique = effect.Techniques[technique];
                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * world);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Gives each part of the model its own clone of the effect, keeping the part's
        /// texture: a BasicEffect's Texture, or the "Texture" of an effect replaced before
        /// (the model is shared by every level built on it).
        /// </summary>
        public static void ChangeEffectUsedByModel(Model model, Effect replacementEffect)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    BasicEffect basicEffect = part.Effect as BasicEffect;
                    Texture2D texture = (basicEffect != null)
                        ? basicEffect.Texture
                        : part.Effect.Parameters["Texture"].GetValueTexture2D();

                    Effect newEffect = replacementEffect.Clone(replacementEffect.GraphicsDevice);
                    newEffect.Parameters["Texture"].SetValue(texture);
                    part.Effect = newEffect;
                }
            }
        }
    }
}
