// Stand-in for the rest of the game (Celeste): level, graphics banks, save data, the wavedash tutorial,
// trails, dialog portraits, the campfire question, lookouts and payphones, as far as the mod reaches them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste {
    public class Level : Scene {
        public ParticleSystem ParticlesFG = new ParticleSystem();
    }

    public static class GFX {
        public static Atlas Game;
        public static Effect FxColorGrading;
        public static SpriteBank SpriteBank;
        public static SpriteBank PortraitsSpriteBank;
    }

    public struct Assists {
        public bool PlayAsBadeline;
    }

    public class SaveData {
        public static SaveData Instance;
        public Assists Assists;
    }

    public class PlayerPlayback : Entity {
        public PlayerSprite Sprite = new PlayerSprite(PlayerSpriteMode.Playback);
        public PlayerHair Hair = new PlayerHair();

        public override void Render() => Sprite.Render();
    }

    public class SlashFx : Entity {
        public override void Render() => Draw.SpriteBatch.Draw("effects/slash", Color.White);
    }

    public class SpeedRing : Entity {
        public override void Render() => Draw.SpriteBatch.Draw("effects/speedring", Color.White);
    }

    public class TrailManager {
        public class Snapshot : Entity {
            public Color Color;

            public override void Render() => Draw.SpriteBatch.Draw("trail", Color);
        }

        /// <summary>
        /// Keeps only the position and colour and ignores the sprite, hair, scale, depth, duration
        /// and flags, unlike the game's TrailManager, whose snapshot copies the sprite and hair and
        /// fades out over the duration.
        /// </summary>
        public static Snapshot Add(Vector2 position, Sprite sprite, PlayerHair hair, Vector2 scale, Color color, int depth,
                float duration = 1f, bool frozenUpdate = false, bool useRawDeltaTime = false) {
            Snapshot snapshot = new Snapshot { Position = position, Color = color };
            Engine.Scene.Add(snapshot);
            return snapshot;
        }
    }

    /// <summary>The tutorial's recorded player, drawn in its own small view; its entities carry its tag.</summary>
    public class WaveDashPlaybackTutorial {
        private int tag;
        private bool hasUpdated = true;
        public PlayerPlayback Playback = new PlayerPlayback();
        public System.Action OnRender;

        public WaveDashPlaybackTutorial(int tag) {
            this.tag = tag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Render(Vector2 position, float scale) {
            Matrix matrix = Matrix.CreateScale(4f) * Matrix.CreateTranslation(position.X, position.Y, 0f);
            Draw.SpriteBatch.End();
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, matrix);
            foreach (Entity entity in Engine.Scene.Tracker.GetEntities<TrailManager.Snapshot>()) {
                if (entity.Tag == tag) {
                    entity.Render();
                }
            }
            if (Playback.Visible && hasUpdated) {
                Playback.Render();
            }
            OnRender?.Invoke();
            Draw.SpriteBatch.End();
            Draw.SpriteBatch.Begin();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateTrail() {
            TrailManager.Add(Playback.Position, Playback.Sprite, Playback.Hair, Playback.Sprite.Scale, Playback.Hair.Color, 0).Tag = tag;
        }
    }

    public class FancyText {
        public class Node { }

        public class Portrait : Node {
            public string Sprite;
        }

        public class Text {
            public List<Node> Nodes = new List<Node>();
        }

        /// <summary>Each [NAME ...] command starts a portrait of that speaker; the rest is not kept.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Text Parse(string text) {
            Text result = new Text();
            foreach (Match match in Regex.Matches(text, @"\[(\w+)[^\]]*\]")) {
                Portrait portrait = new Portrait();
                portrait.Sprite = match.Groups[1].Value.ToLowerInvariant();
                result.Nodes.Add(portrait);
            }
            return result;
        }
    }

    public class CS06_Campfire {
        public class Question {
            public string Textbox;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Question(string dialog) {
                foreach (FancyText.Node node in FancyText.Parse(dialog).Nodes) {
                    if (node is FancyText.Portrait portrait) {
                        Textbox = "textbox/" + portrait.Sprite + "_ask";
                    }
                }
            }
        }
    }

    public class Lookout : Entity {
        private Sprite sprite = GFX.SpriteBank.Create("lookout");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update() { }

        public override void Render() => sprite.Render();
    }

    public class Payphone : Entity {
        public Sprite Sprite = GFX.SpriteBank.Create("payphone");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Update() { }

        public override void Render() => Sprite.Render();
    }
}
