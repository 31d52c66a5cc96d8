using System;
using System.Collections.Generic;
using UnityEngine;

namespace ItemDockFix
{
    // Pure layout math for the minimap dock (the hold-Tab item bar).
    // The grid is clamped to the usable width, wrapped into rows, paged when the panel cannot
    // hold another row, and derived from the dock's actual corners instead of one fixed grid cell.
    internal static class DockLayout
    {
        // Sizes in dfControl units (MPX); world sizes are these times CellWorldSize.
        private const float MinCellMPX = 15.0f;
        private const float IdealCellMPX = 18.0f;
        private const float SideMarginMPX = 6.0f;
        private const float MinBottomMarginMPX = 2.0f;
        // Runtime guardrail for a player config typo.
        private const int MaxItemsPerRow = 32;
        private const int MaxRowsPerPage = 8;

        /// <summary>
        /// Far off-screen spot for icons on other pages, so they are hidden without being destroyed
        /// or detached.
        /// </summary>
        private static readonly Vector3 ParkedPosition = new Vector3(-5000f, -5000f, 0f);

        /// <summary>
        /// Zero-based page index. Only ClampPage brings it back into range, and Apply calls that
        /// before every layout.
        /// </summary>
        internal static int CurrentPage;
        private static string lastLayoutLog;
        private static bool loggedFallback;

        /// <summary>
        /// Before the config entry is bound this falls back to 3 rows. Any value is clamped to
        /// 1..8.
        /// </summary>
        internal static int RowsPerPageValue =>
            Mathf.Clamp(Plugin.RowsPerPage != null ? Plugin.RowsPerPage.Value : 3, 1, MaxRowsPerPage);

        // ItemsPerRow is a preferred/maximum width. It is always reduced at runtime to what
        // the actual dock width can hold; 0 means "as many as fit".
        internal static int ResolvePerRow(MinimapUIController ui)
        {
            // A missing config entry counts as 0, which means "as many as fit". Values above 32
            // are cut to 32.
            int configured = Plugin.ItemsPerRow != null ? Plugin.ItemsPerRow.Value : 0;
            configured = Mathf.Clamp(configured, 0, MaxItemsPerRow);

            float barMPX = BarWidthMPX(ui);
            if (barMPX <= 0f)
                return configured > 0 ? configured : 12;

            float usableMPX = barMPX - 2f * SideMarginMPX;
            // Example: a 200 MPX bar leaves 188 usable, and 188 / 18 = 10.4, so 10 columns. A
            // configured 12 then gives 10.
            int maxFitting = Mathf.Max(1, Mathf.FloorToInt(usableMPX / IdealCellMPX));
            return configured > 0 ? Mathf.Min(configured, maxFitting) : maxFitting;
        }

        // Pitch = MPX per item column, spread across the usable bar width.
        internal static float PitchMPX(MinimapUIController ui)
        {
            int perRow = Mathf.Max(1, ResolvePerRow(ui));
            float barMPX = BarWidthMPX(ui);
            if (barMPX <= 0f)
                return IdealCellMPX;

            // Avoid negative pitches on a pathological small bar.
            float usableMPX = Mathf.Max(perRow, barMPX - 2f * SideMarginMPX);
            // Because perRow never exceeds floor(usable / 18), this is normally at least 18.
            // Example: 188 / 10 = 18.8 MPX.
            float pitch = usableMPX / perRow;
            // Only reached when a single column is forced onto a tiny bar. Example: a 20 MPX bar
            // gives 8 usable, raised to 15.
            if (pitch < MinCellMPX) pitch = MinCellMPX;
            if (float.IsNaN(pitch) || float.IsInfinity(pitch) || pitch <= 0f) return MinCellMPX;
            return pitch;
        }

        // Number of rows that physically fit vertically inside the dock panel, capped by the config.
        internal static int EffectiveRows(MinimapUIController ui)
        {
            int configured = RowsPerPageValue;
            float cellWorld = CellWorldSize(ui != null ? ui.DockPanel : null);
            if (cellWorld <= 0f) return configured;

            float availableWorld = PanelHeightWorld(ui);
            if (availableWorld <= 0f) return configured;

            float pitchWorld = PitchMPX(ui) * cellWorld;
            if (pitchWorld <= 0f || float.IsNaN(pitchWorld) || float.IsInfinity(pitchWorld)) return configured;

            // Two cell sizes of height are held back before counting rows. A panel too short for
            // even one row still yields 1.
            int verticalRows = Mathf.FloorToInt((availableWorld - 2f * cellWorld) / pitchWorld);
            if (verticalRows < 1) verticalRows = 1;
            // The result is the smallest of the config value, 8 and what physically fits, and
            // never below 1.
            return Mathf.Clamp(configured, 1, Mathf.Min(MaxRowsPerPage, verticalRows));
        }

