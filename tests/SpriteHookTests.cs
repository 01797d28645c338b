/*
 * Checks the sprite, marker, portrait and textbox swaps and the extra player animations the mod
 * adds, along with the settings and menu items that switch them. AddEeveeAssets registers the
 * sprite data, portrait data and marker texture that the swaps look for. Dash replays one update
 * of dashing in a given direction, and Item finds a menu item by its label in the opened mod menu.
 * The Default-skin test checks that no swap or extra animation applies there.
 */
using System.Linq;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Xunit;

namespace Eevee_Skinmod.Tests {
    public class SpriteHookTests {
        /// <summary>
        /// Dialogue line whose portrait and textbox the Eevee swaps rename.
        /// </summary>
        private const string Ask = "[MADELINE left normal] Hello";

        private static TextMenu.Item Item(ModRun run, string label) => ModRun.Item(Host.Items(run.Host.OpenMenu()), label);

        private static string Portrait() => ((FancyText.Portrait) FancyText.Parse(Ask).Nodes[0]).Sprite;

        /// <summary>
        /// Atlas path of the single subtexture found for the marker animation, which shows the
        /// folder the marker lookup resolved to.
        /// </summary>
        private static string Marker() => GFX.Game.GetAtlasSubtextures("marker/runNoBackpack").Single().AtlasPath;

        /// <summary>
        /// Resets to idle before the update, so an animation left over from an earlier call cannot
        /// pass the check. Returns the animation that the player's update chose.
        /// </summary>
        private static string Dash(Player player, float x, float y) {
            player.DashDir = new Vector2(x, y);
            player.Sprite.Play("idle");
            player.Update();
            return player.Sprite.CurrentAnimationID;
        }

        /// <summary>
        /// mode sets the id suffix and the folder names, and folder sets the marker texture prefix.
        /// The defaults give the Eevee names, while test and Test/ give the alternate ones.
        /// </summary>
        private static void AddEeveeAssets(string mode = "eevee", string folder = "Eevee/") {
            GFX.SpriteBank.SpriteData["eevee_player"] = new SpriteData { Path = "eevee/player/" };
            GFX.SpriteBank.SpriteData["lookout_" + mode] = new SpriteData { Path = mode + "/lookout/" };
            GFX.PortraitsSpriteBank.SpriteData["portrait_madeline_" + mode] = new SpriteData { Path = "portraits/" + mode + "/" };
            GFX.Game.Textures.Add(folder + "sleeping/marker/runNoBackpack00");
        }

        [Fact]
        public void EeveeSkinSwapsSpritesMarkersPortraitsTextboxAndGradesPayphoneAndLookout() {
            using var run = new ModRun();
            AddEeveeAssets();
            // Two presses right move Marker Type to sleeping, so the marker lookups below must
            // resolve into the sleeping subfolder.
            TextMenu.Item type = Item(run, "Marker Type");
            type.RightPressed();
            type.RightPressed();
            Assert.Equal("sleeping", type.Value);
            Assert.Equal("eevee/player/", GFX.SpriteBank.Create("player").Path);
            Assert.Equal("Eevee/sleeping/marker/runNoBackpack00", Marker());
            Assert.Equal("Eevee/sleeping/marker/runNoBackpack", new Sprite(GFX.Game, "marker/runNoBackpack").Path);
            Assert.Equal("madeline_eevee", Portrait());
            Assert.Equal("textbox/eevee_ask", new CS06_Campfire.Question(Ask).Textbox);
            run.Host.EnterLevel();
            run.Host.Level.Add(new Payphone());
            run.Host.Level.Add(new Lookout());
            // Only the payphone cutscene and lookout draws are kept. Both must be graded with the
            // game's single-colour technique.
            DrawCall[] drawn = run.Host.Frame(1).Where(d => d.Texture.StartsWith("cutscenes/") || d.Texture.StartsWith("eevee/lookout/")).ToArray();
            Assert.Equal(2, drawn.Length);
            Assert.All(drawn, d => Assert.Equal((GFX.FxColorGrading, "ColorGradeSingle"), (d.Effect, d.Technique)));
        }

