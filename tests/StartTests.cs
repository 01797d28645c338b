/*
 * Checks that the mod's trail colour hook acts while a ModRun is active, and that disposing the
 * run restores the game's two-dash trail colour on the same player.
 */
using Celeste;
using Xunit;

namespace Eevee_Skinmod.Tests {
    public class StartTests {
        [Fact]
        public void LoadedHooksActOnTheGameAndUnloadRemovesThem() {
            ModRun run = new ModRun();
            Player player;
            try {
                player = run.Host.EnterLevel();
                player.Dashes = 2;
                Assert.Equal(run.Settings.fluff.dash[2], player.GetCurrentTrailColor());
            } finally {
                run.Dispose();
            }
            Assert.Equal(Player.TwoDashesHairColor, player.GetCurrentTrailColor());
        }
    }
}
