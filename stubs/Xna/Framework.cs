// Stand-in for XNA/FNA's Microsoft.Xna.Framework: the value types and the graphics device service the mod uses.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework {
    public struct Color : IEquatable<Color> {
        public byte R, G, B, A;

        public Color(int r, int g, int b, int a = 255) {
            R = (byte) Math.Clamp(r, 0, 255);
            G = (byte) Math.Clamp(g, 0, 255);
            B = (byte) Math.Clamp(b, 0, 255);
            A = (byte) Math.Clamp(a, 0, 255);
        }

        public static Color Black => new Color(0, 0, 0);
        public static Color Gray => new Color(128, 128, 128);
        public static Color White => new Color(255, 255, 255);

        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// Gives #RRGGBB, plus alpha when not opaque; XNA's Color.ToString gives the form {R:… G:…
        /// B:… A:…} instead.
        /// </summary>
        public override string ToString() => $"#{R:X2}{G:X2}{B:X2}" + (A == 255 ? "" : $"{A:X2}");
    }

    public struct Vector2 {
        public float X, Y;

        public Vector2(float x, float y) {
            X = x;
            Y = y;
        }

        public static Vector2 Zero => new Vector2(0, 0);
        public static Vector2 One => new Vector2(1, 1);
    }

    /// <summary>Only uniform scales and translations are ever built, so those are all it keeps.</summary>
    public struct Matrix {
        public float Scale, X, Y, Z;

        public static Matrix Identity => CreateScale(1f);
        public static Matrix CreateScale(float scale) => new Matrix { Scale = scale };
        public static Matrix CreateTranslation(float x, float y, float z) => new Matrix { Scale = 1f, X = x, Y = y, Z = z };

        // Row vectors: v * (a * b) scales and moves by a, then by b.
        public static Matrix operator *(Matrix a, Matrix b) =>
            new Matrix { Scale = a.Scale * b.Scale, X = a.X * b.Scale + b.X, Y = a.Y * b.Scale + b.Y, Z = a.Z * b.Scale + b.Z };
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService, IServiceProvider {
        public GraphicsDevice GraphicsDevice { get; } = new GraphicsDevice();

        public object GetService(Type serviceType) => serviceType == typeof(IGraphicsDeviceService) ? this : null;
    }
}

namespace Microsoft.Xna.Framework.Content {
    public class ContentManager {
        public IServiceProvider ServiceProvider { get; }

        public ContentManager(IServiceProvider serviceProvider) {
            ServiceProvider = serviceProvider;
        }
    }
}
