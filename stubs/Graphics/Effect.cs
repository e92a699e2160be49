// Stand-in for XNA 3.1's Effect, its parameters, techniques and passes, and BasicEffect: they keep
// the values set on them and draw nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class EffectParameter
    {
        internal EffectParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>The last value set (tests read it).</summary>
        internal object Value { get; set; }

        public void SetValue(Matrix value) { Value = value; }
        public void SetValue(Texture value) { Value = value; }
        public void SetValue(float value) { Value = value; }
        public void SetValue(Vector2 value) { Value = value; }

        public Texture2D GetValueTexture2D()
        {
            return Value as Texture2D;
        }
    }

    public sealed class EffectParameterCollection : ReadOnlyCollection<EffectParameter>
    {
        internal EffectParameterCollection(IList<EffectParameter> list)
            : base(list)
        {
        }

        /// <summary>The named parameter, or null when the effect does not declare it.</summary>
        public EffectParameter this[string name]
        {
            get { return this.FirstOrDefault(p => p.Name == name); }
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public sealed class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        internal EffectPassCollection(IList<EffectPass> list)
            : base(list)
        {
        }
    }

    /// <summary>A technique; each has the one pass "P0".</summary>
    public sealed class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            Passes = new EffectPassCollection(new[] { new EffectPass("P0") });
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    public sealed class EffectTechniqueCollection : ReadOnlyCollection<EffectTechnique>
    {
        internal EffectTechniqueCollection(IList<EffectTechnique> list)
            : base(list)
        {
        }

        /// <summary>The named technique, or null when the effect does not declare it.</summary>
        public EffectTechnique this[string name]
        {
            get { return this.FirstOrDefault(t => t.Name == name); }
        }
    }

    /// <summary>An effect made of the parameter and technique names its file declares.</summary>
    public class Effect : IDisposable
    {
        internal Effect(IEnumerable<string> parameters, IEnumerable<string> techniques)
        {
            Parameters = new EffectParameterCollection(parameters.Select(n => new EffectParameter(n)).ToList());
            Techniques = new EffectTechniqueCollection(techniques.Select(n => new EffectTechnique(n)).ToList());
            CurrentTechnique = Techniques.FirstOrDefault();
        }

        /// <summary>
        /// Stays null unless the effect came from Clone, whereas an XNA effect always reports the
        /// device it was created on.
        /// </summary>
        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        /// <summary>A copy with the same declarations, values and current technique.</summary>
        public Effect Clone(GraphicsDevice device)
        {
            Effect clone = new Effect(Parameters.Select(p => p.Name), Techniques.Select(t => t.Name));
            clone.GraphicsDevice = device;
            for (int i = 0; i < Parameters.Count; i++)
                clone.Parameters[i].Value = Parameters[i].Value;
            if (CurrentTechnique != null)
                clone.CurrentTechnique = clone.Techniques[CurrentTechnique.Name];
            return clone;
        }

        public void Begin()
        {
        }

        public void End()
        {
        }

        public void Dispose()
        {
        }
    }

    public class BasicEffect : Effect
    {
        internal BasicEffect()
            : base(new string[0], new[] { "BasicEffect" })
        {
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Texture2D Texture { get; set; }

        /// <summary>
        /// An empty body: no lights are set up and no lighting state is kept, while XNA's version
        /// turns lighting on with three directional lights.
        /// </summary>
        public void EnableDefaultLighting()
        {
        }
    }
}
