/*
 * Each test starts a Session from optional config text, drives it with Run commands, and then
 * checks the dock's screen positions, its selection and page, the page label, the log, or the
 * Harmony patch count. The helpers read the live game objects. HookCount counts the patches on the
 * hooked methods, At maps an icon's world centre to screen pixels through the minimap camera,
 * Parked treats a negative screen x as "not on the shown page", and Label fetches the first
 * dfLabel in the UI. Because of `using var`, each session is disposed when its test ends.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ItemDockFix.Tests
{
    // One test a job of ../shared/JOBS.md, through the example host and the loaded plugin. With
    // the default settings the dock panel (x 660-1260, y 40-220 in screen pixels) holds 10 icons
    // a row and 3 rows a page.
    public class JobTests
    {
        /// <summary>
        /// Job01 expects a total of 6 and Job12 a total of 0, and both totals rest on exactly this
        /// list of MinimapUIController methods.
        /// </summary>
        private static readonly string[] Hooked =
        {
            "ArrangeDockItems", "ToggleState", "SelectDockItem", "DropSelectedItem", "Update", "UpdateDockItemSpriteScales",
        };

        internal static int HookCount() => Hooked.Sum(name =>
        {
            // GetPatchInfo gives null for a method that was never patched, which counts as 0. Only
            // prefixes and postfixes are added, so other patch kinds would not show up here.
            Patches info = Harmony.GetPatchInfo(AccessTools.Method(typeof(MinimapUIController), name));
            return info == null ? 0 : info.Prefixes.Count + info.Postfixes.Count;
        });

        /// <summary>
        /// An index into DockItems, where First is the icon sprite. The icon's world centre goes
        /// through the camera's WorldToScreenPoint, so the result is in the same pixels as the
        /// panel bounds 660-1260 and 40-220.
        /// </summary>
        internal static Vector3 At(Session s, int index) =>
            s.Ui.minimapCamera.WorldToScreenPoint(s.Ui.DockItems[index].First.WorldCenter);

        internal static bool Parked(Session s, int index) => At(s, index).x < 0f;

        /// <summary>
        /// This takes the first dfLabel in Controls order, so it relies on the page label being the
        /// only label, or the first one.
        /// </summary>
        internal static dfLabel Label() => GameUIRoot.Instance.Manager.Controls.OfType<dfLabel>().FirstOrDefault();

        [Fact]
        public void Job01_LoadBindsTheConfigFileAndAttachesAllSixHooks()
        {
            // The text sets 7 a row, 12 rows, scale 1.1 and debug hotkeys, and it leaves DebugLog
            // out so that it keeps its default.
            using var s = new Session("# mine\n[Layout]\nItemsPerRow = 7\nRowsPerPage = 12\nIconScale = 1.1\n\n[Debug]\nEnableDebugHotkeys = true\n");
            Assert.Equal(7, Plugin.ItemsPerRow.Value);
            // 12 lies outside the entry's range 1..8.
            Assert.Equal(8, Plugin.RowsPerPage.Value);
            Assert.Equal(1.1f, Plugin.IconScale.Value);
            Assert.False(Plugin.DebugLog.Value);
            Assert.True(Plugin.DebugHotkeys.Value);
            Assert.Equal(6, HookCount());
            // The log line reports RowsPerPage=8, the clamped value, not the 12 written in the
            // file.
            Assert.Contains("ItemDockFix v1.1.1 loaded. ItemsPerRow=7 RowsPerPage=8 IconScale=1.1", s.Log);
        }

        [Fact]
        public void Job02_DockGridWrapsIntoRowsAndPagesInsideThePanel()
        {
            using var s = new Session("[Debug]\nLogLayout = true\n");
            // 45 items at 10 a row and 3 rows give 30 a page, so page 1 shows icons 0-29, icons
            // 30-44 are parked, and there are 2 pages in all.
            s.Run("items 45", "open");
            for (int i = 0; i < 30; i++)
            {
                Assert.InRange(At(s, i).x, 660f, 1260f);
                Assert.InRange(At(s, i).y, 40f, 220f);
            }
            Assert.All(Enumerable.Range(30, 15), i => Assert.True(Parked(s, i)));
            // Icon 10 starts the second row, right above icon 0.
            Assert.Equal(At(s, 0).x, At(s, 10).x, 1);
            Assert.True(At(s, 10).y > At(s, 0).y);
            Assert.Contains("[layout] count=45 page=1/2 visible=30 perRow=10 rows=3/3", s.Log);

            // Page 2 holds icons 30-44, which makes one full row (30-39) and a partial row
            // (40-44).
            s.Run("key DownArrow");
            // The partial row of page 2 (icons 40-44) is centred on the panel.
            Assert.Equal(960f, (At(s, 40).x + At(s, 44).x) / 2f, 1);
            Assert.True(Parked(s, 0));
        }

        [Fact]
        public void Job03_OpeningTheMapGoesBackToPageOne()
        {
            using var s = new Session();
            // After DownArrow the page index is 1, and the close and open that follow must reset
            // it to 0.
            s.Run("items 45", "open", "key DownArrow");
            Assert.Equal(1, DockLayout.CurrentPage);
            s.Run("close", "open");
            Assert.Equal(0, DockLayout.CurrentPage);
            Assert.False(Parked(s, 0));
            Assert.True(Parked(s, 30));
        }

        [Fact]
        public void Job04_UpDownSwitchPagesWrappingAndClearAnOffPageSelection()
        {
            using var s = new Session();
            // 65 items give pages of 30, 30 and 5. Icon 5 is not on page 2, so moving there clears
            // the selection to -1.
            s.Run("items 65", "open", "select 5", "key DownArrow");
            Assert.Equal(1, DockLayout.CurrentPage);
            Assert.Equal(-1, s.Ui.SelectedDockItemIndex);
            Assert.False(Parked(s, 30));
            // Two UpArrow presses go 1 → 0 → 2, wrapping to the last page, and one DownArrow from
            // 2 wraps back to 0.
            s.Run("key UpArrow", "key UpArrow");
            Assert.Equal(2, DockLayout.CurrentPage);
            s.Run("key DownArrow");
            Assert.Equal(0, DockLayout.CurrentPage);
        }

        [Fact]
        public void Job05_LeftRightMoveTheSelectionWithinThePageWrapping()
        {
            using var s = new Session();
            s.Run("items 45", "open", "key DownArrow", "key RightArrow");
            // Nothing selected: Right enters at the page's first icon.
            Assert.Equal(30, s.Ui.SelectedDockItemIndex);
            // Left from icon 30, the page's first, wraps to icon 44, the page's last, and the page
            // does not change.
            s.Run("key LeftArrow");
            Assert.Equal(44, s.Ui.SelectedDockItemIndex);
            Assert.Equal(1, DockLayout.CurrentPage);
        }

        [Fact]
        public void Job06_TheGamesSelectionShowsItsPage()
        {
            using var s = new Session();
            // Icon 40 lies on page index 40/30 = 1, and the label shows it one-based as "2/2".
            s.Run("items 45", "open", "select 40");
            Assert.Equal(1, DockLayout.CurrentPage);
            Assert.Equal(40, s.Ui.SelectedDockItemIndex);
            Assert.False(Parked(s, 40));
            Assert.Equal("2/2", Label().Text);
        }

        [Fact]
        public void Job07_AClickSelectsTheIconNearestTheCursor()
        {
            using var s = new Session();
            s.Run("items 45", "open");
            Vector3 icon = At(s, 23);
            // The game's own row would put slot 3 under this point.
            s.Run(FormattableString.Invariant($"click {icon.x:F0} {icon.y:F0}"));
            Assert.Equal(23, s.Ui.SelectedDockItemIndex);
        }

        [Fact]
        public void Job08_FDropsTheSelectedItemAndEveryDropReLaysTheDock()
        {
            using var s = new Session();
            s.Run("items 45", "open", "select 5");
            // Dropping item 5 moves item 6 into index 5, and the new item 5 must land on the same
            // x as the old slot 5.
            Vector3 slot5 = At(s, 5);
            string sixth = s.Ui.DockItems[6].Second.name;
            s.Run("key F");
            Assert.Equal(44, GameManager.Instance.PrimaryPlayer.passiveItems.Count);
            Assert.Equal(sixth, s.Ui.DockItems[5].Second.name);
            Assert.Equal(slot5.x, At(s, 5).x, 1);

            // The game's own drop button: the icon from page 2 moves up into the page.
            s.Run("select 6", "drop");
            // 44 items become 43, so the item that was at index 30 is now at 29, the last slot of
            // page 1, and is drawn there.
            Assert.Equal(43, s.Ui.DockItems.Count);
            Assert.False(Parked(s, 29));
        }

        [Fact]
        public void Job09_PageLabelSitsAtThePanelsTopRightWhileThereArePages()
        {
            using var s = new Session();
            s.Run("items 45", "open");
            dfLabel label = Label();
            Assert.Equal("1/2", label.Text);
            Assert.True(label.IsVisible);
            Vector3 at = label.GetAbsolutePosition();
            // The right edge of the panel is 660 + 600 = 1260, and the label sits 8 pixels inside
            // it.
            Assert.Equal(660f + 600f - label.Size.x - 8f, at.x, 1);
            Assert.Equal(860f + 8f, at.y, 1);
            s.Run("close");
            Assert.False(label.IsVisible);
            s.Run("open");
            Assert.True(label.IsVisible);
        }

        [Fact]
        public void Job10_IconScaleAppliesToIconsAndOutlines()
        {
            using var s = new Session("[Layout]\nIconScale = 1.1\n");
            s.Run("items 3", "open");
            tk2dSprite icon = s.Ui.DockItems[0].First;
            Assert.Equal(1.1f, icon.scale.x, 3);
            Assert.Equal(1.1f, SpriteOutlineManager.GetOutlineSprites(icon)[0].scale.x, 3);
            // Laid out after scaling: the three icons stay centred on the panel.
            Assert.Equal(960f, At(s, 1).x, 1);
            // Set back to 1 while the map is open: the next scale update re-lays the icons.
            Vector3 slot = At(s, 0);
            // The entry is changed in place and the scale update is called by hand, so the dock is
            // re-laid without reopening the map.
            Plugin.IconScale.Value = 1f;
            s.Ui.UpdateDockItemSpriteScales();
            Assert.Equal(1f, icon.scale.x, 3);
            Assert.Equal(slot.x, At(s, 0).x, 1);
            Assert.Equal(slot.y, At(s, 0).y, 1);
        }

        [Fact]
        public void Job11_DebugHotkeysGrantAndDumpTheLiveDock()
        {
            using var s = new Session("[Debug]\nEnableDebugHotkeys = true\n");
            // F6 grants one item, so the dock goes from 45 to 46 icons.
            s.Run("items 45", "open", "key F6");
            Assert.Equal(46, s.Ui.DockItems.Count);
            // F8, F9 and F10 each write one of the dump lines that the asserts below look for in
            // the log.
            s.Run("key F8", "key F9", "key F10");
            Assert.Contains("dockItems.Count = 46", s.Log);
            Assert.Contains("[45] name=" + s.Ui.DockItems[45].Second.name, s.Log);
            Assert.Contains("registered passive pickups = 133 / database objects = 140", s.Log);
            Assert.Contains("[probe] forced rearrange, count=46", s.Log);
        }

        [Fact]
        public void Job12_UnloadRemovesTheHooksAndLeavesTheGamesLayout()
        {
            using var s = new Session();
            // Unloading before the map opens means that only the game's own layout runs.
            s.Run("unload", "items 45", "open");
            Assert.Equal(0, HookCount());
            // The game's own row: 60 pixels apart from the dock's left edge, nothing parked.
            Assert.Equal(660f + 30f + 44 * 60f, At(s, 44).x, 1);
            // With the hooks gone, IconScale is no longer applied and the sprite keeps a scale of
            // 1.
            Assert.Equal(1f, s.Ui.DockItems[0].First.scale.x);
        }
    }
}
