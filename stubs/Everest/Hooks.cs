// Stand-in for Everest's generated hook events (On.* and IL.*): each event adds or removes a MonoMod
// Hook or ILHook on the stand-in game's method, under the names the generated hooks use.
using System.Reflection;
using Microsoft.Xna.Framework;
using MonoMod.Cil;
using MonoMod.RuntimeDetour.HookGen;
using G = Celeste;
using M = Monocle;

namespace On.Celeste {
    internal static class Find {
        internal const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        /// <summary>
        /// This stub finds the method by its name alone, among those declared on T itself, public
        /// or not. Everest's generated hooks each bind one method by its full signature.
        /// </summary>
        internal static MethodBase Method<T>(string name) => typeof(T).GetMethod(name, All);
    }

    public static class PlayerSprite {
        public delegate void orig_ctor(G.PlayerSprite self, G.PlayerSpriteMode mode);
        public delegate void hook_ctor(orig_ctor orig, G.PlayerSprite self, G.PlayerSpriteMode mode);
        public delegate void orig_Render(G.PlayerSprite self);
        public delegate void hook_Render(orig_Render orig, G.PlayerSprite self);

        private static MethodBase Ctor => typeof(G.PlayerSprite).GetConstructor(new[] { typeof(G.PlayerSpriteMode) });

        public static event hook_ctor ctor { add => HookEndpointManager.Add(Ctor, value); remove => HookEndpointManager.Remove(Ctor, value); }
        public static event hook_Render Render { add => HookEndpointManager.Add(Find.Method<G.PlayerSprite>("Render"), value); remove => HookEndpointManager.Remove(Find.Method<G.PlayerSprite>("Render"), value); }
    }

    public static class Player {
        public delegate void orig_Render(G.Player self);
        public delegate void hook_Render(orig_Render orig, G.Player self);
        public delegate void orig_UpdateHair(G.Player self, bool applyGravity);
        public delegate void hook_UpdateHair(orig_UpdateHair orig, G.Player self, bool applyGravity);
        public delegate Color orig_GetCurrentTrailColor(G.Player self);
        public delegate Color hook_GetCurrentTrailColor(orig_GetCurrentTrailColor orig, G.Player self);
        public delegate int orig_DashUpdate(G.Player self);
        public delegate int hook_DashUpdate(orig_DashUpdate orig, G.Player self);
        public delegate void orig_SuperJump(G.Player self);
        public delegate void hook_SuperJump(orig_SuperJump orig, G.Player self);
        public delegate void orig_SuperWallJump(G.Player self, int dir);
        public delegate void hook_SuperWallJump(orig_SuperWallJump orig, G.Player self, int dir);

        public static event hook_Render Render { add => HookEndpointManager.Add(Find.Method<G.Player>("Render"), value); remove => HookEndpointManager.Remove(Find.Method<G.Player>("Render"), value); }
        public static event hook_UpdateHair UpdateHair { add => HookEndpointManager.Add(Find.Method<G.Player>("UpdateHair"), value); remove => HookEndpointManager.Remove(Find.Method<G.Player>("UpdateHair"), value); }
        public static event hook_GetCurrentTrailColor GetCurrentTrailColor { add => HookEndpointManager.Add(Find.Method<G.Player>("GetCurrentTrailColor"), value); remove => HookEndpointManager.Remove(Find.Method<G.Player>("GetCurrentTrailColor"), value); }
        public static event hook_DashUpdate DashUpdate { add => HookEndpointManager.Add(Find.Method<G.Player>("DashUpdate"), value); remove => HookEndpointManager.Remove(Find.Method<G.Player>("DashUpdate"), value); }
        public static event hook_SuperJump SuperJump { add => HookEndpointManager.Add(Find.Method<G.Player>("SuperJump"), value); remove => HookEndpointManager.Remove(Find.Method<G.Player>("SuperJump"), value); }
        public static event hook_SuperWallJump SuperWallJump { add => HookEndpointManager.Add(Find.Method<G.Player>("SuperWallJump"), value); remove => HookEndpointManager.Remove(Find.Method<G.Player>("SuperWallJump"), value); }
    }

    public static class PlayerDeadBody {
        public delegate void orig_Render(G.PlayerDeadBody self);
        public delegate void hook_Render(orig_Render orig, G.PlayerDeadBody self);

        public static event hook_Render Render { add => HookEndpointManager.Add(Find.Method<G.PlayerDeadBody>("Render"), value); remove => HookEndpointManager.Remove(Find.Method<G.PlayerDeadBody>("Render"), value); }
    }

