// Stand-in for the Hateline mod: loaded as a module whose settings say whether hats are on and which is worn.
using System;

namespace Celeste.Mod.Hateline {
    public class HatelineSettings : EverestModuleSettings {
        private bool _enabled = true;

        public bool Enabled { get => _enabled; set => _enabled = value; }
        public string SelectedHat { get; set; }
    }

    public class HatelineModule : EverestModule {
        public HatelineModule(string selectedHat) {
            Metadata = new EverestModuleMetadata { Name = "Hateline", Version = new Version(0, 2, 0) };
            _Settings = new HatelineSettings { SelectedHat = selectedHat };
        }

        public override Type SettingsType => typeof(HatelineSettings);
    }
}
