/*
 * Hooks PlayerSprite rendering so that a CelesteNet ghost whose player sent an enabled config is
 * drawn through FxEeveeNetGrading with a colour grade built from that config's palette. One grade
 * texture is made on first use and rewritten for each such ghost before its draw. The sprite batch
 * is restarted with the effect around the original render and then restarted without it, keeping
 * the same transform.
 */
using System;
using Celeste.Mod.CelesteNet;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.Eevee_Skinmod {
    public partial class EeveeModule {
        private ColorGradeManager netPalette;

        /*Draws another player's ghost through the net shader with the palette that player sent. Every other sprite is drawn as before.
         */
        private void onPlayerSpriteRenderCelestenet(On.Celeste.PlayerSprite.orig_Render orig, PlayerSprite self) {
            EeveeConfig config = null;
            foreach (Ghost ghost in Engine.Scene.Tracker.GetEntities<Ghost>()) {
                if (ghost.Sprite == self) {
                    CelesteNetEeveeComponent.Instance?.Configs.TryGetValue(ghost.PlayerID, out config);
                }
            }
            if (config == null || !config.Enabled) {
                orig(self);
                return;
            }
            netPalette ??= new ColorGradeManager();
            // The dash slot is clamped to 0..4, the five colours each part holds, so Dash 7 uses
            // slot 4 and -1 uses slot 0.
            netPalette.writeColor(config.palette, Math.Min(Math.Max(config.Dash, 0), 4));
            Engine.Graphics.GraphicsDevice.Textures[1] = netPalette.colorGrade;
            FxEeveeNetGrading.CurrentTechnique = FxEeveeNetGrading.Techniques["ColorGrade"];
            // The batch's private transform is read through DynData so both restarted batches draw
            // with the same camera.
            Matrix transformMatrix = (Matrix)new DynData<SpriteBatch>(Draw.SpriteBatch)["transformMatrix"];
            Draw.SpriteBatch.End();
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, FxEeveeNetGrading, transformMatrix);
            orig(self);
            Draw.SpriteBatch.End();
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, null, transformMatrix);
        }
    }
}
