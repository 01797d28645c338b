using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Eevee_Skinmod;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eevee_Skinmod.Tests {
    /// <summary>The mod started by the stand-in host from the repo root, stopped on Dispose.</summary>
    public sealed class ModRun : IDisposable {
        public static readonly string Root = FindRoot();
        public readonly EeveeModule Module = new EeveeModule();
        public readonly Host Host;
        public EeveeSettings Settings => (EeveeSettings) Module._Settings;

        /// <summary>`before` sees the settings before Load; a fixed seed keeps the random first start
        /// off the 1% shiny palette.</summary>
        public ModRun(string skin = "Fenvibex_Eevee", string hat = null, bool pet = false, bool celesteNet = false,
                Action<EeveeSettings> before = null, int seed = 1) {
            Host = new Host(Module, Root, skin, hat, pet, celesteNet);
            typeof(EeveeModule).GetField("rand", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Module, new Random(seed));
            before?.Invoke(Settings);
            Host.Start();
        }

        public void Dispose() => Host.Stop();

        /// <summary>One of the module's private shaders, FxEeveeGrading or FxEeveeNetGrading.</summary>
        public static Effect ModEffect(string name) =>
            (Effect) typeof(EeveeModule).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public static TextMenu.Item Item(List<TextMenu.Item> items, string label) => items.First(i => i.Label == label);

        private static string FindRoot() {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "everest.yaml"))) {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
