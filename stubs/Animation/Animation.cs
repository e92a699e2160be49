// Stand-in for the XNA Animation Component Library (Xclna.Xna.Animation): animations by name from
// the model's placeholder, controllers that advance and loop in ticks, one pose per bone; no skinning.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xclna.Xna.Animation
{
    /// <summary>A named animation and its length in ticks.</summary>
    public class AnimationInfo
    {
        internal AnimationInfo(string name, long duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public long Duration { get; private set; }
    }

    public sealed class AnimationInfoCollection : ReadOnlyCollection<AnimationInfo>
    {
        internal AnimationInfoCollection(IList<AnimationInfo> list)
            : base(list)
        {
        }

        public AnimationInfo this[string animationName]
        {
            get { return this.First(a => a.Name == animationName); }
        }
    }

    /// <summary>Plays one animation: Update advances ElapsedTime and loops it at Duration (ticks).</summary>
    public class AnimationController : GameComponent
    {
        public AnimationController(Game game, AnimationInfo animationSource)
            : base(game)
        {
            Duration = animationSource.Duration;
            game.Components.Add(this);
        }

        public long ElapsedTime { get; set; }
        public long Duration { get; private set; }

        public override void Update(GameTime gameTime)
        {
            ElapsedTime += gameTime.ElapsedGameTime.Ticks;
            if (Duration > 0)
                ElapsedTime %= Duration;
        }
    }

    /// <summary>Which controllers move one bone, and how the second blends in.</summary>
    public class BonePose
    {
        public AnimationController CurrentController { get; set; }
        public AnimationController CurrentBlendController { get; set; }
        public float BlendFactor { get; set; }
    }

    public sealed class BonePoseCollection : ReadOnlyCollection<BonePose>
    {
        internal BonePoseCollection(IList<BonePose> list)
            : base(list)
        {
        }
    }

    /// <summary>Animates a model: a drawable component that adds itself to the game.</summary>
    public class ModelAnimator : DrawableGameComponent
    {
        Model model;

        public ModelAnimator(Game game, Model model)
            : base(game)
        {
            this.model = model;
            Animations = new AnimationInfoCollection(model.Animations
                .Select(a => new AnimationInfo(a.Key, TimeSpan.FromSeconds(a.Value).Ticks)).ToList());
            BonePoses = new BonePoseCollection(model.Bones.Select(b => new BonePose()).ToList());
            game.Components.Add(this);
        }

        public AnimationInfoCollection Animations { get; private set; }
        public BonePoseCollection BonePoses { get; private set; }

        /// <summary>Draws the model's meshes.</summary>
        public override void Draw(GameTime gameTime)
        {
            foreach (ModelMesh mesh in model.Meshes)
                mesh.Draw();
        }
    }

    /// <summary>The skinning effect of animated models: an effect with a texture.</summary>
    public class BasicPaletteEffect : Effect
    {
        internal BasicPaletteEffect()
            : base(new string[0], new[] { "BasicPaletteEffect" })
        {
        }

        public Texture2D Texture { get; set; }
    }
}
