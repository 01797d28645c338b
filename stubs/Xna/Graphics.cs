// Stand-in for XNA/FNA's Microsoft.Xna.Framework.Graphics: no renderer, but every sprite drawn is recorded
// with the effect, technique and colour grade (Textures[1]) in force, so a run can see what was drawn.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;

namespace Microsoft.Xna.Framework.Graphics {
    public interface IGraphicsDeviceService {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class GraphicsDevice {
        public TextureCollection Textures { get; } = new TextureCollection();
    }

    public class TextureCollection {
        private readonly Texture[] slots = new Texture[16];

        public Texture this[int index] {
            get => slots[index];
            set => slots[index] = value;
        }
    }

    public abstract class Texture : IDisposable {
        /// <summary>
        /// Does nothing here; XNA and FNA free the texture's GPU resources.
        /// </summary>
        public void Dispose() { }
    }

    public class Texture2D : Texture {
        public int Width { get; }
        public int Height { get; }
        private readonly Color[] data;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height) {
            Width = width;
            Height = height;
            data = new Color[width * height];
        }

        public void SetData(Color[] source) => Array.Copy(source, data, data.Length);

        public void GetData(Color[] target) => Array.Copy(data, target, Math.Min(data.Length, target.Length));

        /// <summary>Decodes a PNG (or any image stb_image reads) into RGBA pixels, row by row.</summary>
        public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream) {
            ImageResult image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            Texture2D texture = new Texture2D(graphicsDevice, image.Width, image.Height);
            for (int i = 0; i < texture.data.Length; i++) {
                texture.data[i] = new Color(image.Data[4 * i], image.Data[4 * i + 1], image.Data[4 * i + 2], image.Data[4 * i + 3]);
            }
            return texture;
        }
    }

    public class EffectTechnique {
        public string Name { get; }

        public EffectTechnique(string name) {
            Name = name;
        }
    }

    /// <summary>A compiled shader can't be read here, so every technique asked for by name exists.</summary>
    public class EffectTechniqueCollection {
        private readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        /// <summary>
        /// Unknown names create a technique here, where XNA and FNA return null.
        /// </summary>
        public EffectTechnique this[string name] => techniques.TryGetValue(name, out EffectTechnique t) ? t : techniques[name] = new EffectTechnique(name);
    }

    public class Effect : IDisposable {
        public EffectTechniqueCollection Techniques { get; } = new EffectTechniqueCollection();
        public EffectTechnique CurrentTechnique { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The bytecode is ignored, so invalid shader data never throws here, unlike XNA and FNA,
        /// which build the shader from it.
        /// </summary>
        public Effect(GraphicsDevice graphicsDevice, byte[] effectCode) { }

        public void Dispose() => IsDisposed = true;
    }

    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }

    public class BlendState {
        public static readonly BlendState AlphaBlend = new BlendState();
    }

    public class SamplerState {
        public static readonly SamplerState PointWrap = new SamplerState(), PointClamp = new SamplerState();
    }

    public class DepthStencilState {
        public static readonly DepthStencilState None = new DepthStencilState();
    }

    public class RasterizerState {
        public static readonly RasterizerState CullNone = new RasterizerState();
    }

    /// <summary>One sprite drawn: its texture name and tint, the effect and technique in force, and a copy of the
    /// colour grade bound to Textures[1] (null when none).</summary>
    public record DrawCall(string Texture, Color Color, Effect Effect, string Technique, Color[] Grade, Matrix Matrix);

    public class SpriteBatch {
        private readonly GraphicsDevice device;
        private Effect effect;
        private Matrix transformMatrix = Matrix.Identity;
        public List<DrawCall> Drawn { get; } = new List<DrawCall>();

        public SpriteBatch(GraphicsDevice graphicsDevice) {
            device = graphicsDevice;
        }

        public void Begin() => Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Matrix.Identity);

        /// <summary>
        /// Calling Begin twice without End, or End without Begin, does not throw here as it does in
        /// XNA and FNA; the effect and matrix are simply replaced.
        /// </summary>
        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState,
                RasterizerState rasterizerState, Effect effect, Matrix transformMatrix) {
            this.effect = effect;
            this.transformMatrix = transformMatrix;
        }

        public void End() => effect = null;

        public void Draw(string texture, Color color) {
            Color[] grade = null;
            if (device.Textures[1] is Texture2D t) {
                grade = new Color[t.Width * t.Height];
                t.GetData(grade);
            }
            Drawn.Add(new DrawCall(texture, color, effect, effect?.CurrentTechnique?.Name, grade, transformMatrix));
        }
    }
}
