// Stand-in for XNA 3.1's Model, ModelBone, ModelMesh and ModelMeshPart: bones, meshes and effects
// as the placeholder model file names them; drawing draws nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelBone
    {
        internal ModelBone(string name, int index, ModelBone parent)
        {
            Name = name;
            Index = index;
            Parent = parent;
            Transform = Matrix.Identity;
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
        public ModelBone Parent { get; private set; }
        public Matrix Transform { get; set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list)
            : base(list)
        {
        }

        public ModelBone this[string boneName]
        {
            // A missing name throws InvalidOperationException from First, where XNA throws
            // KeyNotFoundException.
            get { return this.First(b => b.Name == boneName); }
        }
    }

    public sealed class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list)
            : base(list)
        {
        }
    }

    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> list)
            : base(list)
        {
        }
    }

    public sealed class ModelMesh
    {
        internal ModelMesh(ModelBone parentBone, BoundingSphere boundingSphere, IList<ModelMeshPart> parts)
        {
            ParentBone = parentBone;
            BoundingSphere = boundingSphere;
            MeshParts = new ModelMeshPartCollection(parts);
        }

        public ModelBone ParentBone { get; private set; }
        public BoundingSphere BoundingSphere { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }

        /// <summary>The parts' effects, each once.</summary>
        public ModelEffectCollection Effects
        {
            get { return new ModelEffectCollection(MeshParts.Select(p => p.Effect).Distinct().ToList()); }
        }

        /// <summary>
        /// An empty body: none of the parts' effects are applied or drawn, unlike XNA, which draws
        /// each part.
        /// </summary>
        public void Draw()
        {
        }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list)
            : base(list)
        {
        }
    }

    public sealed class Model
    {
        internal Model(IList<ModelBone> bones, IList<ModelMesh> meshes, IDictionary<string, double> animations)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
            Animations = animations;
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }

        /// <summary>Animation durations in seconds, by name, for the animation library.</summary>
        internal IDictionary<string, double> Animations { get; private set; }

        /// <summary>Each bone's transform times its parents' (bones come after their parents).</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            // A null or too short array fails with the runtime's NullReferenceException or
            // IndexOutOfRangeException, not the argument exceptions XNA throws.
            foreach (ModelBone bone in Bones)
            {
                destinationBoneTransforms[bone.Index] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }
}
