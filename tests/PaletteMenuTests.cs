/*
 * Tests palette loading and the palette menu by starting the mod through ModRun, often with
 * palettePath set to a fresh temp folder. Palettes come from the repo's palettes folder, from YAML
 * files in the temp folder, and from PNG images there, which Create turns into YAML. Expected
 * colours are read from a YAML dash line or from the pixels of a PNG built in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Eevee_Skinmod;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace Eevee_Skinmod.Tests {
    public sealed class PaletteMenuTests : IDisposable {
        private static readonly string Builtin = Path.Combine(ModRun.Root, "palettes");
        /// <summary>
        /// xUnit makes an instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("eevee").FullName;

        public void Dispose() {
            if (Directory.Exists(dir)) {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void StartReadsBuiltInFolderAndImagePalettes() {
            // The YAML is listed as external, the image only as a source for Create.
            Copy("umbreon", "mine.yaml");
            File.WriteAllBytes(Path.Combine(dir, "img.png"), Png());
            using (var run = new ModRun(before: s => s.palettePath = dir)) {
                EeveeSettings s = run.Settings;
                Assert.Equal(Directory.GetFiles(Builtin).Select(Path.GetFileNameWithoutExtension).Order(), s.paletteList.Keys.Order());
                Assert.Equal(["mine"], s.externalList.Keys);
                Assert.Equal(["img"], s.createList);
                Assert.Equal(Dash(Path.Combine(Builtin, s.getInternalName(s.InternalOpt) + ".yaml")), s.fluff.dash);
            }
            // With seed 77 and no palettePath, the first start lands on Shiny, whose dash comes
            // from s.test.
            using (var run = new ModRun(seed: 77)) {
                EeveeSettings s = run.Settings;
                Assert.Equal(10, s.paletteList.Count);
                Assert.Equal("Shiny", s.getInternalName(s.InternalOpt));
                Assert.Equal(s.test.dash.Select(Calc.HexToColor), s.fluff.dash);
            }
        }

        [Fact]
        public void PaletteSlidersSetThePlayersPalette() {
            Copy("vaporeon", "a.yaml");
            Copy("umbreon", "b.yaml");
            using var run = new ModRun(before: s => s.palettePath = dir);
            Player player = run.Host.EnterLevel();
            PlayerSprite sprite = player.Sprite;
            List<TextMenu.Item> items = Host.Items(run.Host.OpenMenu());
            var sliders = items.Where(i => i.Label == "Palette").ToList();
            // The first Palette slider is built-in, the second external.
            sliders[0].RightPressed();
            Assert.Equal(Dash(Path.Combine(Builtin, sliders[0].Value + ".yaml")), run.Settings.fluff.dash);
            run.Host.Frame(1);
            // The change reaches the player on the next frame as a new sprite.
            Assert.NotSame(sprite, player.Sprite);
            // One press switches to external, selecting that slider's palette at once.
            items.First(i => i.Label == "Selection Type").RightPressed();
            Assert.Equal(Dash(Path.Combine(dir, sliders[1].Value + ".yaml")), run.Settings.fluff.dash);
            sliders[1].RightPressed();
            Assert.Equal(Dash(Path.Combine(dir, sliders[1].Value + ".yaml")), run.Settings.fluff.dash);
        }

        [Fact]
        public void CreateTurnsAnImageIntoANewPaletteAndSelectsIt() {
            Copy("vaporeon", "a.yaml");
            Copy("umbreon", "b.yaml");
            File.WriteAllBytes(Path.Combine(dir, "img.png"), Png());
            using var run = new ModRun(before: s => s.palettePath = dir);
            List<TextMenu.Item> items = Host.Items(run.Host.OpenMenu());
            items.First(i => i.Label == "Selection Type").RightPressed();
            items.First(i => i.Label == "Selection Type").RightPressed();
            items.First(i => i.Label == "Create").ConfirmPressed();
            // Key n takes rows 0 to 4 of column n: key 1, row 2 is Pixel(1, 2) = (2, 80, 254).
            for (int n = 0; n < ColorGradeManager.Keys.Length; n++) {
                Assert.Equal(Enumerable.Range(0, 5).Select(y => Pixel(n, y)), ColorGradeManager.Keys[n].part(run.Settings.fluff));
            }
            byte[] first = File.ReadAllBytes(Path.Combine(dir, "img.yaml"));
            items = Host.Items(run.Host.OpenMenu());
            Assert.Equal("External", items.First(i => i.Label == "Selection Type").Value);
            Assert.Equal("img", items.Where(i => i.Label == "Palette").ElementAt(1).Value);
            // Creating the same name again writes img_(1).yaml and leaves img.yaml untouched.
            items.First(i => i.Label == "Create").ConfirmPressed();
            Assert.True(File.Exists(Path.Combine(dir, "img_(1).yaml")));
            Assert.Equal(first, File.ReadAllBytes(Path.Combine(dir, "img.yaml")));
        }

        [Fact]
        public void MenusFollowLoadedModsShinyAndMarkerType() {
            using (var run = new ModRun(before: s => { s.markerType = 1; s.markerNum = 2; })) {
                List<TextMenu.Item> items = Host.Items(run.Host.OpenMenu());
                // With no optional mods, the three extra items are absent and CelesteNet Enable is
                // disabled and hidden.
                Assert.DoesNotContain(items, i => i.Label is "Strawberry Friend Options" or "Dash variant" or "Super Secret Settings");
                TextMenu.Item net = items.First(i => i.Label == "CelesteNet Enable");
                Assert.True(net.Disabled && !net.Visible);
                TextMenu.Item marker = items.First(i => i.Label == "Marker Type");
                // Left from type 1 keeps markerNum 2; two presses right end at type 2 with
                // markerNum 1.
                marker.LeftPressed();
                Assert.Equal(2, run.Settings.markerNum);
                marker.RightPressed();
                marker.RightPressed();
                Assert.Equal((2, 1), (run.Settings.markerType, run.Settings.markerNum));
            }
            // With hat, pet and CelesteNet loaded and eeveeShiny set, Shiny is listed last and
            // every extra item shows.
            using (var run = new ModRun(hat: "eevee_palette", pet: true, celesteNet: true, before: s => s.eeveeShiny = true)) {
                List<TextMenu.Item> items = Host.Items(run.Host.OpenMenu());
                Assert.Equal("Shiny", run.Settings.paletteList.Keys.Last());
                Assert.All(new[] { "Strawberry Friend Options", "Dash variant", "Super Secret Settings" }, l => Assert.Contains(items, i => i.Label == l));
                TextMenu.Item net = items.First(i => i.Label == "CelesteNet Enable");
                Assert.True(!net.Disabled && net.Visible);
            }
        }

        [Fact]
        public void FolderPaletteIsNamedToTheFirstDotAndGetsDefaultOutlineAndMouth() {
            // Outline and mouth lines are dropped, so defaults must fill them; the name stops at
            // the first dot, giving fire.
            File.WriteAllLines(Path.Combine(dir, "fire.v2.yaml"), File.ReadLines(Path.Combine(Builtin, "flareon.yaml")).Where(l => !l.StartsWith("outline") && !l.StartsWith("mouth")));
            using var run = new ModRun(before: s => s.palettePath = dir);
            Assert.Equal(["fire"], run.Settings.externalList.Keys);
            Host.Items(run.Host.OpenMenu()).First(i => i.Label == "Selection Type").RightPressed();
            Assert.Equal(Dash(Path.Combine(Builtin, "flareon.yaml")), run.Settings.fluff.dash);
            Assert.Equal(Enumerable.Repeat(Color.Black, 5), run.Settings.fluff.outline);
            Assert.Equal(Enumerable.Repeat(Calc.HexToColor("#562023"), 5), run.Settings.fluff.mouth);
        }

        [Fact]
        public void ReopenedMenuMendsAShrunkOrMissingFolder() {
            Copy("vaporeon", "a.yaml");
            Copy("umbreon", "b.yaml");
            using var run = new ModRun(before: s => s.palettePath = dir);
            List<TextMenu.Item> items = Host.Items(run.Host.OpenMenu());
            items.First(i => i.Label == "Selection Type").RightPressed();
            // Moves off the first external entry; deleting b.yaml and reopening the menu must put
            // the choice back on 0.
            items.Where(i => i.Label == "Palette").ElementAt(1).RightPressed();
            File.Delete(Path.Combine(dir, "b.yaml"));
            run.Host.OpenMenu();
            Assert.Equal(0, run.Settings.ExternalOpt);
            File.Delete(Path.Combine(dir, "a.yaml"));
            SkinPalette kept = run.Settings.fluff;
            // With no external file left, a menu press must keep the same palette object.
            Host.Items(run.Host.OpenMenu()).First(i => i.Label == "Custom Dash").LeftPressed();
            Assert.Same(kept, run.Settings.fluff);
            Directory.Delete(dir, true);
            // With the folder gone, reopening falls back to selection 0 and its built-in palette.
            run.Host.OpenMenu();
            Assert.Equal(0, run.Settings.Selection);
            Assert.Equal(Dash(Path.Combine(Builtin, run.Settings.getInternalName(run.Settings.InternalOpt) + ".yaml")), run.Settings.fluff.dash);
        }

        private void Copy(string builtin, string name) => File.Copy(Path.Combine(Builtin, builtin + ".yaml"), Path.Combine(dir, name));

        /// <summary>
        /// Only uppercase #RRGGBB values on the first dash: line count.
        /// </summary>
        private static List<Color> Dash(string yaml) =>
            Regex.Matches(File.ReadLines(yaml).First(l => l.StartsWith("dash:")), "#[0-9A-F]{6}").Select(m => Calc.HexToColor(m.Value)).ToList();

        /// <summary>
        /// Pixel(3, 4) is (6, 160, 252); from row 7 green clamps to 255, since 40 × 7 = 280.
        /// </summary>
        private static Color Pixel(int x, int y) => new Color(x * 2, y * 40, 255 - x);

        /// <summary>
        /// A 100 by 54 RGBA PNG with 8-bit channels, assembled byte by byte.
        /// </summary>
        private static byte[] Png() {
            var raw = new MemoryStream();
            for (int y = 0; y < 54; y++) {
                // Filter type 0 starts each row, so the row bytes are raw pixels.
                raw.WriteByte(0);
                for (int x = 0; x < 100; x++) {
                    Color c = Pixel(x, y);
                    raw.Write([c.R, c.G, c.B, 255]);
                }
            }
            var z = new MemoryStream();
            // leaveOpen keeps z readable; disposing the zlib stream writes its final block.
            using (var zlib = new ZLibStream(z, CompressionLevel.Optimal, true)) {
                raw.WriteTo(zlib);
            }
            var png = new MemoryStream();
            png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
            // Width 100 and height 54 big-endian, bit depth 8, colour type 6 (RGBA), then no
            // compression, filter or interlace variants.
            Chunk(png, "IHDR", [0, 0, 0, 100, 0, 0, 0, 54, 8, 6, 0, 0, 0]);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", []);
            return png.ToArray();
        }

        /// <summary>
        /// A chunk is length, type, data, and a CRC-32 over type and data only, started from all
        /// ones and inverted at the end.
        /// </summary>
        private static void Chunk(Stream png, string type, byte[] data) {
            byte[] body = [.. Encoding.ASCII.GetBytes(type), .. data];
            uint crc = ~0u;
            foreach (byte b in body) {
                crc ^= b;
                for (int k = 0; k < 8; k++) {
                    // 0u - (crc & 1) is all ones only when the low bit is set, so the polynomial
                    // is XORed in just then; >> binds before ^.
                    crc = crc >> 1 ^ (0xEDB88320u & (0u - (crc & 1)));
                }
            }
            png.Write(BigEndian((uint) data.Length));
            png.Write(body);
            png.Write(BigEndian(~crc));
        }

        /// <summary>
        /// PNG integers are big-endian: 13 gives 0, 0, 0, 13.
        /// </summary>
        private static byte[] BigEndian(uint v) => [(byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v];
    }
}