        [Fact]
        public void DashesAndSuperJumpsPlayTheExtraAnimations() {
            using var run = new ModRun();
            Player player = run.Host.EnterLevel();
            player.StateMachine.State = Player.StDash;
            // A dash straight up plays extra_dash_Up. While ducking with DashAttacking set, a
            // sideways dash plays the crouch dash instead.
            Assert.Equal("extra_dash_Up", Dash(player, 0, -1));
            player.Ducking = player.DashAttacking = true;
            Assert.Equal("extra_dashCrouch", Dash(player, 1, 0));
            player.SuperJump();
            Assert.Equal("extra_jumpSuper", player.Sprite.CurrentAnimationID);
            // Two presses left set Supers / Hypers to Never, after which a super jump plays the
            // game's jumpFast.
            TextMenu.Item supers = Item(run, "Supers / Hypers");
            supers.LeftPressed();
            supers.LeftPressed();
            Assert.Equal("Never", supers.Value);
            player.SuperJump();
            Assert.Equal("jumpFast", player.Sprite.CurrentAnimationID);
        }

        [Fact]
        public void DashAndWallBounceAnimationsFollowDirectionAndSwitches() {
            using var run = new ModRun();
            Player player = run.Host.EnterLevel();
            player.StateMachine.State = Player.StDash;
            // Worked cases: (-0.2, 0.5) counts as down, and (0.3, -0.5) and (-0.7, 0.7) count as
            // diagonals. Both (0, 0.4) and (1, 0.4) keep the game's dash animation.
            Assert.Equal("extra_dash_Down", Dash(player, -0.2f, 0.5f));
            Assert.Equal("extra_dash_SideUp", Dash(player, 0.3f, -0.5f));
            Assert.Equal("extra_dash_SideDown", Dash(player, -0.7f, 0.7f));
            Assert.Equal("dash", Dash(player, 0, 0.4f));
            Assert.Equal("dash", Dash(player, 1, 0.4f));
            // The switches are turned off one at a time: directional sprites, then the demo dash
            // sprite while ducking and dash attacking, then the wall bounce sprite.
            run.Settings.useDirectionalDashSprites = false;
            Assert.Equal("dash", Dash(player, 0, -1));
            player.Ducking = true;
            Assert.Equal("duck", Dash(player, 1, 0));
            player.DashAttacking = true;
            run.Settings.useDemoDashSprite = false;
            Assert.Equal("duck", Dash(player, 1, 0));
            player.SuperWallJump(1);
            Assert.Equal("extra_wallBounce", player.Sprite.CurrentAnimationID);
            run.Settings.useWallBounceSprite = 0;
            player.SuperWallJump(1);
            Assert.Equal("jumpFast", player.Sprite.CurrentAnimationID);
        }

        [Fact]
        public void ShinyPaletteOrModeTwoUsesTestNamesAndFolder() {
            using var run = new ModRun(before: s => { s.eeveeShiny = s.updated = true; s.markerType = 2; s.markerNum = 1; });
            AddEeveeAssets();
            AddEeveeAssets("test", "Test/");
            // Each check expects the lookout, marker, portrait and textbox to use the same id
            // suffix and folder prefix.
            void Check(string mode, string folder) {
                Assert.Equal(mode + "/lookout/", GFX.SpriteBank.Create("lookout").Path);
                Assert.Equal(folder + "sleeping/marker/runNoBackpack00", Marker());
                Assert.Equal(folder + "sleeping/marker/runNoBackpack", new Sprite(GFX.Game, "marker/runNoBackpack").Path);
                Assert.Equal("madeline_" + mode, Portrait());
                Assert.Equal("textbox/" + mode + "_ask", new CS06_Campfire.Question(Ask).Textbox);
            }
            // InternalOpt 9 with Selection 0 is set before the first check, which expects the test
            // names and the Test/ folder.
            run.Settings.InternalOpt = 9;
            run.Settings.Selection = 0;
            Check("test", "Test/");
            TextMenu menu = run.Host.OpenMenu();
            // The menu must show exactly two items labelled Force. One press right on each must
            // bring back the Eevee names. A second press on each, followed by resetting
            // InternalOpt, must give the test names again.
            TextMenu.Item[] force = Host.Items(menu).Where(i => i.Label.StartsWith("Force ")).ToArray();
            Assert.Equal(2, force.Length);
            foreach (TextMenu.Item item in force) {
                item.RightPressed();
            }
            Check("eevee", "Eevee/");
            foreach (TextMenu.Item item in force) {
                item.RightPressed();
            }
            run.Settings.InternalOpt = 0;
            Check("test", "Test/");
        }