        internal static int Capacity(MinimapUIController ui) =>
            Mathf.Max(1, ResolvePerRow(ui) * EffectiveRows(ui));

        internal static int PageCountFor(MinimapUIController ui, int count)
        {
            int cap = Capacity(ui);
            // Ceiling division, e.g. 25 items with capacity 10 gives 3 pages. Zero items still
            // gives 1 page.
            return Mathf.Max(1, (count + cap - 1) / cap);
        }

        internal static int PageStart(MinimapUIController ui) =>
            CurrentPage * Capacity(ui);

        internal static void ClampPage(MinimapUIController ui, int count)
        {
            int pages = PageCountFor(ui, count);
            if (CurrentPage < 0) CurrentPage = 0;
            // There is always at least one page, so this lands in 0..pages-1. It pulls the page
            // back when items shrink the count.
            if (CurrentPage >= pages) CurrentPage = pages - 1;
        }

        internal static bool IsOnCurrentPage(MinimapUIController ui, int index, int count)
        {
            int start = PageStart(ui);
            // The index < count test keeps the empty tail slots of the last page from counting as
            // on the page.
            return index >= start && index < start + Capacity(ui) && index < count;
        }

        // ---- geometry (all relative to the dock panel tile scale) -----------------

        // World units per MPX for this panel.
        private static float CellWorldSize(dfControl panel)
        {
            if (panel == null || Pixelator.Instance == null) return 0f;
            return panel.PixelsToUnits() * Pixelator.Instance.CurrentTileScale;
        }

        // Width of a control in MPX, derived from its actual world corners.
        private static float WidthMPX(dfControl control, float cellWorld)
        {
            if (control == null || cellWorld <= 0f) return 0f;
            Vector3[] c = control.GetCorners();
            if (c == null || c.Length < 3) return 0f;
            // Corner 2 is taken as the left edge and corner 1 as the right, so their x difference
            // is the world width. Dividing by world units per MPX converts it to MPX.
            float width = (c[1].x - c[2].x) / cellWorld;
            if (float.IsNaN(width) || float.IsInfinity(width) || width <= 0f) return 0f;
            return width;
        }

        // Usable panel height along the world Y axis, derived the same way.
        private static float PanelHeightWorld(MinimapUIController ui)
        {
            if (ui == null || ui.DockPanel == null) return 0f;
            Vector3[] c = ui.DockPanel.GetCorners();
            if (c == null || c.Length < 3) return 0f;
            // Corner 0 minus corner 2 in y gives the height in world units, not MPX.
            float h = c[0].y - c[2].y;
            if (float.IsNaN(h) || float.IsInfinity(h) || h <= 0f) return 0f;
            return h;
        }

        // The dock sprite's width in MPX, used to derive PitchMPX.
        private static float BarWidthMPX(MinimapUIController ui)
        {
            if (ui == null || ui.DockPanel == null) return 0f;
            float cellWorld = CellWorldSize(ui.DockPanel);
            if (cellWorld <= 0f) return 0f;
            float barMPX = WidthMPX(ui.DockSprite, cellWorld);
            if (barMPX > 0f && barMPX > cellWorld * 40f) return barMPX; // sanity: not 0, not absurd
            return 0f;
        }

