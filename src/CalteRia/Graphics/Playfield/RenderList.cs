/*
 * Gathers sub-layers into prioritized render items and draws them in order each frame. AddLayer,
 * AddSubLayers and AddSubLayer wrap each sub-layer in one or two items and append them through
 * AddItem, and every append or Clear marks the list dirty. Render sorts lazily through
 * CheckRefresh and then walks the items from highest priority down, with insertion order breaking
 * ties. Shadows are drawn either inline before each flat pass or, when a shadow target is set
 * outside editor mode, batched into that target at the shadow item's slot and composited as one
 * texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Helper;
using CalteRia.Scene;
using System;
using System.Collections.Generic;

namespace CalteRia.Graphics.Playfield
{
    public class RenderList
    {
        public bool Is3D { get; set; }
        public bool ShadowsEnabled { get; set; }
        public RenderTarget2D ShadowRenderTarget { get; set; }

        private List<RenderItem> _items = new List<RenderItem>();
        private bool _shouldRefresh;

        public RenderList()
        {
        }

        public void Clear()
        {
            _items.Clear();
            _shouldRefresh = true;
        }

        public void AddLayer(ILayer layer)
        {
            // A layer that declines to render adds no items, and its forced tint is carried onto
            // every item of its sub-layers.
            if (!layer.ShouldRender())
                return;

            AddSubLayers(layer.SubLayers, layer.ForcedTint);
        }

        public void AddSubLayers(IEnumerable<ISubLayer> subLayers, Color? forcedTint = null)
        {
            foreach (var layer in subLayers)
                AddSubLayer(layer, forcedTint);
        }

        public void AddSubLayer(ISubLayer subLayer, Color? forcedTint = null)
        {
            // In 3D mode a flat-capable sub-layer gets a second item with its own flat priority,
            // so one sub-layer can be drawn twice at different depths.
            if (Is3D && subLayer.CanRenderFlat)
                AddItem(new RenderItem(RenderItemCategory.RenderFlat, subLayer, subLayer.GetRenderFlatPriority(), forcedTint));

            AddItem(new RenderItem(RenderItemCategory.Render, subLayer, subLayer.GetRenderPriority(), forcedTint));
        }

        public void AddShadowLayer()
        {
            // The shadow item carries no sub-layer, so Render must never touch SubLayer for this
            // category.
            AddItem(new RenderItem(RenderItemCategory.ShadowLayer, null, Renderer.Singleton.PriorityManager.GetRenderPriority(EngineSettings.Singleton.ShadowPriority), null));
        }

        public void AddItem(RenderItem item)
        {
            // Index records insertion order so the sort can break priority ties deterministically,
            // since List.Sort is not stable.
            item.Index = _items.Count;
            _items.Add(item);

            _shouldRefresh = true;
        }

        private void CheckRefresh()
        {
            if (!_shouldRefresh)
                return;

            _items.Sort((a, b) => {
                // The negated comparison puts higher priorities first; for example, priorities 5,
                // 2, 5 added at indexes 0, 1, 2 end up in the order 0, 2, 1.
                var result = -a.Priority.CompareTo(b.Priority);
                if (result != 0)
                    return result;

                return a.Index.CompareTo(b.Index);
            });
            _shouldRefresh = false;
        }

        public void Render()
        {
            var r = Renderer.Singleton;
            var editorMode = ContextManager.Singleton.EditorMode;
            var s = EngineSettings.Singleton;
            CheckRefresh();

            var shadowRenderTarget = ShadowRenderTarget;

            foreach (var item in _items)
            {
                // This is reset for every item, including to null, so one layer's tint does not
                // carry over to the next item.
                r.ForcedTint = item.ForcedTint;
                switch (item.Type)
                {
                    case RenderItemCategory.RenderFlat:
                        // Inline shadows are used only when the batched path is off, which is in
                        // editor mode or when no target is set.
                        if (ShadowsEnabled && (editorMode || shadowRenderTarget == null))
                            item.SubLayer.RenderShadow();
                        item.SubLayer.RenderFlat();
                        break;
                    case RenderItemCategory.Render:
                        item.SubLayer.Render();
                        break;
                    case RenderItemCategory.ShadowLayer:
                        if (ShadowsEnabled && !editorMode && shadowRenderTarget != null)
                        {
                            // The clear color is switched to transparent while drawing into the
                            // shadow target and restored after Pop.
                            var oldClearColor = r.ClearColor;
                            r.ClearColor = Color.Transparent;
                            r.Push(true, r.CurrentPos, r.CurrentViewport, r.CurrentScale, r.CurrentDepthEnabled, shadowRenderTarget, r.CurrentProjection, null);
                            foreach (var flatItem in _items)
                            {
                                if (flatItem.Type == RenderItemCategory.RenderFlat)
                                    flatItem.SubLayer.RenderShadow();
                            }
                            r.Pop();
                            r.ClearColor = oldClearColor;
                            // The collected shadows are drawn as one texture at the shadow item's
                            // own priority, with their opacity taken from the settings.
                            Renderer.Singleton.DrawTexture(shadowRenderTarget, Vector2.Zero, Vector2.Zero, Scene2d.Active.CurrentCamera.Position2D, Vector2.Zero, ColorHelper.WithAlpha(Color.White, s.ShadowOpacity), item.Priority);
                        }
                        break;
                }
            }
        }
    }
}
