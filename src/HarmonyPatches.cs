using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ItemDockFix
{
    // Patches on vanilla MinimapUIController, keeping the original method intact and only
    // post-processing controller-owned dock state.
    internal static class HarmonyPatches
    {
        /// <summary>
        /// Patch methods in this class are private static, so the lookup must include non-public
        /// statics or GetMethod finds nothing.
        /// </summary>
        private const BindingFlags PrivateStatic = BindingFlags.Static | BindingFlags.NonPublic;

        internal static void Apply(Harmony harmony)
        {
            // Each hook is installed on its own; a vanilla method that cannot be found is only
            // logged, and the remaining hooks still apply.
            Patch(harmony, "ArrangeDockItems", new[] { typeof(List<Tuple<tk2dSprite, PassiveItem>>), typeof(dfSprite), typeof(int) },
                null, "ArrangeDockItemsPostfix");
            Patch(harmony, "ToggleState", new[] { typeof(bool) }, "ToggleStatePrefix", null);
            Patch(harmony, "SelectDockItem", new[] { typeof(int), typeof(int) }, "SelectDockItemPrefix", null);
            Patch(harmony, "DropSelectedItem", Type.EmptyTypes, null, "DropSelectedItemPostfix");
            Patch(harmony, "Update", Type.EmptyTypes, "UpdatePrefix", null);
            Patch(harmony, "UpdateDockItemSpriteScales", Type.EmptyTypes, null, "UpdateDockItemSpriteScalesPostfix");
        }

        /// <summary>
        /// Either prefixName or postfixName may be null. A non-null name must match a private
        /// static method of this class.
        /// </summary>
        private static void Patch(Harmony harmony, string methodName, Type[] paramTypes, string prefixName, string postfixName)
        {
            var original = AccessTools.Method(typeof(MinimapUIController), methodName, paramTypes);
            if (original == null)
            {
                // Fall back to a name-only lookup in case an overload has a different signature.
                original = AccessTools.Method(typeof(MinimapUIController), methodName);
            }
            if (original == null)
            {
                Plugin.Log.LogError("[patch] MinimapUIController." + methodName + " NOT FOUND");
                return;
            }

            var prefix = prefixName == null
                ? null
                : new HarmonyMethod(typeof(HarmonyPatches).GetMethod(prefixName, PrivateStatic));
            var postfix = postfixName == null
                ? null
                : new HarmonyMethod(typeof(HarmonyPatches).GetMethod(postfixName, PrivateStatic));

            harmony.Patch(original, prefix: prefix, postfix: postfix);
            Plugin.Log.LogInfo("[patch] hooked MinimapUIController." + methodName);
        }

        // ------------------------------------------------------------------
        // ArrangeDockItems postfix: runs right after the vanilla arrange pass.
        private static void ArrangeDockItemsPostfix(
            MinimapUIController __instance,
            List<Tuple<tk2dSprite, PassiveItem>> targetDockItems, dfSprite targetDockSprite, int targetIndex)
        {
            // Exceptions are caught so a layout failure never escapes into the vanilla arrange
            // call.
            try
            {
                DockLayout.Apply(__instance, targetDockItems, targetIndex);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("[patch] ArrangeDockItems postfix failed: " + ex);
            }
        }

        // ToggleState(true) is the moment the map panel opens.
        // Reopening the map always lands on the first page.
        private static void ToggleStatePrefix(bool active)
        {
            if (active)
            {
                // The reset happens in a prefix, so anything the vanilla open does already sees
                // page 0.
                DockLayout.CurrentPage = 0;
            }
        }

        // SelectDockItem's index is relative to the full inventory list.
        // The page holding the selected item is made the current page.
        // Non-player selections (other local players in co-op) are never clamped.
        private static void SelectDockItemPrefix(MinimapUIController __instance, ref int i, int targetPlayerID)
        {
            try
            {
                // Only player 0 is handled; other IDs return with i unchanged.
                if (targetPlayerID != 0)
                {
                    return;
                }
                var dockItems = GetDockItems(__instance);
                if (dockItems == null || dockItems.Count == 0)
                {
                    return;
                }

                // A mouse click retargets the selection to the icon nearest the cursor.
                if (UnityEngine.Input.GetMouseButtonDown(0))
                {
                    int clickedIndex = FindNearestIndex(__instance, dockItems);
                    if (clickedIndex >= 0)
                    {
                        // Rewriting the ref argument changes which item vanilla selects, not just
                        // the page. With no icon in reach, the incoming index stands.
                        i = clickedIndex;
                    }
                }

                // A change of inventory size can shrink the page count under a stale page index.
                DockLayout.ClampPage(__instance, dockItems.Count);

                int capacity = DockLayout.Capacity(__instance);
                // Integer division maps the absolute index to its zero-based page: with capacity
                // 12, index 25 is on page 2. A capacity of 0 puts everything on page 0 and avoids
                // dividing by zero.
                int page = capacity > 0 ? i / capacity : 0;
                if (page != DockLayout.CurrentPage)
                {
                    DockLayout.CurrentPage = page;
                    // Clamped again, since an index past the last item can yield a page beyond the
                    // page count.
                    DockLayout.ClampPage(__instance, dockItems.Count);
                    // Re-arranged before vanilla selects, so the selected item is on the visible
                    // page.
                    DockLayout.Apply(__instance, dockItems, 0);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("[patch] SelectDockItem prefix failed: " + ex);
            }
        }

        // Re-arranges the dock after an item was dropped.
        private static void DropSelectedItemPostfix(MinimapUIController __instance)
        {
            try
            {
                var dockItems = GetDockItems(__instance);
                if (dockItems != null && dockItems.Count > 0)
                {
                    DockLayout.Apply(__instance, dockItems, 0);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("[patch] DropSelectedItem postfix failed: " + ex);
            }
        }

        // Keyboard drop (F) and page switching run before the vanilla Update.
        private static void UpdatePrefix(MinimapUIController __instance)
        {
            try
            {
                // Runs every frame, even with the map closed, so the label can hide itself.
                bool mapActive = (bool)Reflect.GetField(__instance, "m_active");
                HandleKeyboard(__instance, mapActive);
                PageLabel.Refresh(__instance, mapActive);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("[patch] keyboard handler failed: " + ex);
            }
        }

        private static void HandleKeyboard(MinimapUIController ui, bool mapActive)
        {
            if (!mapActive)
            {
                return;
            }
            var gm = GameManager.Instance;
            if (gm == null || gm.CurrentGameType != GameManager.GameType.SINGLE_PLAYER)
            {
                return;
            }

            var input = BraveInput.PrimaryPlayerInstance;
            // Only keyboard-and-mouse input; other input devices keep the vanilla handling.
            if (input == null || !input.IsKeyboardAndMouse(false))
            {
                return;
            }

            var dockItems = GetDockItems(ui);
            if (dockItems == null || dockItems.Count == 0)
            {
                return;
            }
            // Runs before any key is checked, so arrows and F never act on a selection left on a
            // hidden page.
            DeselectIfOffPage(ui, dockItems.Count);

            // Up / Down arrow keys switch the visible page.
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                // At most one action per frame: Up/Down wins over Left/Right and F. When both Up
                // and Down are pressed, Down wins.
                ChangePage(ui, dockItems, Input.GetKeyDown(KeyCode.DownArrow) ? 1 : -1);
                return;
            }

            // Left / Right arrow keys move between items on the current page.
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow))
            {
                MoveSelection(ui, dockItems, Input.GetKeyDown(KeyCode.RightArrow) ? 1 : -1);
                return;
            }

            // F drops the selected item, but only while it is actually on the current page.
            if (Input.GetKeyDown(KeyCode.F))
            {
                DropSelected(ui, dockItems);
            }
        }

        // Drops the selected item through the vanilla drop path.
        private static void DropSelected(MinimapUIController ui, List<Tuple<tk2dSprite, PassiveItem>> items)
        {
            // Read from the controller each time, because vanilla code changes it between frames.
            int index = (int)Reflect.GetField(ui, "m_selectedDockItemIndex");
            // A stale selection must never drop an item hidden on another page.
            if (index < 0 || index >= items.Count)
            {
                Plugin.Log.LogInfo("[drop] ignored: nothing selected (index=" + index + ")");
                return;
            }
            if (!DockLayout.IsOnCurrentPage(ui, index, items.Count))
            {
                Plugin.Log.LogInfo("[drop] ignored: selected item is not on the current page");
                return;
            }
            var pair = items[index];
            var item = pair != null ? pair.Second : null;
            if (item == null || item.Owner == null)
            {
                Plugin.Log.LogInfo("[drop] ignored: item or owner is null");
                return;
            }
            if (!item.CanActuallyBeDropped(item.Owner))
            {
                Plugin.Log.LogInfo("[drop] ignored: " + item.name + " cannot be dropped");
                return;
            }
            Plugin.Log.LogInfo("[drop] F: " + item.name + " id=" + item.PickupObjectId);
            // The call goes through the patched method, so DropSelectedItemPostfix also runs.
            ui.DropSelectedItem();
            // Re-arrange right away so the next item takes the freed slot without waiting a frame.
            DockLayout.Apply(ui, items, 0);
        }

        // Moves to the next page; wraps around at both ends.
        private static void ChangePage(MinimapUIController ui, List<Tuple<tk2dSprite, PassiveItem>> items, int direction)
        {
            int pageCount = DockLayout.PageCountFor(ui, items.Count);
            if (pageCount <= 1)
            {
                return;
            }
            // Adding pageCount keeps the result non-negative when going back: page 0 of 3 becomes
            // (0 - 1 + 3) % 3 = 2.
            DockLayout.CurrentPage = (DockLayout.CurrentPage + direction + pageCount) % pageCount;
            DockLayout.Apply(ui, items, 0);
            // Deselect after arranging, because the old selection now sits on a hidden page.
            DeselectIfOffPage(ui, items.Count);
            Plugin.Log.LogInfo("[page] " + (DockLayout.CurrentPage + 1) + "/" + pageCount + ", items=" + items.Count);
        }

        // Steps the selection within the page, wrapping at the page edge.
        // Goes through SelectDockItem.
        private static void MoveSelection(MinimapUIController ui, List<Tuple<tk2dSprite, PassiveItem>> items, int direction)
        {
            int itemCount = items.Count;
            int pageStart = DockLayout.PageStart(ui);
            // The last page may be partial: 30 items, capacity 12 and pageStart 24 give pageSize
            // 6. Mathf.Max guards a pageStart past the item count.
            int pageSize = Mathf.Max(0, Mathf.Min(DockLayout.Capacity(ui), itemCount - pageStart));
            if (pageSize <= 0)
            {
                return;
            }

            int current = (int)Reflect.GetField(ui, "m_selectedDockItemIndex");
            int target;
            if (current < pageStart || current >= pageStart + pageSize)
            {
                // A selection outside this page enters at the first item when moving right and at
                // the last when moving left.
                target = direction > 0 ? pageStart : pageStart + pageSize - 1;
            }
            else
            {
                // Wraps within the page: with pageSize 6, offset 5 moving right gives offset 0.
                target = pageStart + (current - pageStart + direction + pageSize) % pageSize;
            }
            // Going through SelectDockItem also runs SelectDockItemPrefix and the vanilla
            // selection logic. Player ID 0 keeps the prefix active.
            Reflect.CallTyped(ui, "SelectDockItem", new[] { typeof(int), typeof(int) }, target, 0);
            Plugin.Log.LogInfo("[select] " + target + ", page=" + (DockLayout.CurrentPage + 1));
        }

        // Clears the selection when it sits on another page, so a hidden item never stays selected.
        private static void DeselectIfOffPage(MinimapUIController ui, int count)
        {
            int selected = (int)Reflect.GetField(ui, "m_selectedDockItemIndex");
            // A negative index means nothing is selected and is left alone.
            if (selected >= 0 && !DockLayout.IsOnCurrentPage(ui, selected, count))
            {
                Reflect.CallTyped(ui, "DeselectDockItem", Type.EmptyTypes);
            }
        }

        // ------------------------------------------------------------------
        // Icon scaling: the factor is applied to the icon sprites (and their outlines)
        // after the vanilla scale update. A 1.0 factor leaves the sprites alone so the vanilla
        // scale is never disturbed.
        private static void UpdateDockItemSpriteScalesPostfix(MinimapUIController __instance)
        {
            try
            {
                float factor = IconScaleFactor;
                // A tolerance is used because the factor comes from a float config value.
                if (Mathf.Abs(factor - 1f) >= 0.001f)
                {
                    // The factor multiplies the scale the sprite has right now. This postfix runs
                    // right after each vanilla scale update.
                    ScaleList(GetDockItems(__instance), factor);
                    ScaleList(Reflect.GetField(__instance, "secondaryDockItems") as List<Tuple<tk2dSprite, PassiveItem>>, factor);
                }

                // Re-arrange once per factor change while the map is open.
                bool mapActive = (bool)Reflect.GetField(__instance, "m_active");
                // lastAppliedScale starts at 1, so the first factor other than 1 always triggers
                // one re-arrange.
                if (mapActive && Mathf.Abs(factor - lastAppliedScale) > 0.001f)
                {
                    lastAppliedScale = factor;
                    DockLayout.Apply(__instance, GetDockItems(__instance), 0);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("[patch] UpdateDockItemSpriteScales postfix failed: " + ex);
            }
        }

        private static float IconScaleFactor
        {
            get
            {
                float user = Plugin.IconScale != null ? Plugin.IconScale.Value : 1f;
                // This clamp applies on top of the config entry's own range.
                return Mathf.Clamp(user, 0.3f, 1.5f);
            }
        }

        private static void ScaleList(List<Tuple<tk2dSprite, PassiveItem>> list, float factor)
        {
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                var sprite = list[i] != null ? list[i].First : null;
                if (sprite == null)
                {
                    continue;
                }
                Vector3 s = sprite.scale;
                Vector3 target = new Vector3(s.x * factor, s.y * factor, s.z * factor);
                sprite.scale = target;

                if (SpriteOutlineManager.HasOutline(sprite))
                {
                    tk2dSprite[] outlines = SpriteOutlineManager.GetOutlineSprites(sprite);
                    if (outlines != null)
                    {
                        for (int j = 0; j < outlines.Length; j++)
                        {
                            if (outlines[j] != null)
                            {
                                // Outlines get the icon's final scale directly, so the factor is
                                // not applied to them twice.
                                outlines[j].scale = target;
                            }
                        }
                    }
                }
            }
        }

        // Index of the dock icon nearest the mouse cursor, or -1 when none is within reach.
        private static int FindNearestIndex(MinimapUIController ui, List<Tuple<tk2dSprite, PassiveItem>> items)
        {
            Camera camera = ui.minimapCamera;
            dfControl panel = ui.DockPanel;
            if (camera == null || panel == null || items == null)
            {
                return -1;
            }

            float pixelsToUnits = panel.PixelsToUnits();
            if (pixelsToUnits <= 0f)
            {
                return -1;
            }

            // Reach is half of 20 pixels times the tile scale, in world units: tile scale 3 at
            // 0.01 units per pixel gives 0.3.
            float maxDistance = 20f * Pixelator.Instance.CurrentTileScale / 2f * pixelsToUnits;
            Vector3 mouse = camera.ScreenToWorldPoint(Input.mousePosition);
            var cursor = new Vector2(mouse.x, mouse.y);

            int nearest = -1;
            // Only icons strictly closer than the reach count, and ties keep the lower index.
            float nearestDist = maxDistance;
            for (int i = 0; i < items.Count; i++)
            {
                var sprite = items[i] != null ? items[i].First : null;
                if (sprite == null)
                {
                    continue;
                }
                // Only x and y are compared; depth is ignored.
                Vector3 center = sprite.WorldCenter;
                float d = Vector2.Distance(new Vector2(center.x, center.y), cursor);
                if (d < nearestDist)
                {
                    nearestDist = d;
                    nearest = i;
                }
            }
            return nearest;
        }

        private static List<Tuple<tk2dSprite, PassiveItem>> GetDockItems(MinimapUIController ui)
        {
            // Null when the field is absent or holds a different type.
            return Reflect.GetField(ui, "dockItems") as List<Tuple<tk2dSprite, PassiveItem>>;
        }

        /// <summary>
        /// Shared by every controller instance.
        /// </summary>
        private static float lastAppliedScale = 1f;
    }
}