        // Applies the page's items to their slots.
        internal static void Apply(MinimapUIController ui, List<Tuple<tk2dSprite, PassiveItem>> items, int targetIndex)
        {
            if (ui == null || items == null || items.Count == 0) return;
            // Only calls with targetIndex 0 are laid out. Any other index returns without moving a
            // sprite.
            if (targetIndex != 0) return;

            dfControl panel = ui.DockPanel;
            if (panel == null || Pixelator.Instance == null) return;

            float cellWorld = CellWorldSize(panel);
            if (cellWorld <= 0f) return;

            int total = items.Count;
            // This must run before start is computed. Otherwise a page left over from a larger
            // count would start past the end, pageN would be 0 and every icon would be parked.
            ClampPage(ui, total);

            int perRow = Mathf.Max(1, ResolvePerRow(ui));
            int rows = EffectiveRows(ui);
            int capacity = perRow * rows;
            int start = CurrentPage * capacity;
            // Example: capacity 10, total 25, page 2 gives min(10, 5) = 5 visible icons.
            int pageN = Mathf.Max(0, Mathf.Min(capacity, total - start));

            Vector3[] c = panel.GetCorners();
            if (c == null || c.Length < 3) return;

            float barLeft  = c[2].x;                       // left edge, world
            float barDown  = c[2].y;                       // bottom edge, world
            float barRight = c[1].x;
            float barCenX  = (barLeft + barRight) * 0.5f;

            float barMPX = BarWidthMPX(ui);
            if (barMPX <= 0f)
            {
                if (!loggedFallback)
                {
                    loggedFallback = true;
                    Plugin.Log.LogWarning("[layout] DockSprite width unavailable, using fixed spacing");
                }
                // This fallback width only feeds the debug log line. The pitch comes from
                // PitchMPX.
                barMPX = perRow * IdealCellMPX;
            }

            float pitchMPX   = PitchMPX(ui);
            float pitchWorld = pitchMPX * cellWorld;
            if (float.IsNaN(pitchWorld) || float.IsInfinity(pitchWorld) || pitchWorld <= 0f) return;

            float gridW = perRow * pitchWorld;

            // Rows stack upward from the panel bottom; half of the unused height becomes the bottom margin.
            float panelH  = PanelHeightWorld(ui);
            float unusedH = panelH - rows * pitchWorld;
            if (unusedH < 0f) unusedH = 0f;
            // The bottom margin is half the spare height, but never less than 2 MPX.
            float bottomMargin = Mathf.Max(MinBottomMarginMPX * cellWorld, unusedH * 0.5f);
            float gridBottom = barDown + bottomMargin;

            int moved = 0;
            for (int i = 0; i < total; i++)
            {
                tk2dSprite spr = items[i] != null ? items[i].First : null;
                if (spr == null) continue;

                try
                {
                    // Anything outside the current page is parked, never destroyed,
                    // so returning to the page restores the exact same slots.
                    if (i < start || i >= start + pageN)
                    {
                        // The position is written only when it differs, so parked icons are not
                        // touched on every frame.
                        if (spr.transform.position != ParkedPosition)
                            spr.transform.position = ParkedPosition;
                        continue;
                    }

                    int local = i - start;
                    int row   = local / perRow;
                    int col   = local % perRow;

                    // Row lengths are inferred from this page, so a partial last row remains centered.
                    int rowLen = Mathf.Min(perRow, pageN - row * perRow);
                    float rowLeft = barCenX - rowLen * pitchWorld * 0.5f;
                    float tx = rowLeft + (col + 0.5f) * pitchWorld;
                    float ty = gridBottom + (row + 0.5f) * pitchWorld;

                    Vector3 cur = spr.WorldCenter;
                    // The shift is the gap between the target and the sprite's visual WorldCenter.
                    // This places the centre on the slot whatever the sprite's pivot.
                    float mx = tx - cur.x;
                    float my = ty - cur.y;
                    // Icons already in their slot are skipped, so "moved" counts only real moves.
                    if (Mathf.Abs(mx) < 0.0001f && Mathf.Abs(my) < 0.0001f) continue;

                    spr.transform.position = spr.transform.position + new Vector3(mx, my, 0f);
                    moved++;
                }
                catch (Exception e)
                {
                    // One bad sprite (destroyed/detached) must not stop the rest nor the game.
                    Plugin.Log.LogWarning("[layout] skipped one icon: " + e.Message);
                }
            }

            if (Plugin.DebugLog != null && Plugin.DebugLog.Value)
            {
                // The change key holds only these five values. A change in pitch or geometry alone
                // does not log a new line.
                string line = string.Format("{0}|{1}|{2}|{3}|{4}",
                    perRow, rows, CurrentPage, total, moved);
                // Log on change only: one line per frame would drown the log.
                if (line != lastLayoutLog)
                {
                    lastLayoutLog = line;
                    Plugin.Log.LogInfo(
                        $"[layout] count={total} page={CurrentPage + 1}/{PageCountFor(ui, total)} visible={pageN} perRow={perRow} rows={rows}/{RowsPerPageValue} pitch={pitchWorld:F3} barW={barMPX:F1}MPX panelW={(barRight - barLeft)/cellWorld:F1}MPX gridW={gridW:F2} gridBottom={gridBottom:F2} moved={moved}");
                }
            }
        }
    }
}
