/*
 * Acts as the BepInEx entry point. Awake publishes the plugin and its logger as statics, binds the
 * layout and debug config entries that the patch and layout code read, applies the Harmony patches
 * and creates the debug probe. Update forwards each frame to the probe only while debug hotkeys
 * are on, and OnDestroy removes the patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace ItemDockFix
{
    [BepInPlugin(PluginInfo.Guid, PluginInfo.Name, PluginInfo.Version)]
    public class Plugin : BaseUnityPlugin
    {
        internal static Plugin Instance;
        internal static ManualLogSource Log;

        internal static ConfigEntry<int> ItemsPerRow;
        internal static ConfigEntry<int> RowsPerPage;
        internal static ConfigEntry<float> IconScale;
        internal static ConfigEntry<bool> DebugLog;
        internal static ConfigEntry<bool> DebugHotkeys;

        private Harmony harmony;
        private DockProbe probe;

        private void Awake()
        {
            Instance = this;
            // Set before HarmonyPatches.Apply, because Patch logs each hook through Plugin.Log.
            Log = Logger;

            // 0 means the row width is derived automatically; positive values only cap it.
            ItemsPerRow = Config.Bind("Layout", "ItemsPerRow", 0,
                new ConfigDescription(
                    "Items per row in the dock. 0 = fill the vanilla dock bar width automatically; "
                    + "a positive value is an upper limit (the auto value still wins when it is narrower).",
                    new AcceptableValueRange<int>(0, 32)));

            RowsPerPage = Config.Bind("Layout", "RowsPerPage", 3,
                new ConfigDescription(
                    "Maximum rows per page. The effective value is clamped further so the grid never grows "
                    + "outside the dock panel (it adapts to the panel height).",
                    new AcceptableValueRange<int>(1, 8)));

            // The patch code further clamps this to 0.3–1.5 before scaling; 0.8 draws icons at 80%
            // of vanilla size.
            IconScale = Config.Bind("Layout", "IconScale", 0.8f,
                new ConfigDescription(
                    "Scale of the passive icons in the dock, relative to vanilla (1.0 = vanilla size).",
                    new AcceptableValueRange<float>(0.4f, 1.2f)));

            DebugLog = Config.Bind("Debug", "LogLayout", false,
                "Log one geometry line every time the dock is rearranged. Only for troubleshooting.");

            DebugHotkeys = Config.Bind("Debug", "EnableDebugHotkeys", false,
                "Enable dev hotkeys F6-F11 (grant random passives, dump dock geometry, dump passive registry, force rearrange). For testing only.");

            // UnpatchSelf in OnDestroy removes only patches registered under this id.
            harmony = new Harmony(PluginInfo.Guid);
            HarmonyPatches.Apply(harmony);

            probe = new DockProbe(Log);

            Log.LogInfo(string.Format("{0} v{1} loaded. ItemsPerRow={2} RowsPerPage={3} IconScale={4}",
                PluginInfo.Name, PluginInfo.Version, ItemsPerRow.Value, RowsPerPage.Value, IconScale.Value));
        }

        private void Update()
        {
            // Read every frame, so toggling the config entry takes effect without a restart.
            if (probe != null && DebugHotkeys != null && DebugHotkeys.Value)
            {
                probe.Update();
            }
        }

        private void OnDestroy()
        {
            if (harmony != null)
            {
                harmony.UnpatchSelf();
                harmony = null;
            }
        }
    }
}
