// Stand-in for XNA 3.1's ContentManager: loads the placeholder files (PNG sizes, .spritefont XML,
// .fx declarations, model XML) found by asset name next to the program, caches them by name.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using Xclna.Xna.Animation;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }

    public class ContentManager
    {
        Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, "")
        {
        }

        /// <summary>
        /// The service provider is neither stored nor checked for null in this stub, unlike XNA,
        /// whose ContentManager throws ArgumentNullException when given a null provider.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            RootDirectory = rootDirectory;
        }

        public string RootDirectory { get; set; }

        /// <summary>
        /// Loads the asset once: the file in the asset's folder (under the program's folder and
        /// RootDirectory, `\` read as `/`) whose name without extension is the asset's last segment.
        /// </summary>
        public virtual T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            object asset;
            lock (loaded)
            {
                if (!loaded.TryGetValue(name, out asset))
                {
                    asset = Read(typeof(T), name, FindFile(name));
                    loaded[name] = asset;
                }
            }
            return (T)asset;
        }

        /// <summary>Forgets (and disposes) everything loaded.</summary>
        public virtual void Unload()
        {
            lock (loaded)
            {
                foreach (IDisposable asset in loaded.Values.OfType<IDisposable>())
                    asset.Dispose();
                loaded.Clear();
            }
        }

        string FindFile(string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory.Replace('\\', '/'), name);
            string folder = Path.GetDirectoryName(path);
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                : null;
            if (file == null)
                throw new ContentLoadException("Error loading \"" + name + "\". File not found.");
            return file;
        }

        static object Read(Type type, string name, string file)
        {
            if (type == typeof(Texture2D))
            {
                // Only the image size is read here: the PNG header's IHDR width and height,
                // big-endian at bytes 16 and 20. No pixels are loaded, unlike XNA, which builds a
                // full texture from a compiled content file.
                byte[] header = new byte[24];
                using (FileStream stream = File.OpenRead(file))
                    stream.ReadExactly(header, 0, 24);
                return new Texture2D((int)BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(16)),
                    (int)BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(20))) { Name = name };
            }
            if (type == typeof(SpriteFont))
            {
                XElement asset = XDocument.Load(file).Root.Element("Asset");
                return new SpriteFont(ReadFloat(asset.Element("Size"), 0), ReadFloat(asset.Element("Spacing"), 0));
            }
            if (type == typeof(Effect))
            {
                List<string[]> lines = File.ReadAllLines(file).Select(l => l.Trim())
                    .Where(l => l.Length > 0 && !l.StartsWith("//"))
                    .Select(l => l.Split(' ', 2)).ToList();
                return new Effect(lines.Where(l => l[0] == "parameter").Select(l => l[1].Trim()),
                    lines.Where(l => l[0] == "technique").Select(l => l[1].Trim()));
            }
            if (type == typeof(Model))
                return ReadModel(XDocument.Load(file).Root);
            // Only these four asset types load in this stub; XNA loads any type that has a content
            // reader.
            throw new ContentLoadException("Error loading \"" + name + "\". Cannot load " + type.Name + ".");
        }

        static Model ReadModel(XElement root)
        {
            List<ModelBone> bones = new List<ModelBone>();
            AddBones(root, null, bones);
            List<ModelMesh> meshes = new List<ModelMesh>();
            foreach (XElement mesh in root.Elements("Mesh"))
            {
                List<ModelMeshPart> parts = new List<ModelMeshPart>();
                for (int i = 0; i < (int)ReadFloat(mesh.Attribute("Parts"), 1); i++)
                {
                    Effect effect = (string)mesh.Attribute("Effect") == "BasicPaletteEffect"
                        ? new BasicPaletteEffect()
                        : new BasicEffect();
                    parts.Add(new ModelMeshPart { Effect = effect });
                }
                ModelBone bone = bones.First(b => b.Name == (string)mesh.Attribute("Bone"));
                BoundingSphere sphere = new BoundingSphere(Vector3.Zero, ReadFloat(mesh.Attribute("Radius"), 1));
                meshes.Add(new ModelMesh(bone, sphere, parts));
            }
            Dictionary<string, double> animations = root.Elements("Animation")
                .ToDictionary(a => (string)a.Attribute("Name"), a => (double)ReadFloat(a.Attribute("Duration"), 0));
            return new Model(bones, meshes, animations);
        }

        /// <summary>Adds the element's bones depth first, so a bone's index is its document order.</summary>
        static void AddBones(XElement element, ModelBone parent, List<ModelBone> bones)
        {
            foreach (XElement child in element.Elements("Bone"))
            {
                ModelBone bone = new ModelBone((string)child.Attribute("Name"), bones.Count, parent);
                bones.Add(bone);
                AddBones(child, bone, bones);
            }
        }

        static float ReadFloat(XObject node, float otherwise)
        {
            string text = node is XElement ? ((XElement)node).Value : node is XAttribute ? ((XAttribute)node).Value : null;
            return text == null ? otherwise : float.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }
    }
}
