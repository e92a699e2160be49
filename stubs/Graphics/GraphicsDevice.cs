// Stand-in for XNA 3.1's GraphicsDevice with its states, Viewport and display adapter: draws nothing,
// keeps what is set on it, and prints each changed frame's sprites as a `screen:` line.
using System;
using System.Collections.Generic;
using N = System.Numerics;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum ClearOptions
    {
        Target = 1
    }

    public enum CullMode
    {
        CullCounterClockwiseFace
    }

    public enum BlendFunction
    {
        Add
    }

    public enum Blend
    {
        SourceAlpha,
        InverseSourceAlpha
    }

    public enum CompareFunction
    {
        Greater
    }

    public enum TextureAddressMode
    {
        Wrap,
        Clamp
    }

    public enum TextureFilter
    {
        Linear
    }

    public enum SurfaceFormat
    {
        Color
    }

    /// <summary>The render states the game sets; they are only kept.</summary>
    public sealed class RenderState
    {
        public CullMode CullMode { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
    }

    public sealed class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
        public float MipMapLevelOfDetailBias { get; set; }
        public int MaxMipLevel { get; set; }
    }

    public sealed class SamplerStateCollection
    {
        /// <summary>
        /// Only four samplers exist, so index 4 or more throws IndexOutOfRangeException here, where
        /// XNA's device offers more slots.
        /// </summary>
        SamplerState[] states = { new SamplerState(), new SamplerState(), new SamplerState(), new SamplerState() };

        public SamplerState this[int index] { get { return states[index]; } }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        /// <summary>Projects a point from object space to screen pixels and depth.</summary>
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            N.Vector4 v = N.Vector4.Transform(new N.Vector4(source.ToNumerics(), 1), (world * view * projection).m);
            v /= v.W;
            return new Vector3(
                (v.X + 1) * 0.5f * Width + X,
                (1 - v.Y) * 0.5f * Height + Y,
                v.Z * (MaxDepth - MinDepth) + MinDepth);
        }
    }

    public sealed class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public bool IsFullScreen { get; set; }
    }

    public sealed class DisplayMode
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public sealed class GraphicsAdapter
    {
        internal static readonly GraphicsAdapter DefaultAdapter = new GraphicsAdapter();

        GraphicsAdapter()
        {
            // A fixed 1024 by 768 mode, unlike XNA, which reports the desktop's real resolution.
            CurrentDisplayMode = new DisplayMode { Width = 1024, Height = 768 };
        }

        public DisplayMode CurrentDisplayMode { get; private set; }
    }

    public sealed class GraphicsDeviceCreationParameters
    {
        public GraphicsAdapter Adapter { get { return GraphicsAdapter.DefaultAdapter; } }
    }

    public class GraphicsDevice
    {
        List<string> drawn = new List<string>();
        string lastLine;

        /// <summary>The render targets set, by index (tests read them).</summary>
        internal RenderTarget2D[] renderTargets = new RenderTarget2D[4];

        internal GraphicsDevice()
        {
            PresentationParameters = new PresentationParameters();
            CreationParameters = new GraphicsDeviceCreationParameters();
            RenderState = new RenderState();
            SamplerStates = new SamplerStateCollection();
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public GraphicsDeviceCreationParameters CreationParameters { get; private set; }
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public Viewport Viewport { get; set; }
        /// <summary>
        /// Always false, since the stub has no Dispose; an XNA device reports true once disposed.
        /// </summary>
        public bool IsDisposed { get { return false; } }

        /// <summary>
        /// An empty body that clears nothing and leaves the recorded items in place until Present.
        /// </summary>
        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            renderTargets[renderTargetIndex] = renderTarget;
        }

        /// <summary>Records one drawn item (a quoted string or a texture name) with its colour.</summary>
        internal void Record(string item, Color color)
        {
            string name = Color.NameOf(color);
            lock (drawn)
                drawn.Add(name == null ? item : item + " " + name);
        }

        /// <summary>Ends the frame: prints its `screen:` line when it differs from the last printed.</summary>
        public void Present()
        {
            lock (drawn)
            {
                string line = drawn.Count == 0 ? "screen:" : "screen: " + string.Join(" | ", drawn);
                drawn.Clear();
                if (line != lastLine)
                {
                    lastLine = line;
                    Console.WriteLine(line);
                }
            }
        }
    }
}
