// Stand-in for the SkinModHelperPlus mod: loaded as a module, and its interop answers the player skin chosen.
using System;

namespace Celeste.Mod.SkinModHelper {
    public class SkinModHelperModule : EverestModule {
        public static string PlayerSkin;

        public SkinModHelperModule(string playerSkin) {
            Metadata = new EverestModuleMetadata { Name = "SkinModHelperPlus", Version = new Version(0, 9, 5) };
            PlayerSkin = playerSkin;
        }
    }
}

namespace Celeste.Mod.SkinModHelper.Interop {
    public static class SkinModHelperInterop {
        public static string GetPlayerSkinNameForGlobal() => SkinModHelperModule.PlayerSkin;
    }
}
