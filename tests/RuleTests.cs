using UnityEngine;
using Xunit;
using static ItemDockFix.Tests.JobTests;

namespace ItemDockFix.Tests
{
    // The rules and branches the jobs rest on: the grid's size against the settings and the
    // dock, pages, and the guards of selection, drop, label and hotkeys.
    public class RuleTests
    {
        [Theory]
        [InlineData(0, 10)]  // as many as the 600-pixel dock sprite holds
        [InlineData(7, 7)]
        [InlineData(20, 10)] // the fitting value wins when it is narrower
        public void ItemsPerRowIsCappedByTheDockWidth(int configured, int expected)
        {
            using var s = new Session();
            Plugin.ItemsPerRow.Value = configured;
            Assert.Equal(expected, DockLayout.ResolvePerRow(s.Ui));
        }

        [Theory]
        [InlineData(2, 2)]
        [InlineData(8, 3)]   // the 180-pixel panel holds three rows
        public void RowsPerPageIsCappedByThePanelHeight(int configured, int expected)
        {
            using var s = new Session();
            Plugin.RowsPerPage.Value = configured;
            Assert.Equal(expected, DockLayout.EffectiveRows(s.Ui));
        }

        [Fact]
        public void PagesAreCountedClampedAndHoldOnlyTheirItems()
        {
            using var s = new Session();
            Assert.Equal(1, DockLayout.PageCountFor(s.Ui, 0));
            Assert.Equal(1, DockLayout.PageCountFor(s.Ui, 30));
            Assert.Equal(2, DockLayout.PageCountFor(s.Ui, 31));

            DockLayout.CurrentPage = 5;
            DockLayout.ClampPage(s.Ui, 45);
            Assert.Equal(1, DockLayout.CurrentPage);
            Assert.False(DockLayout.IsOnCurrentPage(s.Ui, 29, 45));
            Assert.True(DockLayout.IsOnCurrentPage(s.Ui, 30, 45));
            // A tail slot past the last item is not on the page.
            Assert.False(DockLayout.IsOnCurrentPage(s.Ui, 44, 44));
            DockLayout.CurrentPage = -1;
            DockLayout.ClampPage(s.Ui, 45);
            Assert.Equal(0, DockLayout.CurrentPage);
        }

        [Fact]
        public void SelectionIsLeftToTheGameForOtherPlayersControllersAndMissedClicks()
        {
            using var s = new Session();
            s.Run("items 45", "open");
            // A co-op player's selection does not turn the page.
            s.Ui.SelectDockItem(40, 1);
            Assert.Equal(0, DockLayout.CurrentPage);
            BraveInput.PrimaryPlayerInstance.KeyboardAndMouse = false;
            s.Run("key DownArrow");
            Assert.Equal(0, DockLayout.CurrentPage);
            // No icon within reach: the game's own slot under the cursor stands.
            s.Run("click 700 300");
            Assert.Equal(0, s.Ui.SelectedDockItemIndex);
        }

        [Fact]
        public void FDropsNothingUnselectedOrUndroppable()
        {
            using var s = new Session();
            s.Run("items 45", "open", "key F");
            Assert.Contains("[drop] ignored: nothing selected (index=-1)", s.Log);
            // passive_003 is one of the database's items that cannot be dropped.
            s.Run("select 3", "key F");
            Assert.Contains("[drop] ignored: passive_003 cannot be dropped", s.Log);
            Assert.Equal(45, s.Ui.DockItems.Count);
        }

        [Fact]
        public void LabelStaysHiddenWithOnePage()
        {
            using var s = new Session();
            s.Run("items 30", "open");
            dfLabel label = Label();
            Assert.True(label == null || !label.IsVisible);
        }

        [Fact]
        public void GrantsStopWhenThePoolRunsDry()
        {
            using var s = new Session("[Debug]\nEnableDebugHotkeys = true\n");
            // 125 passives can show in the dock; 120 are owned, so F11 finds 5.
            s.Run("items 120", "open", "key F11");
            Assert.Equal(125, s.Ui.DockItems.Count);
            Assert.Contains("[probe] granted 5 passive(s)", s.Log);
        }

        [Fact]
        public void HotkeysDoNothingWhenDisabled()
        {
            using var s = new Session();
            s.Run("items 5", "open", "key F7", "key F8");
            Assert.Equal(5, s.Ui.DockItems.Count);
            Assert.DoesNotContain("DOCK DUMP", s.Log);
        }
    }
}
