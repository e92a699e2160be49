/*
 * Builds one level's settings from its number and prepares the shared game screen for it. The
 * constructor picks a theme (levels above 6 get a random one of themes 1 to 6) and fills in tempo,
 * loop length, instruments, power-ups and placement. It then loads the level model, tries to swap
 * in a cartoon shading effect, and resets the game's orchestra and instrument collections.
 * Draw_BasicEffect and Draw both spin the skybox bone from the copy saved at load time, then
 * render the model, one through each mesh's BasicEffect and the other through the game's
 * post-processing effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace LanriTro
{
    public class Level
    {
        /// <summary>
        /// Owning screen; it supplies content, random numbers, the orchestra, camera matrices and
        /// the instrument collections that the constructor clears.
        /// </summary>
        MusicalRainScreen game;
        public int levelNumber;
        public string levelName;
        public Model model;

        public Vector3 position3D;
        public int BPM;
        /// <summary>
        /// Loop length in beats at BPM, handed to the orchestra; the themes use 8 or 16.
        /// </summary>
        public int numMeasures;
        /// <summary>
        /// The extra instrument is kept out of availableInstruments; its paired count ranges from 4
        /// to 8 across the themes.
        /// </summary>
        public string finalInstrument;
        public int finalInstrumentMaxCount;

        /// <summary>
        /// Per-theme limits: maxFallingInstruments is 1 to 3 and speedFactor is 0 to 2.
        /// </summary>
        public int maxFallingInstruments;
        public int speedFactor;
        public bool hasWon;
        public int countdown;

        public List<string> availableInstruments = new List<string>();
        public float modelRotation;
        /// <summary>
        /// Power-ups come out in the order each theme enqueues them; theme 6 enqueues none, so its
        /// queue stays empty.
        /// </summary>
        public Queue<string> availablePowerUps = new Queue<string>();
        public Level(MusicalRainScreen game, int levelNumber)
        {
            this.game = game;
            this.levelNumber = levelNumber;

            int theme;
            // Random.Next(1, 7) excludes its upper bound, so level 7 and beyond get a theme from 1
            // to 6, chosen anew on each construction. Levels 1 to 6 map straight to their own
            // theme, and a number below 1 matches no branch, leaving every setting at its default.
            if (levelNumber > 6)
            {
                theme = game.r.Next(1, 7);
            }
            else
            {
                theme = levelNumber;
            }
            if (theme == 1)      //Start House Theme
            {
                BPM = 90;
                numMeasures = 8;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Drums");
                availableInstruments.Add("Glass");
                availableInstruments.Add("Piano");
                finalInstrument = "Final";
                finalInstrumentMaxCount = 4;

                position3D = new Vector3(294, -40, 220);
                modelRotation = 3.42f;
                // Every theme loads the same "level-01" model; the themes differ in where it sits
                // and how it is turned, through position3D and modelRotation.
                levelName = "level-01";

                maxFallingInstruments = 1;
                speedFactor = 0;
                availablePowerUps.Enqueue("dogbone");
                availablePowerUps.Enqueue("dogbone");
            }
            else if (theme == 2) //Start 80's
            {
                // Themes 2 and 5 share tempo, loop length, instruments and power-ups; they differ
                // only in placement, falling limit and speed.
                BPM = 122;
                numMeasures = 16;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Drums");
                availableInstruments.Add("Sax");
                availableInstruments.Add("Synth");
                availableInstruments.Add("Frog");
                availableInstruments.Add("ET");
                finalInstrument = "Helicopter";
                finalInstrumentMaxCount = 4;

                position3D = new Vector3(594, -0, -905);
                modelRotation = 3.46f;
                levelName = "level-01";

                maxFallingInstruments = 2;
                speedFactor = 0;
                availablePowerUps.Enqueue("butterfly");
                availablePowerUps.Enqueue("dogbone");
                availablePowerUps.Enqueue("bat");
            }
            else if (theme == 3) //Start Orchestral
            {
                BPM = 135;
                numMeasures = 16;

                availableInstruments.Add("Timbals");
                availableInstruments.Add("Bells");
                availableInstruments.Add("Violins");
                availableInstruments.Add("Cello");
                availableInstruments.Add("Contrabass");
                finalInstrument = "Clarinet";
                finalInstrumentMaxCount = 5;

                position3D = new Vector3(-1213, 10, -883);
                modelRotation = 3.42f;
                levelName = "level-01";

                maxFallingInstruments = 2;
                speedFactor = 0;
                availablePowerUps.Enqueue("butterfly");
                availablePowerUps.Enqueue("butterfly");
                availablePowerUps.Enqueue("dogbone");
                availablePowerUps.Enqueue("bat");
                availablePowerUps.Enqueue("bat");
            }
            else if (theme == 4) //Start Latin & reggae
            {
                BPM = 89;
                numMeasures = 16;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Bongo");
                availableInstruments.Add("Clave");
                availableInstruments.Add("Congas");
                availableInstruments.Add("Maracas");
                availableInstruments.Add("Timbal");
                availableInstruments.Add("Trombon");
                availableInstruments.Add("Trumpet");
                finalInstrument = "Piano";
                finalInstrumentMaxCount = 6;

                position3D = new Vector3(247, -0, 1077);
                modelRotation = -0.8972f;
                levelName = "level-01";

                maxFallingInstruments = 2;
                speedFactor = 1;
                availablePowerUps.Enqueue("bat");
                availablePowerUps.Enqueue("butterfly");
                availablePowerUps.Enqueue("dogbone");
                availablePowerUps.Enqueue("bat");
                availablePowerUps.Enqueue("dogbone");
                availablePowerUps.Enqueue("butterfly");
            }
            else if (theme == 5) //Start Rock & roll
            {
                BPM = 122;
                numMeasures = 16;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Drums");
                availableInstruments.Add("Sax");
                availableInstruments.Add("Synth");
                availableInstruments.Add("Frog");
                availableInstruments.Add("ET");
                finalInstrument = "Helicopter";
                finalInstrumentMaxCount = 4;

                position3D = new Vector3(-42, 40, -1289);
                modelRotation = -0.884f;
                levelName = "level-01";

                maxFallingInstruments = 3;
                speedFactor = 2;
                availablePowerUps.Enqueue("butterfly");
                availablePowerUps.Enqueue("dogbone");
                availablePowerUps.Enqueue("bat");
            }
            else if (theme == 6)
            {
                BPM = 150;
                numMeasures = 8;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Drums");
                availableInstruments.Add("Guitar");
                availableInstruments.Add("EGuitar");
                availableInstruments.Add("Synth");
                finalInstrument = "Joker";
                finalInstrumentMaxCount = 8;

                position3D = new Vector3(335, -40, 138);
                modelRotation = 0.28f;
                levelName = "level-01";

                maxFallingInstruments = 1;
                speedFactor = 0;
            }
            else if (theme >= 7) //Last Level
            {
                BPM = 122;
                numMeasures = 16;

                availableInstruments.Add("Bass");
                availableInstruments.Add("Drums");
                availableInstruments.Add("Sax");
                availableInstruments.Add("Synth");
                availableInstruments.Add("Frog");
                availableInstruments.Add("ET");
                finalInstrument = "Helicopter";
                finalInstrumentMaxCount = 8;

                position3D = new Vector3(294, -40, 220);
                modelRotation = 3.42f;
                levelName = "level-01";

                maxFallingInstruments = 2;
                speedFactor = 1;
                availablePowerUps.Enqueue("bat");
                availablePowerUps.Enqueue("butterfly");
                availablePowerUps.Enqueue("dogbone");
                availablePowerUps.Enqueue("bat");
                availablePowerUps.Enqueue("butterfly");
                availablePowerUps.Enqueue("dogbone");
            }
            hasWon = false;
            model = game.content.Load<Model>(@"Content\Levels\" + levelName);
            // The skybox bone's transform is copied before any drawing so each draw can rebuild it
            // as this original times a fresh rotation, instead of compounding the angle frame
            // after frame.
            skyboxTransform = model.Bones["skybox"].Transform;

            // If loading the cartoon effect or applying it to the model throws, the exception is
            // dropped and the model keeps the effects it was loaded with.
            try
            {
                var cartoonEffect = game.content.Load<Effect>(@"PostProcessingEffects\CartoonEffect");
                PostProcessingEffect.ChangeEffectUsedByModel(model, cartoonEffect);
            }
            catch { }

            // The orchestra takes this level's tempo and loop length, and the game's active,
            // caught and falling collections are emptied so nothing from an earlier level carries
            // over.
            game.virtualOrchestra.BPM = BPM;
            game.virtualOrchestra.numMeasures = numMeasures;
            game.activeInstruments.Clear();
            game.caughtInstruments.Clear();
            game.fallingInstruments.Clear();
            game.cameraPosition = game.SuggestedCameraPosition(game.aspectRatio);


        }
        /// <summary>
        /// The skybox angle in degrees is TotalMilliseconds modulo 360000 divided by -1000: one
        /// degree per second in the negative direction, wrapping every six minutes. At 90,500 ms it
        /// is -90.5°.
        /// </summary>
        public void Draw_BasicEffect(GameTime gameTime)
        {
            //rotate the skybox bone
            model.Bones["skybox"].Transform =
                skyboxTransform *
                Matrix.CreateRotationY(MathHelper.ToRadians((float)gameTime.TotalGameTime.TotalMilliseconds % 360000 / -1000));

            // One matrix per bone, filled with each bone's absolute transform so meshes on child
            // bones, including the rotated skybox, land in the right place.
            Matrix[] transforms = new Matrix[model.Bones.Count];

            // Retrieve the absolute bone transforms.
            model.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in model.Meshes)
            {
                //this will give us rotation for the world
                //or just plain rotation
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // The loop treats every effect on the mesh as a BasicEffect. The world matrix
                    // applies, in order, the bone transform, the level's turn, a fourfold scale,
                    // and finally the move to position3D.
                    effect.EnableDefaultLighting();

                    effect.World =
                        transforms[mesh.ParentBone.Index] *
                        Matrix.CreateRotationY(modelRotation) *
                        Matrix.CreateScale(4) *
                        Matrix.CreateTranslation(position3D);
                    // View and projection are read from the game screen on every draw, so camera
                    // changes show at once.
                    effect.View = game.view;
                    effect.Projection = game.projection;
                }

                mesh.Draw();
            }
        }

        /// <summary>
        /// Skybox bone transform as loaded, kept as the base for each frame's rotation.
        /// </summary>
        Matrix skyboxTransform;
        /// <summary>
        /// Same skybox spin as Draw_BasicEffect, then the post-processing effect draws the model.
        /// Its world matrix scales by 4 and moves to position3D before rotating by modelRotation,
        /// so the rotation swings the placed model around the world origin rather than turning it
        /// in place.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            //rotate the skybox bone
            model.Bones["skybox"].Transform =
                skyboxTransform *
                Matrix.CreateRotationY(MathHelper.ToRadians((float)gameTime.TotalGameTime.TotalMilliseconds % 360000 / -1000));

            game.postProcessingEffect.Draw(gameTime, model,
                Matrix.CreateScale(4) *
                        Matrix.CreateTranslation(position3D) *
                        Matrix.CreateRotationY(modelRotation)
                        , game.view, game.projection);
        }
    }
}
