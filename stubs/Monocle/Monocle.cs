// Stand-in for the Monocle engine: scenes, entities, sprites, sprite banks and atlases as plain data.
// Nothing is drawn to a screen; Sprite.Render records a draw call on Draw.SpriteBatch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle {
    public class Engine {
        public static Engine Instance;
        public static GraphicsDeviceManager Graphics;
        public static Scene Scene;
        public ContentManager Content;

        public Engine() {
            Instance = this;
            Graphics = new GraphicsDeviceManager();
            Content = new ContentManager(Graphics);
        }
    }

    public class Scene {
        public List<Entity> Entities { get; } = new List<Entity>();
        public Tracker Tracker { get; }

        public Scene() {
            Tracker = new Tracker(this);
        }

        /// <summary>
        /// Adds at once and sets Scene directly; in Monocle, Scene.Add queues the entity until the
        /// entity list next updates.
        /// </summary>
        public void Add(Entity entity) {
            Entities.Add(entity);
            entity.Scene = this;
        }

        public virtual void Update() {
            foreach (Entity entity in Entities.ToList().Where(e => e.Active)) {
                entity.Update();
            }
        }

        public virtual void Render() {
            foreach (Entity entity in Entities.ToList().Where(e => e.Visible)) {
                entity.Render();
            }
        }
    }

    public class Tracker {
        private readonly Scene scene;

        public Tracker(Scene scene) {
            this.scene = scene;
        }

        /// <summary>
        /// Scans every entity by type, so no Tracked attribute is needed; Monocle's Tracker answers
        /// only for tracked types.
        /// </summary>
        public T GetEntity<T>() where T : Entity => scene.Entities.OfType<T>().FirstOrDefault();

        public List<Entity> GetEntities<T>() where T : Entity => scene.Entities.Where(e => e is T).ToList();
    }

    public class Entity {
        public Scene Scene;
        public Vector2 Position;
        public int Tag;
        public bool Visible = true;
        public bool Active = true;

        public virtual void Update() { }

        public virtual void Render() { }
    }

    public class MTexture {
        public string AtlasPath { get; }

        public MTexture(string atlasPath) {
            AtlasPath = atlasPath;
        }
    }

    /// <summary>A texture atlas reduced to the set of texture paths it holds.</summary>
    public class Atlas {
        public SortedSet<string> Textures { get; } = new SortedSet<string>(StringComparer.Ordinal);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<MTexture> GetAtlasSubtextures(string key) => Frames(key).Select(t => new MTexture(t)).ToList();

        public bool HasAtlasSubtextures(string key) => Frames(key).Any();

        private IEnumerable<string> Frames(string key) =>
            Textures.Where(t => t.StartsWith(key, StringComparison.Ordinal) && t.Substring(key.Length).All(char.IsDigit));
    }

    public class Sprite {
        public string Path;
        public Vector2 Position;
        public Vector2 Scale = Vector2.One;
        public Color Color = Color.White;
        public string CurrentAnimationID = "";
        public int CurrentAnimationFrame;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Sprite(Atlas atlas, string path) {
            Path = path;
        }

        public void SetColor(Color color) => Color = color;

        /// <summary>
        /// Any id is accepted and randomizeFrame is ignored; Monocle's Play fails for an id with no
        /// animation and can start on a random frame.
        /// </summary>
        public void Play(string id, bool restart = false, bool randomizeFrame = false) {
            if (restart || CurrentAnimationID != id) {
                CurrentAnimationID = id;
                CurrentAnimationFrame = 0;
            }
        }

        public void SetAnimationFrame(int frame) => CurrentAnimationFrame = frame;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Render() => Draw.SpriteBatch.Draw(Path + CurrentAnimationID, Color);
    }

    /// <summary>A sprite definition: the atlas path its frames are read from.</summary>
    public class SpriteData {
        public string Path;
    }

    public class SpriteBank {
        public Atlas Atlas;
        public Dictionary<string, SpriteData> SpriteData = new Dictionary<string, SpriteData>(StringComparer.OrdinalIgnoreCase);

        public SpriteBank(Atlas atlas) {
            Atlas = atlas;
        }

        public bool Has(string id) => SpriteData.ContainsKey(id);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Sprite Create(string id) => new Sprite(Atlas, Find(id).Path);

        /// <summary>Rebuilds the sprite from another definition, which resets its position and colour.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Sprite CreateOn(Sprite sprite, string id) {
            sprite.Path = Find(id).Path;
            sprite.Position = Vector2.Zero;
            sprite.Color = Color.White;
            return sprite;
        }

        private SpriteData Find(string id) =>
            SpriteData.TryGetValue(id, out SpriteData data) ? data : throw new Exception("Missing animation name in SpriteData: '" + id + "'");
    }

    public class ParticleType {
        public Color Color;
        public Color Color2;

        public ParticleType() { }

        public ParticleType(ParticleType copy) {
            Color = copy.Color;
            Color2 = copy.Color2;
        }
    }

    /// <summary>Keeps the particle types emitted, in order.</summary>
    public class ParticleSystem : Entity {
        public List<ParticleType> Emitted { get; } = new List<ParticleType>();

        public void Emit(ParticleType type) => Emitted.Add(type);
    }

    public static class Draw {
        public static SpriteBatch SpriteBatch;
    }

    public static class Calc {
        public static Color HexToColor(string hex) {
            hex = hex.TrimStart('#');
            int rgb = int.Parse(hex.Substring(0, 6), NumberStyles.HexNumber);
            return new Color(rgb >> 16 & 0xFF, rgb >> 8 & 0xFF, rgb & 0xFF);
        }

        public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);

        public static bool Chance(Random random, float chance) => random.NextDouble() < chance;
    }
}
