// Stand-in for the Everest mod loader (Celeste.Mod): modules and their settings menu, the loader's list of
// loaded mods, the mounted mod folder as content, and the logger.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FMOD.Studio;
using YamlDotNet.Serialization;

namespace Celeste.Mod {
    public class EverestModuleMetadata {
        public string Name;
        public Version Version;
    }

    public class EverestModuleSettings { }

    [AttributeUsage(AttributeTargets.All)]
    public class SettingNameAttribute : Attribute {
        /// <summary>
        /// The name is dropped in this stub, so the menu below labels each entry with the property
        /// name. Everest keeps the name and uses it as the entry's label.
        /// </summary>
        public SettingNameAttribute(string name) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingMaxLengthAttribute : Attribute {
        /// <summary>
        /// The limit is dropped in this stub. In Everest it caps how long the typed string may get.
        /// </summary>
        public SettingMaxLengthAttribute(int max) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingSubTextAttribute : Attribute {
        /// <summary>
        /// The description is dropped in this stub. Everest shows it under the setting's entry.
        /// </summary>
        public SettingSubTextAttribute(string description) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingIgnoreAttribute : Attribute { }

    /// <summary>The entry Everest makes for a string setting: typing into it sets the setting.</summary>
    public class TextEntry : TextMenu.Item {
        private readonly Func<string> get;
        private readonly Action<string> set;

        public TextEntry(string label, Func<string> get, Action<string> set) {
            Label = label;
            this.get = get;
            this.set = set;
        }

        public override string Value => get() ?? "";

        public void Type(string text) => set(text);
    }

    public abstract class EverestModule {
        public EverestModuleMetadata Metadata = new EverestModuleMetadata();
        public EverestModuleSettings _Settings;

        public virtual Type SettingsType => null;

        public virtual void Load() { }

        public virtual void Unload() { }

        public virtual void Initialize() { }

        public virtual void LoadContent(bool firstLoad) { }

        /// <summary>Each public setting in declaration order, [SettingIgnore] skipped: the settings' own
        /// Create{Name}Entry(TextMenu, bool) where it has one, else an OnOff for a bool and, outside a level,
        /// a text entry for a string.</summary>
        public virtual void CreateModMenuSection(TextMenu menu, bool inGame, EventInstance snapshot) {
            // Unlike Everest's, this section adds no header with the mod's name. It makes entries
            // only for bool and string settings, so an int, float or enum setting without its own
            // Create{Name}Entry method gets no entry at all.
            object settings = _Settings;
            foreach (PropertyInfo prop in SettingsType.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                if (prop.GetCustomAttribute<SettingIgnoreAttribute>() != null) {
                    continue;
                }
                MethodInfo create = SettingsType.GetMethod("Create" + prop.Name + "Entry", new[] { typeof(TextMenu), typeof(bool) });
                if (create != null) {
                    create.Invoke(settings, new object[] { menu, inGame });
                } else if (prop.PropertyType == typeof(bool)) {
                    menu.Add(new TextMenu.OnOff(prop.Name, (bool) prop.GetValue(settings)).Change(v => prop.SetValue(settings, v)));
                } else if (prop.PropertyType == typeof(string) && !inGame) {
                    menu.Add(new TextEntry(prop.Name, () => (string) prop.GetValue(settings), v => prop.SetValue(settings, v)));
                }
            }
        }
    }

    public class ModAsset {
        public string PathVirtual;
        public string PathOnDisk;
        public List<ModAsset> Children = new List<ModAsset>();

        public byte[] Data => File.ReadAllBytes(PathOnDisk);

        public T Deserialize<T>() => new Deserializer().Deserialize<T>(Encoding.UTF8.GetString(Data));
    }

    public static class Everest {
        public static class Loader {
            public static List<EverestModule> Modules { get; } = new List<EverestModule>();

            public static bool DependencyLoaded(EverestModuleMetadata dep) => TryGetDependency(dep, out _);

            /// <summary>A loaded mod of that name whose version has the same major part and is at least the one asked for.</summary>
            public static bool TryGetDependency(EverestModuleMetadata dep, out EverestModule module) {
                module = Modules.FirstOrDefault(m => m.Metadata.Name == dep.Name && m.Metadata.Version.Major == dep.Version.Major && m.Metadata.Version >= dep.Version);
                return module != null;
            }
        }

        public static class Content {
            private static string root;

            public static void Mount(string folder) => root = Path.GetFullPath(folder);

            /// <summary>A file by its path, a .yaml file also without its ending, or a folder with its children.</summary>
            public static ModAsset Get(string path, bool includeDirs = false) {
                string full = Path.Combine(root, path);
                if (File.Exists(full)) {
                    return new ModAsset { PathVirtual = path, PathOnDisk = full };
                }
                if (File.Exists(full + ".yaml")) {
                    return new ModAsset { PathVirtual = path, PathOnDisk = full + ".yaml" };
                }
                if (!Directory.Exists(full)) {
                    return null;
                }
                ModAsset folder = new ModAsset { PathVirtual = path, PathOnDisk = full };
                foreach (string entry in Directory.GetFileSystemEntries(full).OrderBy(e => e, StringComparer.Ordinal)) {
                    string name = Path.GetFileName(entry);
                    folder.Children.Add(Get(path + "/" + (name.EndsWith(".yaml") ? name[..^5] : name), true));
                }
                return folder;
            }
        }
    }

    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    public static class Logger {
        private static readonly Dictionary<string, LogLevel> levels = new Dictionary<string, LogLevel>();

        public static void SetLogLevel(string tag, LogLevel level) => levels[tag] = level;

        public static void Log(LogLevel level, string tag, string message) {
            if (level >= (levels.TryGetValue(tag, out LogLevel min) ? min : LogLevel.Info)) {
                Console.Error.WriteLine($"({level}) [{tag}] {message}");
            }
        }
    }
}

namespace Celeste.Mod.Meta {
    /// <summary>A map's meta data; named only by the mod's usings.</summary>
    public class MapMeta { }
}

namespace Celeste.Mod.UI {
    /// <summary>Everest's error screen, which draws the player after raising OnBeforePlayerRender.</summary>
    public static class CriticalErrorHandler {
        public delegate void BeforePlayerRenderHandler(ref Microsoft.Xna.Framework.Graphics.SpriteSortMode sortMode,
            ref Microsoft.Xna.Framework.Graphics.BlendState blendState, ref Microsoft.Xna.Framework.Graphics.SamplerState samplerState,
            ref Microsoft.Xna.Framework.Graphics.DepthStencilState depthStencilState, ref Microsoft.Xna.Framework.Graphics.RasterizerState rasterizerState,
            ref Microsoft.Xna.Framework.Graphics.Effect effect, ref Microsoft.Xna.Framework.Matrix matrix);

        public static event BeforePlayerRenderHandler OnBeforePlayerRender;

        public static void RenderPlayer(Monocle.Sprite sprite) {
            var sortMode = Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred;
            var blendState = Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend;
            var samplerState = Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp;
            var depthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.None;
            var rasterizerState = Microsoft.Xna.Framework.Graphics.RasterizerState.CullNone;
            Microsoft.Xna.Framework.Graphics.Effect effect = null;
            var matrix = Microsoft.Xna.Framework.Matrix.Identity;
            OnBeforePlayerRender?.Invoke(ref sortMode, ref blendState, ref samplerState, ref depthStencilState, ref rasterizerState, ref effect, ref matrix);
            Monocle.Draw.SpriteBatch.Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, effect, matrix);
            sprite.Render();
            Monocle.Draw.SpriteBatch.End();
        }
    }
}
