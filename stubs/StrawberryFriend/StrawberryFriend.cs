// Stand-in for the Strawberry Friend mod: loaded as a module; its pet sprite comes from the sprite bank.
using System;

namespace Celeste.Mod.StrawberryFriend {
    public class StrawberryFriendModule : EverestModule {
        public StrawberryFriendModule() {
            Metadata = new EverestModuleMetadata { Name = "StrawberryFriend", Version = new Version(2, 1, 3) };
        }
    }
}
