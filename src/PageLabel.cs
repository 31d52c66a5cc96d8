/*
 * Shows a "current/total" page indicator over the dock panel's top-right corner. Refresh runs
 * every frame from the Update prefix and hides the label unless the map is open, the dock has
 * items, the game is single-player and there is more than one page. Otherwise it builds the label
 * on demand through Ensure, rewrites the text only when it changes, and places the label against
 * the panel, clamped to the screen. The four static fields hold that state between frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ItemDockFix
{
    // "Page N/M" indicator drawn over the dock panel's top-right corner.
    internal static class PageLabel
    {
        /// <summary>
        /// The single reused label; Ensure rebuilds it if it reads null after creation.
        /// </summary>
        private static dfLabel label;
        private static bool created;
        /// <summary>
        /// Never reset, so the missing-font warning is logged at most once.
        /// </summary>
        private static bool waitedForFont;
        /// <summary>
        /// Text last written to the label; null forces the next Refresh to write and lay out again.
        /// </summary>
        private static string lastText;

        internal static void Ensure(MinimapUIController ui)
        {
            // The label went away after creation: clear the flags so a new one is built below.
            if (created && label == null)
            {
                created = false;
                lastText = null;
            }
            if (created)
            {
                return;
            }

            dfGUIManager manager = ResolveManager(ui);
            if (manager == null)
            {
                return;
            }

            // Font comes from the chosen manager, else from GameUIRoot's manager.
            dfFontBase font = manager.DefaultFont;
            if (font == null && GameUIRoot.Instance != null && GameUIRoot.Instance.Manager != null)
            {
                font = GameUIRoot.Instance.Manager.DefaultFont;
            }
            if (font == null)
            {
                // No font available yet: warn once and retry on the next refresh.
                if (!waitedForFont)
                {
                    waitedForFont = true;
                    if (Plugin.Log != null)
                    {
                        Plugin.Log.LogWarning("[label] dfGUI font not ready yet, will retry");
                    }
                }
                return;
            }

            // Placeholder text plus PerformLayout gives the auto-sized label a real Size before
            // Refresh positions it.
            label = manager.AddControl<dfLabel>();
            label.Font = font;
            label.TextScale = 2f;
            label.AutoSize = true;
            label.Pivot = dfPivotPoint.TopLeft;
            label.Color = Color.white;
            label.IsLocalized = false;
            label.Text = "1/1";
            label.PerformLayout();
            label.BringToFront();
            // Reset so the first Refresh after creation always writes the actual page text.
            created = true;
            lastText = null;
            if (Plugin.Log != null)
            {
                Plugin.Log.LogInfo("[label] created manager=" + manager.name + " size=" + label.Size);
            }
        }

        internal static void Refresh(MinimapUIController ui, bool mapActive)
        {
            try
            {
                // Any of these means there is nothing to page through, so the label is hidden but
                // kept.
                if (!mapActive
                    || ui == null
                    || ui.DockPanel == null
                    || !(Reflect.GetField(ui, "dockItems") is List<Tuple<tk2dSprite, PassiveItem>> dockItems)
                    || dockItems.Count == 0)
                {
                    Hide();
                    return;
                }

                GameManager gm = GameManager.Instance;
                if (gm == null || gm.CurrentGameType != GameManager.GameType.SINGLE_PLAYER)
                {
                    Hide();
                    return;
                }

                int pageCount = DockLayout.PageCountFor(ui, dockItems.Count);
                // A single page needs no indicator.
                if (pageCount <= 1)
                {
                    Hide();
                    return;
                }

                Ensure(ui);
                // Ensure may still lack a manager or font; it is retried on the next frame.
                if (!created || label == null)
                {
                    return;
                }

                // CurrentPage is zero-based, so page 0 of 3 shows "1/3".
                string text = (DockLayout.CurrentPage + 1) + "/" + pageCount;
                // Refresh runs every frame; relayout only when the text really changes.
                if (text != lastText)
                {
                    label.Text = text;
                    label.PerformLayout();
                    lastText = text;
                }

                Vector3 panelPos = ui.DockPanel.GetAbsolutePosition();
                Vector2 screen = label.GUIManager != null
                    ? label.GUIManager.GetScreenSize()
                    : new Vector2(1920f, 1080f);
                // Right-aligned with an 8 px margin: a panel at x=100 and 600 wide with a 40 px
                // label gives x = 100 + 600 - 40 - 8 = 652.
                float x = panelPos.x + ui.DockPanel.Width - label.Size.x - 8f;
                float y = panelPos.y + 8f;

                // Never draw off screen, and never push a NaN/Infinity absolute position back into dfGUI.
                if (float.IsNaN(x) || float.IsNaN(y) || float.IsInfinity(x) || float.IsInfinity(y))
                {
                    Hide();
                    return;
                }
                // Keeps a 4 px screen margin; on a 1920 screen with a 40 px label maxX is 1876,
                // and the floor at 4 keeps the Clamp range from inverting.
                float maxX = screen.x - label.Size.x - 4f;
                float maxY = screen.y - label.Size.y - 4f;
                if (maxX < 4f) maxX = 4f;
                if (maxY < 4f) maxY = 4f;
                x = Mathf.Clamp(x, 4f, maxX);
                y = Mathf.Clamp(y, 4f, maxY);

                label.RelativePosition = new Vector3(x, y, 0f);
                label.IsVisible = true;
                label.BringToFront();
            }
            catch (Exception ex)
            {
                // On any failure the label is hidden and only the message is logged.
                Hide();
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogError("[label] refresh failed: " + ex.Message);
                }
            }
        }

        // Prefers GameUIRoot's manager and falls back to the dock panel's own manager.
        private static dfGUIManager ResolveManager(MinimapUIController ui)
        {
            if (GameUIRoot.Instance != null && GameUIRoot.Instance.Manager != null)
            {
                return GameUIRoot.Instance.Manager;
            }
            if (ui != null && ui.DockPanel != null)
            {
                return ui.DockPanel.GUIManager;
            }
            return null;
        }

        /// <summary>
        /// Only hides; the control is kept for reuse.
        /// </summary>
        private static void Hide()
        {
            if (created && label != null)
            {
                label.IsVisible = false;
            }
        }
    }
}