        [Fact]
        public void PaletteSpritesAreGradedAndEeveeEntriesComeFirst() {
            using var run = new ModRun();
            // badeline has a palette entry, and lookout has both a palette entry and an eevee_
            // entry. The expected draws show badeline coming from its palette entry with grading,
            // and lookout coming from its eevee_ entry without grading.
            GFX.SpriteBank.SpriteData["eevee_palette_badeline"] = new SpriteData { Path = "palette/badeline/" };
            GFX.SpriteBank.SpriteData["badeline_eevee"] = new SpriteData { Path = "mode/badeline/" };
            GFX.SpriteBank.SpriteData["eevee_palette_lookout"] = new SpriteData { Path = "palette/lookout/" };
            GFX.SpriteBank.SpriteData["eevee_lookout"] = new SpriteData { Path = "eevee/lookout/" };
            Sprite palette = GFX.SpriteBank.Create("badeline");
            Sprite eevee = GFX.SpriteBank.Create("lookout");
            Draw.SpriteBatch.Begin();
            palette.Render();
            eevee.Render();
            Draw.SpriteBatch.End();
            Assert.Equal(new[] { ("palette/badeline/", "ColorGradeSingle"), ("eevee/lookout/", null) },
                Draw.SpriteBatch.Drawn.Select(d => (d.Texture, d.Technique)));
        }

        [Fact]
        public void CreateOnSwapsEeveeIds() {
            using var run = new ModRun();
            // Entering a level creates the player sprite, which must come from the eevee_player
            // entry.
            GFX.SpriteBank.SpriteData["eevee_player"] = new SpriteData { Path = "eevee/player/" };
            Assert.Equal("eevee/player/", run.Host.EnterLevel().Sprite.Path);
        }

        [Fact]
        public void OtherSkinSwapsNothing() {
            // Uses the same assets and marker settings as the swapping tests, but with the Default
            // skin. Every lookup must return the game's own paths and names, the payphone must be
            // drawn with no effect, and dashes and super jumps must keep the game's animations.
            using var run = new ModRun(skin: "Default", before: s => { s.markerType = 2; s.markerNum = 1; });
            AddEeveeAssets();
            Player player = run.Host.EnterLevel();
            Assert.Equal("characters/player/", player.Sprite.Path);
            Assert.Equal("objects/lookout/", GFX.SpriteBank.Create("lookout").Path);
            Assert.Equal("marker/runNoBackpack00", Marker());
            Assert.Equal("marker/runNoBackpack", new Sprite(GFX.Game, "marker/runNoBackpack").Path);
            Assert.Equal("madeline", Portrait());
            Assert.Equal("textbox/madeline_ask", new CS06_Campfire.Question(Ask).Textbox);
            run.Host.Level.Add(new Payphone());
            Assert.Null(run.Host.Frame(1).Single(d => d.Texture.StartsWith("cutscenes/payphone/")).Effect);
            player.StateMachine.State = Player.StDash;
            Assert.Equal("dash", Dash(player, 0, -1));
            player.SuperJump();
            Assert.Equal("jumpFast", player.Sprite.CurrentAnimationID);
        }
    }
}
