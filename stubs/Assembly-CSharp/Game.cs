// Stand-in for the game's own types (Assembly-CSharp.dll, global namespace): game manager, input
// mode, player, pickups and their database, tile scale. Only what ItemDockFix and the example
// host call, with plain behaviour.
using System.Collections.Generic;
using UnityEngine;

// The game's own pair type; the game's runtime has no System.Tuple.
public class Tuple<T1, T2>
{
    public T1 First;
    public T2 Second;

    public Tuple(T1 first, T2 second)
    {
        First = first;
        Second = second;
    }
}

public class GameManager
{
    public enum GameType
    {
        SINGLE_PLAYER,
    }

    public static GameManager Instance { get; set; }

    public GameType CurrentGameType { get; set; }
    public PlayerController PrimaryPlayer { get; set; }
}

public class BraveInput
{
    public static BraveInput PrimaryPlayerInstance { get; set; }

    // False when the player plays with a controller.
    public bool KeyboardAndMouse = true;

    public bool IsKeyboardAndMouse(bool includeFallback) => KeyboardAndMouse;
}

// Size of one game pixel on screen: MPX (a game pixel) is this many screen pixels.
public class Pixelator
{
    public static Pixelator Instance { get; set; }

    public float CurrentTileScale { get; set; }
}

public class Minimap
{
    public static Minimap Instance { get; set; }

    public MinimapUIController UIMinimap { get; set; }
}

public class EncounterTrackable
{
    // Set on items that never show in the inventory or the dock.
    public bool SuppressInInventory;
}

public class PickupObject : MonoBehaviour
{
    public int PickupObjectId;
    public bool CanBeDropped = true;
    public EncounterTrackable encounterTrackable;
}

public class PassiveItem : PickupObject
{
    public PlayerController Owner { get; set; }

    public bool CanActuallyBeDropped(PlayerController owner) => CanBeDropped;
}

public class PickupObjectDatabase
{
    public static PickupObjectDatabase Instance { get; set; }

    public readonly List<PickupObject> Objects = new List<PickupObject>();
}

public class PlayerController : MonoBehaviour
{
    public int PlayerIDX;
    public readonly List<PassiveItem> passiveItems = new List<PassiveItem>();

    // The player gets an instance of the database's prefab; an open map's dock shows it at once.
    public void AcquirePassiveItemPrefabDirectly(PassiveItem prefab)
    {
        PassiveItem item = new GameObject(prefab.name).AddComponent<PassiveItem>();
        item.PickupObjectId = prefab.PickupObjectId;
        item.CanBeDropped = prefab.CanBeDropped;
        item.encounterTrackable = prefab.encounterTrackable;
        item.Owner = this;
        passiveItems.Add(item);
        if (Minimap.Instance != null)
        {
            Minimap.Instance.UIMinimap.AddPassiveItemToDock(item);
        }
    }
}
