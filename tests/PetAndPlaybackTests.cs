/*
 * Checks that the pet sprite, the wavedash playback tutorial and the error-screen player are drawn
 * through the game's colour grading, using palette entries from the settings. Each test opens a
 * ModRun, enters a level, clears the recorded draw calls and renders once. It then checks the
 * single call, or the calls in order, that the sprite batch recorded.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.Eevee_Skinmod;
using Celeste.Mod.UI;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace Eevee_Skinmod.Tests {
    public class PetAndPlaybackTests {
        /// <summary>
        /// Finds the key with the given name and reads the grade table at that key's cell, so a
        /// test can check one palette part without knowing its index.
        /// </summary>
        private static Color Part(Color[] grade, string name) =>
            grade[ColorGradeManager.Cell(ColorGradeManager.Keys.First(k => k.name == name).key)];

        [Fact]
        public void PetSpriteIsDrawnWithThePetPalette() {
            using ModRun run = new ModRun(pet: true, before: s => s.PetState = 3);
            GFX.SpriteBank.SpriteData["friend"] = new SpriteData { Path = "pet/friend/" };
            GFX.SpriteBank.SpriteData["custom_palette_friend"] = new SpriteData { Path = "pet/eevee/" };
            run.Host.EnterLevel();
            Sprite pet = GFX.SpriteBank.Create("friend");
            Assert.Equal("pet/eevee/", pet.Path);
            Draw.SpriteBatch.Drawn.Clear();
            pet.Render();
            var call = Draw.SpriteBatch.Drawn.Single();
            Assert.Same(GFX.FxColorGrading, call.Effect);
            Assert.Equal(run.Settings.petFluff.fluff1[3], Part(call.Grade, "fluff1"));

            // After clearing overwritePet, a newly created pet sprite must draw with no effect at
            // all.
            run.Settings.overwritePet = false;
            Draw.SpriteBatch.Drawn.Clear();
            GFX.SpriteBank.Create("friend").Render();
            Assert.Null(Draw.SpriteBatch.Drawn.Single().Effect);
        }

        [Fact]
        public void WavedashTutorialAndErrorScreenDrawThePlayerGraded() {
            using ModRun run = new ModRun();
            Player player = run.Host.EnterLevel();
            run.Host.Frame(2);
            WaveDashPlaybackTutorial tutorial = new WaveDashPlaybackTutorial(7);
            tutorial.CreateTrail();
            Draw.SpriteBatch.Drawn.Clear();
            tutorial.Render(new Vector2(10, 20), 1f);
            var drawn = Draw.SpriteBatch.Drawn;
            // The first call is the trail, tinted with dash slot 0. The second is the playback
            // sprite, scaled by 4 and then moved to the position passed to Render.
            Assert.Equal(run.Settings.fluff.dash[0], drawn[0].Color);
            Assert.Equal(new[] { "trail", "characters/player_playback/" }, drawn.Select(d => d.Texture));
            Assert.All(drawn, d => Assert.Equal("ColorGradeSingle", d.Technique));
            Assert.Equal(Matrix.CreateScale(4f) * Matrix.CreateTranslation(10, 20, 0), drawn[1].Matrix);

            Draw.SpriteBatch.Drawn.Clear();
            CriticalErrorHandler.RenderPlayer(player.Sprite);
            var call = Draw.SpriteBatch.Drawn.Single();
            Assert.Same(GFX.FxColorGrading, call.Effect);
            Assert.Equal(run.Settings.fluff.body1[1], Part(call.Grade, "body1"));
        }
    }
}
