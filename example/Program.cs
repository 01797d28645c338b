// The start: plays Everest's and the game's part for the mod, then reads commands from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CelesteNet;
using Celeste.Mod.Eevee_Skinmod;
using Microsoft.Xna.Framework.Graphics;

string skin = "Fenvibex_Eevee", hat = null, friendPalette = null;
bool pet = false;
// An option that takes a value uses the next argument and skips it through ++i, so "--hat X --pet"
// sets hat to X and then turns pet on.
for (int i = 0; i < args.Length; i++) {
    switch (args[i]) {
        case "--skin": skin = args[++i]; break;
        case "--hat": hat = args[++i]; break;
        case "--pet": pet = true; break;
        case "--celestenet": friendPalette = args[++i]; break;
        // Any argument not listed, a stray value included, prints the usage and exits with 1
        // before the folder search or the host start.
        default:
            Console.WriteLine("usage: Example [--skin NAME] [--hat NAME] [--pet] [--celestenet PALETTE]");
            return 1;
    }
}

string modFolder = Directory.GetCurrentDirectory();
// Climbs one parent at a time from the working folder; at the root Path.GetDirectoryName gives
// null, which ends the search with DirectoryNotFoundException.
while (!File.Exists(Path.Combine(modFolder, "everest.yaml"))) {
    modFolder = Path.GetDirectoryName(modFolder) ?? throw new DirectoryNotFoundException("everest.yaml not found above the current folder");
}

EeveeModule module = new EeveeModule();
Host host = new Host(module, modFolder, skin, hat, pet, friendPalette != null);
host.Start();
// Only --celestenet adds this second client, named friend, and the frame command has it send a
// config.
CelesteNetClient friend = friendPalette == null ? null : host.Server.Connect("friend");
List<TextMenu.Item> items = new List<TextMenu.Item>();

string line;
while ((line = Console.ReadLine()) != null) {
    // A limit of 3 keeps the rest of the line in the last word, so "type 4 my name" gives type, 4
    // and "my name".
    string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) {
        continue;
    }
    TextMenu.Item item = null;
    if (words[0] is "left" or "right" or "press" or "type") {
        // Numbers are 1-based, as Print shows them; a missing, non-numeric, zero or too large
        // number is refused here, so item is never null in the item cases below.
        if (words.Length < 2 || !int.TryParse(words[1], out int n) || n < 1 || n > items.Count) {
            Console.WriteLine("no item " + (words.Length < 2 ? "given" : words[1]) + "; 'menu' lists the items");
            continue;
        }
        item = items[n - 1];
    }
    switch (words[0]) {
        case "menu":
            TextMenu menu = host.OpenMenu();
            items = Host.Items(menu);
            // Submenu items print four spaces in, and each page of an option submenu prints its
            // label in brackets and then its items six spaces in.
            foreach (TextMenu.Item top in menu.Items) {
                Print(top, "");
                if (top is TextMenuExt.SubMenu sub) {
                    sub.Items.ForEach(it => Print(it, "    "));
                } else if (top is TextMenuExt.OptionSubMenu pages) {
                    foreach (var page in pages.Menus) {
                        Console.WriteLine("    [" + page.Item1 + "]");
                        page.Item2.ForEach(it => Print(it, "      "));
                    }
                }
            }
            break;
        case "left": item.LeftPressed(); Print(item, ""); break;
        case "right": item.RightPressed(); Print(item, ""); break;
        case "press": item.ConfirmPressed(); Print(item, ""); break;
        case "type":
            if (item is TextEntry entry && words.Length == 3) {
                entry.Type(words[2]);
                Print(item, "");
            } else {
                Console.WriteLine("item " + words[1] + " takes no text, or no text was given");
            }
            break;
        case "level":
            host.EnterLevel();
            Console.WriteLine("entered a level with the player");
            break;
        case "frame":
            if (host.Player == null || words.Length < 2 || !int.TryParse(words[1], out int dashes)) {
                Console.WriteLine(host.Player == null ? "enter a level first" : "frame takes a dash count");
                break;
            }
            if (friend != null) {
                // Before each frame the friend sends an enabled config with dash slot 1 and the
                // palette found by the --celestenet name in the settings' palette list.
                EeveeConfig config = new EeveeConfig { Enabled = true, Dash = 1, palette = SkinPalette.StringtoColor(EeveeModule.Settings.paletteList[friendPalette]) };
                friend.Send(DataEeveeConfig.Write(config));
            }
            foreach (DrawCall call in host.Frame(dashes)) {
                Console.WriteLine($"drawn {call.Texture} tint {call.Color} effect {EffectName(call.Effect)} technique {call.Technique ?? "-"}");
                // Prints each key with the colour in its cell, e.g. ears1's key #00FF88 has R 0, G
                // 255, B 136, so Cell gives 15*256 + 8*16 + 0 = 3968.
                if (call.Grade != null && call.Effect != null) {
                    Console.WriteLine("  " + string.Join(" ", ColorGradeManager.Keys.Select(k => k.name + "=" + call.Grade[ColorGradeManager.Cell(k.key)])));
                }
            }
            Console.WriteLine($"hair {host.Player.Hair.Color} trail {host.Player.GetCurrentTrailColor()}");
            break;
        default:
            Console.WriteLine("unknown command '" + words[0] + "': menu, left N, right N, press N, type N TEXT, level, frame D");
            break;
    }
}
host.Stop();
return 0;

// A local function that reads the current items list, so numbers follow the last menu command and
// an item not in that list prints as 0.
void Print(TextMenu.Item item, string indent) {
    string flags = (item.Visible ? "" : " (hidden)") + (item.Disabled ? " (disabled)" : "");
    Console.WriteLine($"{indent}{items.IndexOf(item) + 1}. {item.Label}: {item.Value}{flags}");
}

static string EffectName(Effect effect) {
    if (effect == null) {
        return "none";
    }
    if (effect == GFX.FxColorGrading) {
        return "FxColorGrading";
    }
    // Searches EeveeModule's non-public static fields for one holding this very effect; == on
    // object compares references, and no match leaves null and the name other.
    FieldInfo field = typeof(EeveeModule).GetFields(BindingFlags.NonPublic | BindingFlags.Static).FirstOrDefault(f => f.GetValue(null) == effect);
    return field?.Name ?? "other";
}