    public static class WaveDashPlaybackTutorial {
        public delegate void orig_Render(G.WaveDashPlaybackTutorial self, Vector2 position, float scale);
        public delegate void hook_Render(orig_Render orig, G.WaveDashPlaybackTutorial self, Vector2 position, float scale);
        public delegate void orig_CreateTrail(G.WaveDashPlaybackTutorial self);
        public delegate void hook_CreateTrail(orig_CreateTrail orig, G.WaveDashPlaybackTutorial self);

        public static event hook_Render Render { add => HookEndpointManager.Add(Find.Method<G.WaveDashPlaybackTutorial>("Render"), value); remove => HookEndpointManager.Remove(Find.Method<G.WaveDashPlaybackTutorial>("Render"), value); }
        public static event hook_CreateTrail CreateTrail { add => HookEndpointManager.Add(Find.Method<G.WaveDashPlaybackTutorial>("CreateTrail"), value); remove => HookEndpointManager.Remove(Find.Method<G.WaveDashPlaybackTutorial>("CreateTrail"), value); }
    }

    public static class Lookout {
        public delegate void orig_Update(G.Lookout self);
        public delegate void hook_Update(orig_Update orig, G.Lookout self);

        public static event hook_Update Update { add => HookEndpointManager.Add(Find.Method<G.Lookout>("Update"), value); remove => HookEndpointManager.Remove(Find.Method<G.Lookout>("Update"), value); }
    }

    public static class Payphone {
        public delegate void orig_Update(G.Payphone self);
        public delegate void hook_Update(orig_Update orig, G.Payphone self);

        public static event hook_Update Update { add => HookEndpointManager.Add(Find.Method<G.Payphone>("Update"), value); remove => HookEndpointManager.Remove(Find.Method<G.Payphone>("Update"), value); }
    }
}

namespace On.Monocle {
    using Find = On.Celeste.Find;

    public static class Atlas {
        public delegate System.Collections.Generic.List<M.MTexture> orig_GetAtlasSubtextures(M.Atlas self, string key);
        public delegate System.Collections.Generic.List<M.MTexture> hook_GetAtlasSubtextures(orig_GetAtlasSubtextures orig, M.Atlas self, string key);

        public static event hook_GetAtlasSubtextures GetAtlasSubtextures { add => HookEndpointManager.Add(Find.Method<M.Atlas>("GetAtlasSubtextures"), value); remove => HookEndpointManager.Remove(Find.Method<M.Atlas>("GetAtlasSubtextures"), value); }
    }

    public static class Sprite {
        public delegate void orig_ctor_Atlas_string(M.Sprite self, M.Atlas atlas, string path);
        public delegate void hook_ctor_Atlas_string(orig_ctor_Atlas_string orig, M.Sprite self, M.Atlas atlas, string path);

        private static MethodBase Ctor => typeof(M.Sprite).GetConstructor(new[] { typeof(M.Atlas), typeof(string) });

        public static event hook_ctor_Atlas_string ctor_Atlas_string { add => HookEndpointManager.Add(Ctor, value); remove => HookEndpointManager.Remove(Ctor, value); }
    }

    public static class SpriteBank {
        public delegate M.Sprite orig_Create(M.SpriteBank self, string id);
        public delegate M.Sprite hook_Create(orig_Create orig, M.SpriteBank self, string id);
        public delegate M.Sprite orig_CreateOn(M.SpriteBank self, M.Sprite sprite, string id);
        public delegate M.Sprite hook_CreateOn(orig_CreateOn orig, M.SpriteBank self, M.Sprite sprite, string id);

        public static event hook_Create Create { add => HookEndpointManager.Add(Find.Method<M.SpriteBank>("Create"), value); remove => HookEndpointManager.Remove(Find.Method<M.SpriteBank>("Create"), value); }
        public static event hook_CreateOn CreateOn { add => HookEndpointManager.Add(Find.Method<M.SpriteBank>("CreateOn"), value); remove => HookEndpointManager.Remove(Find.Method<M.SpriteBank>("CreateOn"), value); }
    }
}

namespace IL.Celeste {
    using Find = On.Celeste.Find;

    public static class FancyText {
        public static event ILContext.Manipulator Parse { add => HookEndpointManager.Modify(typeof(G.FancyText).GetMethod("Parse"), value); remove => HookEndpointManager.Unmodify(typeof(G.FancyText).GetMethod("Parse"), value); }
    }

    public static class CS06_Campfire {
        public static class Question {
            private static MethodBase Ctor => typeof(G.CS06_Campfire.Question).GetConstructor(new[] { typeof(string) });

            public static event ILContext.Manipulator ctor { add => HookEndpointManager.Modify(Ctor, value); remove => HookEndpointManager.Unmodify(Ctor, value); }
        }
    }
}
