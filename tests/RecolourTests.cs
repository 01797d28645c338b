/*
 * Checks how the player is recoloured: the shader and technique of each draw call, the palette
 * slot that fills the grade's key cells, and the hair, trail and dash particle colours that
 * result. The cases cover the Eevee skin, the Hateline eevee_palette hat on another skin, custom
 * dash colours switched off, dash counts outside 0 to 4, and a dead body. A last case covers
 * setups where neither skin nor hat applies, so drawing stays untouched.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Eevee_Skinmod;
using Celeste.Mod.Hateline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Xunit;

namespace Eevee_Skinmod.Tests {
    public class RecolourTests {
        private static Effect ModFx => ModRun.ModEffect("FxEeveeGrading");

        // The cell in the 256x16 grade: row = green, block = blue, column = red.
        private static int At(Color c) => c.G / 17 * 256 + c.B / 17 * 16 + c.R / 17;

        /// <summary>
        /// Reads the grade cell for the key at position key in ColorGradeManager.Keys. Positions 4
        /// and 5 are the cells that the custom-dash-off tests compare against hair and shade
        /// colours.
        /// </summary>
        private static Color Part(DrawCall call, int key) => call.Grade[At(ColorGradeManager.Keys[key].key)];

        /// <summary>
        /// Asserts that every key cell holds its part's colour at the given slot. The key name is
        /// paired with the colour so a failure names the part. With fluff false, keys whose names
        /// start with fluff are skipped.
        /// </summary>
        private static void AssertGraded(DrawCall call, SkinPalette palette, int slot, bool fluff = true) {
            foreach (var (name, part, key) in ColorGradeManager.Keys.Where(k => fluff || !k.name.StartsWith("fluff"))) {
                Assert.Equal((name, part(palette)[slot]), (name, call.Grade[At(key)]));
            }
        }

        [Fact]
        public void EeveeSkinDrawsThePlayerThroughTheModShaderAtItsDashes() {
            using ModRun run = new ModRun();
            Player player = run.Host.EnterLevel();
            player.StateMachine.State = Player.StDash;
            // Keeps the game's particle type references so the last assert can show that emitted
            // particles were recoloured while the static fields still hold the same objects.
            ParticleType[] game = { Player.P_DashA, Player.P_DashB, Player.P_DashBadB };
            // Frame(2) renders with two dashes, so slot 2 of the fluff palette is expected in
            // every check below.
            var drawn = run.Host.Frame(2);
            SkinPalette p = run.Settings.fluff;
            Assert.Equal(2, drawn.Count);
            foreach (DrawCall call in drawn) {
                Assert.Same(ModFx, call.Effect);
                Assert.Equal("ColorGrade", call.Technique);
                AssertGraded(call, p, 2);
            }
            // Every cell that is not a key must still map to itself. Worked example for i = 786:
            // red is 786 % 16 = 2, green is 786 / 256 = 3 and blue is 786 % 256 / 16 = 1. Scaled
            // by 17 that gives (34, 51, 17), and At of that colour is 3*256 + 1*16 + 2 = 786
            // again.
            int[] keys = ColorGradeManager.Keys.Select(k => At(k.key)).ToArray();
            for (int i = 0; i < 256 * 16; i++) {
                if (!keys.Contains(i)) {
                    Assert.Equal(new Color(i % 16 * 17, i / 256 * 17, i % 256 / 16 * 17), drawn[0].Grade[i]);
                }
            }
            Assert.Equal(p.dash[2], drawn.Single(c => c.Texture == "hair").Color);
            Assert.Equal(p.dash[2], player.GetCurrentTrailColor());
            Assert.Equal(2, run.Host.Level.ParticlesFG.Emitted.Count);
            Assert.All(run.Host.Level.ParticlesFG.Emitted, t => Assert.Equal((p.dash[2], p.dash[2]), (t.Color, t.Color2)));
            Assert.Equal(game, new[] { Player.P_DashA, Player.P_DashB, Player.P_DashBadB });
        }

        [Fact]
        public void CustomDashOffCopiesTheGamesHairColourIntoTheFluff() {
            using ModRun run = new ModRun(before: s => s.dashEnabled = false);
            Player player = run.Host.EnterLevel();
            player.StateMachine.State = Player.StDash;
            var drawn = run.Host.Frame(2);
            // With dashEnabled off, the hair keeps the game's two-dash colour, the trail follows
            // it, and only the game's two normal dash particle types are emitted.
            Color hair = Player.TwoDashesHairColor;
            Assert.Equal(hair, drawn.Single(c => c.Texture == "hair").Color);
            Assert.Equal(hair, player.GetCurrentTrailColor());
            Assert.Equal(new[] { Player.P_DashA, Player.P_DashB }, run.Host.Level.ParticlesFG.Emitted);
            Assert.Same(ModFx, drawn[0].Effect);
            // Key 4 must take the hair colour and key 5 the shade given here. The other non-fluff
            // keys still come from slot 2.
            Assert.Equal((hair, new Color(0xCD, 0x3B, 0xBD)), (Part(drawn[0], 4), Part(drawn[0], 5)));
            AssertGraded(drawn[0], run.Settings.fluff, 2, fluff: false);
        }

        [Fact]
        public void HatelineEeveeHatGradesAnotherSkinAtHatDash() {
            using ModRun run = new ModRun(skin: "Default", hat: "eevee_palette", before: s => s.hatDash = 3);
            run.Host.EnterLevel();
            // Frame(0) still grades at slot 3, the hatDash value from the before callback. It uses
            // the game's effect with the single-colour technique, not the mod's effect.
            var drawn = run.Host.Frame(0);
            Assert.Equal(2, drawn.Count);
            foreach (DrawCall call in drawn) {
                Assert.Same(GFX.FxColorGrading, call.Effect);
                Assert.Equal("ColorGradeSingle", call.Technique);
                AssertGraded(call, run.Settings.fluff, 3);
            }
        }

        [Fact]
        public void DashSlotIsClampedToZeroToFourAndMaxDashesZeroDrawsSlotOne() {
            using ModRun run = new ModRun();
            Player player = run.Host.EnterLevel();
            SkinPalette p = run.Settings.fluff;
            // A count of 7 is clamped to slot 4 and a count of -1 to slot 0, for the grade, the
            // hair and the trail alike.
            foreach (var (dashes, slot) in new[] { (7, 4), (-1, 0) }) {
                DrawCall hair = run.Host.Frame(dashes)[0];
                AssertGraded(hair, p, slot);
                Assert.Equal(p.dash[slot], hair.Color);
                Assert.Equal(p.dash[slot], player.GetCurrentTrailColor());
            }
            // With MaxDashes at 0, three dashes still draw slot 1.
            player.MaxDashes = 0;
            AssertGraded(run.Host.Frame(3)[0], p, 1);
            player.MaxDashes = 1;
            // With custom dashes off, key 4 must match whatever hair colour the game chose, even
            // for out-of-range counts.
            run.Settings.dashEnabled = false;
            foreach (int dashes in new[] { 7, -1 }) {
                DrawCall hair = run.Host.Frame(dashes)[0];
                Assert.Equal(hair.Color, Part(hair, 4));
            }
        }

        [Fact]
        public void DeadBodyIsGradedAtItsPlayersDashesAndShadesStopAtZero() {
            using ModRun run = new ModRun(before: s => s.dashEnabled = false);
            Player player = run.Host.EnterLevel();
            // The expected shade is the dark colour minus 50 on each channel, with green held at 0
            // instead of going below it.
            Color dark = new Color(200, 30, 100), shade = new Color(150, 0, 50);
            player.StateMachine.State = Player.StStarFly;
            player.Hair.Color = dark;
            Assert.Equal(shade, Part(run.Host.Frame(1)[0], 5));
            // The player is replaced by its dead body, and slot 3 is set to the dark colour. The
            // body, drawn at three dashes, must then get dark and shade in keys 4 and 5.
            run.Host.Level.Entities.Remove(player);
            run.Host.Level.Add(new PlayerDeadBody(player));
            run.Settings.fluff.dash[3] = dark;
            DrawCall body = run.Host.Frame(3).Single();
            Assert.Same(GFX.FxColorGrading, body.Effect);
            Assert.Equal("ColorGradeSingle", body.Technique);
            AssertGraded(body, run.Settings.fluff, 3, fluff: false);
            Assert.Equal((dark, shade), (Part(body, 4), Part(body, 5)));
        }

        [Fact]
        public void NeitherEeveeSkinNorHatelineEeveeHatLeavesThePlayerUntouched() {
            using ModRun run = new ModRun(skin: "Default", hat: "crown");
            Player player = run.Host.EnterLevel();
            HatelineSettings hateline = (HatelineSettings) Everest.Loader.Modules.OfType<HatelineModule>().Single()._Settings;
            // The three setups build on each other: a non-Eevee hat on the Default skin, then the
            // eevee hat selected with Hateline disabled, then the Hateline module removed from the
            // loader.
            Action[] cases = {
                () => { },
                () => { hateline.Enabled = false; hateline.SelectedHat = "eevee_palette"; },
                () => Everest.Loader.Modules.RemoveAll(m => m is HatelineModule)
            };
            foreach (Action next in cases) {
                next();
                player.StateMachine.State = Player.StDash;
                // Cleared each round so the list holds only this frame's particles.
                run.Host.Level.ParticlesFG.Emitted.Clear();
                var drawn = run.Host.Frame(2);
                Assert.All(drawn, c => Assert.Equal((null, null, null), (c.Effect, c.Technique, c.Grade)));
                Assert.Equal(Player.TwoDashesHairColor, drawn[0].Color);
                Assert.Equal(Player.TwoDashesHairColor, player.GetCurrentTrailColor());
                Assert.Equal(new[] { Player.P_DashA, Player.P_DashB }, run.Host.Level.ParticlesFG.Emitted);
            }
        }
    }
}
