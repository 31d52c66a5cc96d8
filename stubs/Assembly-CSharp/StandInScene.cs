// Stand-in only: the game's scene that the example host and the tests run ItemDockFix in. A
// 1920x1080 screen at tile scale 3, one camera at 0.01 world units a pixel, a UI manager with a
// font, a single keyboard-and-mouse player, an item database and the minimap's dock.
using UnityEngine;

public static class StandInScene
{
    public static MinimapUIController Load()
    {
        // A new scene: whatever the last one left is destroyed.
        Object.DestroyAll();
        Screen.width = 1920;
        Screen.height = 1080;
        Pixelator.Instance = new Pixelator { CurrentTileScale = 3f };

        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        camera.orthographicSize = 5.4f;
        dfGUIManager manager = new GameObject("GUI Root").AddComponent<dfGUIManager>();
        manager.RenderCamera = camera;
        manager.DefaultFont = new dfFontBase();
        manager.transform.position = camera.ScreenToWorldPoint(new Vector3(0f, Screen.height, 0f));
        GameUIRoot.Instance = new GameUIRoot { Manager = manager };

        GameManager.Instance = new GameManager
        {
            CurrentGameType = GameManager.GameType.SINGLE_PLAYER,
            PrimaryPlayer = new GameObject("Player").AddComponent<PlayerController>(),
        };
        BraveInput.PrimaryPlayerInstance = new BraveInput();
        PickupObjectDatabase.Instance = LoadDatabase();

        MinimapUIController ui = new GameObject("Minimap UI").AddComponent<MinimapUIController>();
        ui.minimapCamera = camera;
        ui.DockPanel = AddControl<dfPanel>(manager, null, "DockPanel", 660, 860, 600, 180);
        ui.DockPanel.IsVisible = false;
        ui.DockSprite = AddControl<dfSprite>(manager, ui.DockPanel, "DockSprite", 0, 120, 600, 60);
        ui.DropItemButton = AddControl<dfButton>(manager, ui.DockPanel, "DropItemButton", 480, 0, 120, 30);
        ui.ItemPanel_PC = AddControl<dfPanel>(manager, null, "ItemPanel_PC", 1400, 200, 400, 560);
        ui.GrabbyPanel = AddControl<dfPanel>(manager, null, "GrabbyPanel", 0, 0, 400, 200);
        Minimap.Instance = new Minimap { UIMinimap = ui };
        return ui;
    }

    // 140 entries: every 20th is not a passive, and a few passives have a negative id, are
    // hidden from the inventory, or cannot be dropped.
    private static PickupObjectDatabase LoadDatabase()
    {
        var database = new PickupObjectDatabase();
        for (int id = 0; id < 140; id++)
        {
            PickupObject entry = id % 20 == 19
                ? new GameObject("gun_" + id).AddComponent<PickupObject>()
                : new GameObject(string.Format("passive_{0:D3}", id)).AddComponent<PassiveItem>();
            entry.PickupObjectId = id % 30 == 28 ? -1 : id;
            entry.CanBeDropped = id % 10 != 3;
            entry.encounterTrackable = new EncounterTrackable { SuppressInInventory = id % 25 == 24 };
            database.Objects.Add(entry);
        }
        return database;
    }

    private static T AddControl<T>(dfGUIManager manager, dfControl parent, string name,
        float x, float y, float width, float height)
        where T : dfControl, new()
    {
        T control = manager.AddControl<T>();
        control.name = name;
        if (parent != null)
        {
            control.transform.parent = parent.transform;
        }
        control.Size = new Vector2(width, height);
        control.RelativePosition = new Vector3(x, y, 0f);
        return control;
    }
}
