// Stand-in for the game's minimap UI controller with its vanilla dock: opening the map builds
// one icon per passive, scales them and lays them out in one row; it selects, drops and, on a
// click, picks the icon its own row puts under the cursor. The methods ItemDockFix hooks are not
// inlined, so the hooks run wherever they are called from.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class MinimapUIController : MonoBehaviour
{
    // Vanilla spacing of the dock's icons, and their art size, in MPX (game pixels).
    private const float DockSlotMPX = 20f;
    private const float IconMPX = 16f;

    public dfPanel DockPanel;
    public dfSprite DockSprite;
    public dfButton DropItemButton;
    public dfPanel ItemPanel_PC;
    public dfPanel GrabbyPanel;
    public Camera minimapCamera;

    private bool m_active;
    private int m_selectedDockItemIndex = -1;
    private List<Tuple<tk2dSprite, PassiveItem>> dockItems = new List<Tuple<tk2dSprite, PassiveItem>>();
    private List<Tuple<tk2dSprite, PassiveItem>> secondaryDockItems = new List<Tuple<tk2dSprite, PassiveItem>>();

    // Read by the host to show the dock.
    public int SelectedDockItemIndex => m_selectedDockItemIndex;
    public List<Tuple<tk2dSprite, PassiveItem>> DockItems => dockItems;

    private float WorldPerMPX => DockPanel.PixelsToUnits() * Pixelator.Instance.CurrentTileScale;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleState(bool active)
    {
        m_active = active;
        DockPanel.IsVisible = active;
        DeselectDockItem();
        foreach (Tuple<tk2dSprite, PassiveItem> pair in dockItems)
        {
            DestroyIcon(pair.First);
        }
        dockItems.Clear();
        if (!active)
        {
            return;
        }
        foreach (PassiveItem item in GameManager.Instance.PrimaryPlayer.passiveItems)
        {
            AddIcon(item);
        }
        UpdateDockItemSpriteScales();
        ArrangeDockItems(dockItems, DockSprite, 0);
    }

    // Called by the player on a pickup.
    public void AddPassiveItemToDock(PassiveItem item)
    {
        if (!m_active)
        {
            return;
        }
        AddIcon(item);
        UpdateDockItemSpriteScales();
        ArrangeDockItems(dockItems, DockSprite, 0);
    }

    // One row from the dock sprite's left edge, a slot apart, running past the dock when full.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ArrangeDockItems(List<Tuple<tk2dSprite, PassiveItem>> targetDockItems, dfSprite targetDockSprite, int targetIndex)
    {
        Vector3[] corners = targetDockSprite.GetCorners();
        float slot = DockSlotMPX * WorldPerMPX;
        float y = (corners[0].y + corners[2].y) / 2f;
        for (int i = 0; i < targetDockItems.Count; i++)
        {
            tk2dSprite sprite = targetDockItems[i].First;
            var target = new Vector3(corners[2].x + (i + 0.5f) * slot, y, 0f);
            sprite.transform.position = sprite.transform.position + (target - sprite.WorldCenter);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateDockItemSpriteScales()
    {
        foreach (Tuple<tk2dSprite, PassiveItem> pair in dockItems.Concat(secondaryDockItems))
        {
            pair.First.scale = Vector3.one;
            foreach (tk2dSprite outline in SpriteOutlineManager.GetOutlineSprites(pair.First))
            {
                outline.scale = Vector3.one;
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SelectDockItem(int i, int targetPlayerID)
    {
        if (i >= 0 && i < dockItems.Count)
        {
            m_selectedDockItemIndex = i;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeselectDockItem()
    {
        m_selectedDockItemIndex = -1;
    }

    // The player loses the selected passive, and its icon leaves the dock list in place.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropSelectedItem()
    {
        int index = m_selectedDockItemIndex;
        if (index < 0 || index >= dockItems.Count)
        {
            return;
        }
        PassiveItem item = dockItems[index].Second;
        item.Owner.passiveItems.Remove(item);
        item.Owner = null;
        DestroyIcon(dockItems[index].First);
        dockItems.RemoveAt(index);
        m_selectedDockItemIndex = -1;
    }

    // A left click selects the slot of the vanilla row under the cursor.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!m_active || !Input.GetMouseButtonDown(0))
        {
            return;
        }
        Vector3 cursor = minimapCamera.ScreenToWorldPoint(Input.mousePosition);
        float left = DockSprite.GetCorners()[2].x;
        int slot = Mathf.FloorToInt((cursor.x - left) / (DockSlotMPX * WorldPerMPX));
        SelectDockItem(slot, GameManager.Instance.PrimaryPlayer.PlayerIDX);
    }

    private void AddIcon(PassiveItem item)
    {
        tk2dSprite icon = new GameObject(item.name).AddComponent<tk2dSprite>();
        icon.MeshSize = new Vector2(IconMPX * WorldPerMPX, IconMPX * WorldPerMPX);
        icon.transform.parent = DockSprite.transform;
        SpriteOutlineManager.AddOutlineToSprite(icon);
        dockItems.Add(new Tuple<tk2dSprite, PassiveItem>(icon, item));
    }

    private static void DestroyIcon(tk2dSprite icon)
    {
        SpriteOutlineManager.RemoveOutlineFromSprite(icon);
        Object.Destroy(icon.gameObject);
    }
}
