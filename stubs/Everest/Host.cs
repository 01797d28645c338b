// Stand-in for the host's part, Everest's and the game's, done once for the example and the tests: make the
// settings, register the other loaded mods, mount the mod folder, Load, LoadContent, Initialize, build the mod
// menu, enter a level with a player, and play a frame, recording what was drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.CelesteNet;
using Celeste.Mod.Hateline;
using Celeste.Mod.SkinModHelper;
using Celeste.Mod.StrawberryFriend;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod {
    public class Host {
        public EverestModule Module { get; }
        public string ModFolder { get; }
        public CelesteNetServer Server { get; }
        public Level Level { get; private set; }
        public Player Player { get; private set; }

        /// <summary>The game and Everest as they stand before the mod loads: the mod's settings made and
        /// SkinModHelperPlus (with the skin chosen), Hateline (with its hat), Strawberry Friend and CelesteNet
        /// registered as loaded where asked.</summary>
        public Host(EverestModule module, string modFolder, string skin = "Fenvibex_Eevee", string hat = null, bool pet = false, bool celesteNet = false) {
            Module = module;
            ModFolder = modFolder;
            new Engine();
            Engine.Scene = null;
            Draw.SpriteBatch = new SpriteBatch(Engine.Graphics.GraphicsDevice);
            GFX.Game = new Atlas();
            GFX.Game.Textures.UnionWith(new[] { "marker/runNoBackpack00", "marker/Fall00", "characters/player/idle00" });
            GFX.SpriteBank = new SpriteBank(GFX.Game);
            foreach (string id in new[] { "player", "player_no_backpack", "player_playback", "player_badeline", "badeline" }) {
                GFX.SpriteBank.SpriteData[id] = new SpriteData { Path = "characters/" + id + "/" };
            }
            GFX.SpriteBank.SpriteData["lookout"] = new SpriteData { Path = "objects/lookout/" };
            GFX.SpriteBank.SpriteData["payphone"] = new SpriteData { Path = "cutscenes/payphone/" };
            GFX.PortraitsSpriteBank = new SpriteBank(GFX.Game);
            GFX.PortraitsSpriteBank.SpriteData["portrait_madeline"] = new SpriteData { Path = "portraits/madeline/" };
            GFX.FxColorGrading = new Effect(Engine.Graphics.GraphicsDevice, new byte[0]);
            SaveData.Instance = new SaveData();

            module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
            Everest.Loader.Modules.Clear();
            Everest.Loader.Modules.Add(new SkinModHelperModule(skin));
            if (hat != null) {
                Everest.Loader.Modules.Add(new HatelineModule(hat));
            }
            if (pet) {
                Everest.Loader.Modules.Add(new StrawberryFriendModule());
            }
            if (celesteNet) {
                Server = new CelesteNetServer();
                Everest.Loader.Modules.Add(new CelesteNetClientModule(Server.Connect("you")));
            }
        }

        public void Start() {
            Everest.Content.Mount(ModFolder);
            Module.Load();
            Module.LoadContent(true);
            Module.Initialize();
        }

        public void Stop() => Module.Unload();

        /// <summary>The mod options menu as Everest builds it, in game once a level was entered.</summary>
        public TextMenu OpenMenu() {
            TextMenu menu = new TextMenu();
            Module.CreateModMenuSection(menu, Engine.Scene is Level, null);
            return menu;
        }

        /// <summary>Every item of the menu in order, each submenu's and page's items after it.</summary>
        public static List<TextMenu.Item> Items(TextMenu menu) {
            List<TextMenu.Item> items = new List<TextMenu.Item>();
            foreach (TextMenu.Item item in menu.Items) {
                items.Add(item);
                if (item is TextMenuExt.SubMenu sub) {
                    items.AddRange(sub.Items);
                } else if (item is TextMenuExt.OptionSubMenu pages) {
                    items.AddRange(pages.Menus.SelectMany(page => page.Item2));
                }
            }
            return items;
        }

        /// <summary>A level with the player and, with CelesteNet, a ghost for each other connected player.</summary>
        public Player EnterLevel() {
            Engine.Scene = Level = new Level();
            Player = new Player(Vector2.Zero, PlayerSpriteMode.Madeline);
            Level.Add(Player);
            foreach (CelesteNetClient client in Server?.Clients.Skip(1) ?? Enumerable.Empty<CelesteNetClient>()) {
                Level.Add(new Ghost(client.ID));
            }
            return Player;
        }

        /// <summary>Gives the player that many dashes, updates and renders the level once, and returns what was drawn.</summary>
        public List<DrawCall> Frame(int dashes) {
            Player.Dashes = dashes;
            Level.Update();
            Draw.SpriteBatch.Drawn.Clear();
            Draw.SpriteBatch.Begin();
            Level.Render();
            Draw.SpriteBatch.End();
            return Draw.SpriteBatch.Drawn.ToList();
        }
    }
}
