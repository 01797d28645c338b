// Stand-in for the game's player (Celeste.Player and its sprite, hair and dead body): only the state and
// steps the mod reads or hooks. Hair, sprite and trail are recorded as draw calls instead of drawn.
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    public enum PlayerSpriteMode { Madeline, MadelineNoBackpack, Badeline, MadelineAsBadeline, Playback }

    public class PlayerSprite : Sprite {
        public PlayerSpriteMode Mode { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayerSprite(PlayerSpriteMode mode) : base(null, "") {
            Mode = mode;
            string id = mode switch {
                PlayerSpriteMode.MadelineNoBackpack => "player_no_backpack",
                PlayerSpriteMode.Badeline => "badeline",
                PlayerSpriteMode.MadelineAsBadeline => "player_badeline",
                PlayerSpriteMode.Playback => "player_playback",
                _ => "player"
            };
            GFX.SpriteBank.CreateOn(this, id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Render() => base.Render();
    }

    public class PlayerHair {
        public Color Color = Player.NormalHairColor;

        public void Render() => Draw.SpriteBatch.Draw("hair", Color);
    }

    public class StateMachine {
        public int State;
    }

    public class Player : Entity {
        public const int StNormal = 0, StDash = 2, StStarFly = 19;
        public static readonly Color NormalHairColor = Calc.HexToColor("AC3232");
        public static readonly Color UsedHairColor = Calc.HexToColor("44B7FF");
        public static readonly Color TwoDashesHairColor = Calc.HexToColor("FF6DEF");
        public static ParticleType P_DashA = new ParticleType { Color = Calc.HexToColor("44B7FF"), Color2 = Calc.HexToColor("AC3232") };
        public static ParticleType P_DashB = new ParticleType { Color = Calc.HexToColor("FF6DEF"), Color2 = Calc.HexToColor("AC3232") };
        public static ParticleType P_DashBadB = new ParticleType { Color = Calc.HexToColor("9B3FB5"), Color2 = Calc.HexToColor("9B3FB5") };

        public PlayerSprite Sprite;
        public PlayerHair Hair;
        public StateMachine StateMachine = new StateMachine();
        public int Dashes = 1;
        public int MaxDashes = 1;
        public bool DashAttacking;
        public bool Ducking;
        public Vector2 DashDir;
        public PlayerSpriteMode DefaultSpriteMode;
        private PlayerSpriteMode? nextSpriteMode;

        public Player(Vector2 position, PlayerSpriteMode spriteMode) {
            Position = position;
            DefaultSpriteMode = spriteMode;
            ResetSprite(spriteMode);
        }

        public void ResetSprite(PlayerSpriteMode mode) {
            Sprite = new PlayerSprite(mode);
            Hair = new PlayerHair();
        }

        public void ResetSpriteNextFrame(PlayerSpriteMode mode) => nextSpriteMode = mode;

        /// <summary>
        /// Runs only a pending sprite swap, the dash step, the hair colour and the dash sprite
        /// choice, whereas the game's Player.Update also moves the player and runs its whole state
        /// machine.
        /// </summary>
        public override void Update() {
            if (nextSpriteMode is PlayerSpriteMode mode) {
                nextSpriteMode = null;
                ResetSprite(mode);
            }
            if (StateMachine.State == StDash) {
                DashUpdate();
            }
            UpdateHair(true);
            orig_UpdateSprite();
        }

        private static Color HairColorFor(int dashes) => dashes == 0 ? UsedHairColor : dashes == 1 ? NormalHairColor : TwoDashesHairColor;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateHair(bool applyGravity) {
            if (StateMachine.State != StStarFly) {
                Hair.Color = HairColorFor(Dashes);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Color GetCurrentTrailColor() => HairColorFor(Dashes);

        /// <summary>Each frame of a dash emits one burst particle of each dash type.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int DashUpdate() {
            if (Scene is Level level) {
                level.ParticlesFG.Emit(P_DashA);
                level.ParticlesFG.Emit(Dashes > 0 ? P_DashB : P_DashBadB);
            }
            return StDash;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SuperJump() => Sprite.Play("jumpFast");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SuperWallJump(int dir) => Sprite.Play("jumpFast");

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void orig_UpdateSprite() {
            if (StateMachine.State == StDash) {
                if (Ducking) {
                    Sprite.Play("duck");
                } else {
                    Sprite.Play("dash");
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Render() {
            Hair.Render();
            Sprite.Render();
        }
    }

    public class PlayerDeadBody : Entity {
        private Player player;

        public PlayerDeadBody(Player player) {
            this.player = player;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Render() => player.Sprite.Render();
    }
}
