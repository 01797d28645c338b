/*
 * Tests the mod's CelesteNet palette sharing: a client named friend joins the host's server, and
 * the EeveeConfig packets it sends or receives are written and read by DataEeveeConfig. A friend's
 * enabled config must make exactly one draw per frame use the module's net grading shader, graded
 * from that palette. The sharing mode and the enable toggle decide what is sent and what is kept.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CelesteNet;
using Celeste.Mod.Eevee_Skinmod;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Eevee_Skinmod.Tests {
    public class CelesteNetTests {
        /// <summary>
        /// Read by reflection from the module's private static field; draw calls are matched to it
        /// by reference to find a friend's ghost.
        /// </summary>
        private static Effect NetFx => ModRun.ModEffect("FxEeveeNetGrading");

        private static TextMenu.Item Item(List<TextMenu.Item> items, string label) => ModRun.Item(items, label);

        /// <summary>
        /// Steps right, or left from the last value, so the palette always changes: with 4 values
        /// at index 3, 3 + 1 &lt; 4 fails and it goes to index 2.
        /// </summary>
        private static void ChangePalette(List<TextMenu.Item> items) {
            TextMenu.Slider slider = (TextMenu.Slider) Item(items, "Palette");
            if (slider.Index + 1 < slider.Values.Count) {
                slider.RightPressed();
            } else {
                slider.LeftPressed();
            }
        }

        /// <summary>
        /// The first palette not named as the selected built-in one, so a friend's grade differs
        /// from the local one.
        /// </summary>
        private static SkinPalette OtherPalette(ModRun run) =>
            SkinPalette.StringtoColor(run.Settings.paletteList.First(p => p.Key != run.Settings.getInternalName(run.Settings.InternalOpt)).Value);

        private static byte[] Packet(bool enabled, int dash, SkinPalette palette) =>
            DataEeveeConfig.Write(new EeveeConfig { Enabled = enabled, Dash = dash, palette = palette });

        /// <summary>
        /// Each key's colour at this slot must sit at that key's cell of the grade copied into the
        /// draw call.
        /// </summary>
        private static void AssertGrade(SkinPalette palette, int slot, DrawCall call) =>
            Assert.All(ColorGradeManager.Keys, k => Assert.Equal(k.part(palette)[slot], call.Grade[ColorGradeManager.Cell(k.key)]));

        [Fact]
        public void PaletteChangeReachesTheFriendAndTheFriendsPaletteGradesItsGhost() {
            using var run = new ModRun(celesteNet: true);
            CelesteNetClient friend = run.Host.Server.Connect("friend");
            List<byte[]> got = new List<byte[]>();
            friend.OnReceive += (id, packet) => got.Add(packet);
            run.Host.EnterLevel();
            List<TextMenu.Item> items = Host.Items(run.Host.OpenMenu());
            Item(items, "CelesteNet Enable").RightPressed();
            ChangePalette(items);
            EeveeConfig sent = DataEeveeConfig.Read(got.Last());
            Assert.All(ColorGradeManager.Keys, k => Assert.Equal(k.part(run.Settings.fluff), k.part(sent.palette)));

            SkinPalette theirs = OtherPalette(run);
            friend.Send(Packet(true, 2, theirs));
            DrawCall ghost = Assert.Single(run.Host.Frame(1), c => c.Effect == NetFx);
            Assert.Equal("ColorGrade", ghost.Technique);
            AssertGrade(theirs, 2, ghost);
        }

        [Fact]
        public void SyncModeAndEnableDecideWhatIsSentAndWhatIsKept() {
            // Rows are enable, presses on Palette sharing, whether a change is sent, and whether a
            // friend's palette is kept.
            foreach (var (on, mode, sends, keeps) in new[] { (true, 0, true, true), (true, 1, true, false), (true, 2, false, true), (true, 3, false, false), (false, 0, false, false) }) {
                using var run = new ModRun(celesteNet: true);
                CelesteNetClient friend = run.Host.Server.Connect("friend");
                int got = 0;
                friend.OnReceive += (id, packet) => got++;
                run.Host.EnterLevel();
                List<TextMenu.Item> items = Host.Items(run.Host.OpenMenu());
                Item(items, "CelesteNet Enable").RightPressed();
                if (!on) {
                    Item(items, "CelesteNet Enable").LeftPressed();
                }
                for (int i = 0; i < mode; i++) {
                    Item(items, "Palette sharing").RightPressed();
                }
                // Drops packets from the setup above, so only the palette change counts.
                got = 0;
                friend.Send(Packet(true, 1, OtherPalette(run)));
                ChangePalette(items);
                // on and mode ride in both tuples so a failure names the row.
                Assert.Equal((on, mode, sends), (on, mode, got == 1));
                Assert.Equal((on, mode, keeps), (on, mode, run.Host.Frame(1).Any(c => c.Effect == NetFx)));
            }
        }

        [Fact]
        public void OnlyTheLastEnabledConfigOfItsPlayerGradesAGhost() {
            using var run = new ModRun(celesteNet: true);
            CelesteNetClient friend = run.Host.Server.Connect("friend");
            run.Host.Server.Connect("quiet");
            run.Host.EnterLevel();
            Item(Host.Items(run.Host.OpenMenu()), "CelesteNet Enable").RightPressed();
            // Grade is left out since a Color[] compares by reference and would never match.
            var before = run.Host.Frame(1).Select(c => (c.Texture, c.Effect, c.Technique)).ToList();
            // Data that is not an EeveeConfig must leave the frame as it was.
            MemoryStream other = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(other)) {
                writer.Write("otherModData");
            }
            friend.Send(other.ToArray());
            Assert.Equal(before, run.Host.Frame(1).Select(c => (c.Texture, c.Effect, c.Technique)).ToList());

            SkinPalette theirs = OtherPalette(run);
            // The dash count picks the slot, -1 giving slot 0 and 7 slot 4; the second send must
            // replace the first, as only one net draw is allowed.
            foreach (var (dash, slot) in new[] { (-1, 0), (7, 4) }) {
                friend.Send(Packet(true, dash, theirs));
                AssertGrade(theirs, slot, Assert.Single(run.Host.Frame(1), c => c.Effect == NetFx));
            }
            friend.Send(Packet(false, 1, theirs));
            Assert.Equal(before, run.Host.Frame(1).Select(c => (c.Texture, c.Effect, c.Technique)).ToList());
        }
    }
}
