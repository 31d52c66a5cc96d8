// The example host: loads the stand-in game's scene, creates the plugin the way BepInEx does,
// then runs one frame a command (the plugin's Update, then the minimap controller's).
using System;
using System.Globalization;
using ItemDockFix;
using UnityEngine;

public sealed class Host
{
    public readonly MinimapUIController Minimap;
    private readonly Plugin plugin;

    public Host()
    {
        Minimap = StandInScene.Load();
        // The loader's way: a component on a GameObject, so Awake runs inside AddComponent.
        plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    // Runs one command as one frame; false once the run is to end.
    public bool Execute(string line)
    {
        string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        KeyCode key = KeyCode.None;
        bool click = false;
        Vector3 mouse = Input.mousePosition;
        try
        {
            switch (words[0])
            {
                case "items":
                    PickUp(int.Parse(words[1]));
                    break;
                case "open":
                case "close":
                    Minimap.ToggleState(words[0] == "open");
                    break;
                case "select":
                    Minimap.SelectDockItem(int.Parse(words[1]), 0);
                    break;
                case "click":
                    click = true;
                    mouse = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture),
                        float.Parse(words[2], CultureInfo.InvariantCulture), 0f);
                    break;
                case "key":
                    key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                    break;
                case "drop":
                    Minimap.DropSelectedItem();
                    break;
                case "frame":
                case "show":
                    break;
                case "unload":
                    Unload();
                    break;
                case "quit":
                    // Program unloads the plugin once the commands end, by quit or end of input.
                    return false;
                default:
                    Console.WriteLine("[host] unknown command: " + words[0]);
                    return true;
            }
        }
        catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is ArgumentException)
        {
            Console.WriteLine("[host] bad arguments: " + line);
            return true;
        }
        Input.BeginFrame(key, click, mouse);
        if (plugin != null)
        {
            plugin.SendMessage("Update");
        }
        Minimap.SendMessage("Update");
        if (words[0] == "show")
        {
            Show();
        }
        return true;
    }

    // The loader destroys the plugin; OnDestroy runs.
    public void Unload()
    {
        UnityEngine.Object.Destroy(plugin);
    }

    // The player picks up the next passives of the database that the dock can show.
    private static void PickUp(int count)
    {
        PlayerController player = GameManager.Instance.PrimaryPlayer;
        foreach (PickupObject entry in PickupObjectDatabase.Instance.Objects)
        {
            if (count <= 0)
            {
                break;
            }
            PassiveItem passive = entry.GetComponent<PassiveItem>();
            if (passive == null || passive.PickupObjectId < 0 || passive.encounterTrackable.SuppressInInventory
                || player.passiveItems.Exists(p => p.PickupObjectId == passive.PickupObjectId))
            {
                continue;
            }
            player.AcquirePassiveItemPrefabDirectly(passive);
            count--;
        }
        Console.WriteLine("[host] player holds " + player.passiveItems.Count + " passives");
    }

    private void Show()
    {
        dfLabel label = GameUIRoot.Instance.Manager.Controls.Find(c => c is dfLabel) as dfLabel;
        Console.WriteLine(label == null
            ? "label: none"
            : "label: " + label.Text + (label.IsVisible ? " visible" : " hidden"));
        Console.WriteLine("selected: " + Minimap.SelectedDockItemIndex);
        for (int i = 0; i < Minimap.DockItems.Count; i++)
        {
            tk2dSprite icon = Minimap.DockItems[i].First;
            Vector3 screen = Minimap.minimapCamera.WorldToScreenPoint(icon.WorldCenter);
            // Parked icons lie far off the screen's lower-left corner.
            Console.WriteLine(screen.x < 0f || screen.y < 0f
                ? string.Format("[{0}] {1} parked", i, icon.name)
                : string.Format(CultureInfo.InvariantCulture, "[{0}] {1} at {2:F0} {3:F0} scale {4:F2}",
                    i, icon.name, screen.x, screen.y, icon.scale.x));
        }
    }
}
