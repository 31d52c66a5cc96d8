/*
 * Gives a hotkey-driven diagnostic harness for the minimap item dock. Update polls the function
 * keys and runs one action per key: it grants random passives to the primary player, forces the
 * game's private dock arrangement through reflection, or writes dock geometry and passive-type
 * counts to the injected log. The actions share no state beyond that logger, and each one re-reads
 * the game singletons when it runs, logging and returning early if one is missing. Because
 * Input.GetKeyDown is true only in the frame a key goes down, Update has to be called every frame
 * for presses to be caught.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace ItemDockFix
{
    // Diagnostics hotkeys:
    //   F6   add 1 random passive   (grants to PrimaryPlayer)
    //   F7   add 10 random passives
    //   F8   dump the live dock state (objects, sprites, mesh bounds, world/local positions, corners)
    //   F9   dump every loaded PassiveItem subclass and the registered passive pickups
    //   F10  force ArrangeDockItems now (it is not public)
    //   F11  add 20 random passives to stress-test paging
    internal class DockProbe
    {
        private readonly ManualLogSource log;

        public DockProbe(ManualLogSource logger)
        {
            log = logger;
        }

        /// <summary>
        /// The else-if chain handles at most one key per call, so if two function keys go down in
        /// the same frame only the first one listed here runs.
        /// </summary>
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.F6)) GrantRandomPassives(1);
            else if (Input.GetKeyDown(KeyCode.F7)) GrantRandomPassives(10);
            else if (Input.GetKeyDown(KeyCode.F8)) DumpDock();
            else if (Input.GetKeyDown(KeyCode.F9)) DumpPassiveRegistry();
            else if (Input.GetKeyDown(KeyCode.F10)) ForceRearrange();
            else if (Input.GetKeyDown(KeyCode.F11)) GrantRandomPassives(20);
        }

        // ArrangeDockItems is not public, so it is invoked by reflection on the game's own dock list.
        private void ForceRearrange()
        {
            // Reads the controller only through the minimap singleton; unlike DumpDock there is no
            // scene-wide search fallback here.
            MinimapUIController ui = Minimap.Instance != null ? Minimap.Instance.UIMinimap : null;
            if (ui == null) { log.LogWarning("[probe] 找不到 MinimapUIController"); return; }

            // The as-cast yields null if the returned value is missing or is some other list type,
            // and the check below treats that the same as a missing method.
            var items = Reflect.GetField(ui, "dockItems") as List<Tuple<tk2dSprite, PassiveItem>>;

            // NonPublic is required because ArrangeDockItems is not public, and Instance because
            // it is invoked on the ui object rather than statically.
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var method = typeof(MinimapUIController).GetMethod("ArrangeDockItems", flags);
            if (items == null || method == null)
            {
                log.LogWarning("[probe] 无法强制重排（字段或方法没找到）");
                return;
            }
            // Arguments are matched by position (the dock list, the dock sprite, then 0), so this
            // array must match the method's parameter count and types or Invoke throws.
            method.Invoke(ui, new object[] { items, ui.DockSprite, 0 });
            log.LogInfo($"[probe] forced rearrange, count={items.Count}");
        }

        // ---- grant a random passive so the dock grows ----------------------------

        private void GrantRandomPassives(int count)
        {
            GameManager gm = GameManager.Instance;
            if (gm == null || gm.PrimaryPlayer == null)
            {
                log.LogInfo("[probe] 不在局内（没有 PrimaryPlayer），无法添加被动");
                return;
            }

            PickupObjectDatabase db = PickupObjectDatabase.Instance;
            if (db == null || db.Objects == null)
            {
                log.LogWarning("[probe] PickupObjectDatabase 未就绪");
                return;
            }

            PlayerController player = gm.PrimaryPlayer;

            // Already-owned passives, so the grant never duplicates one.
            HashSet<int> owned = new HashSet<int>();
            // If passiveItems is null, nothing counts as owned and every eligible passive in the
            // database can be picked.
            if (player.passiveItems != null)
            {
                for (int j = 0; j < player.passiveItems.Count; j++)
                {
                    PassiveItem p = player.passiveItems[j];
                    if (p != null) owned.Add(p.PickupObjectId);
                }
            }

            var pool = new List<PassiveItem>();
            for (int i = 0; i < db.Objects.Count; i++)
            {
                PickupObject po = db.Objects[i];
                // Database slots can be null or hold pickups without a PassiveItem component; both
                // are skipped, so the pool only ever contains passives.
                if (po == null) continue;
                PassiveItem passive = po.GetComponent<PassiveItem>();
                if (passive == null) continue;
                if (passive.PickupObjectId < 0) continue;
                if (owned.Contains(passive.PickupObjectId)) continue;
                // items suppressed in the inventory never show up in the dock
                if (passive.encounterTrackable != null && passive.encounterTrackable.SuppressInInventory) continue;
                pool.Add(passive);
            }

            // An empty pool means every eligible passive is already owned or was filtered out, so
            // nothing is granted.
            if (pool.Count == 0)
            {
                log.LogWarning("[probe] 没有可添加的被动（可能已经全收集）");
                return;
            }

            log.LogInfo($"[probe] 候选被动 {pool.Count} 个，本次添加 {count} 个");

            int granted = 0;
            // This samples without replacement: each pick is removed from the pool, so one call
            // never grants the same prefab twice, and the loop stops early when the pool runs out.
            // With 5 candidates and F7's count of 10, granted ends at 5.
            for (int n = 0; n < count && pool.Count > 0; n++)
            {
                // The integer overload of Random.Range excludes its upper bound, so idx is always
                // a valid index into pool.
                int idx = UnityEngine.Random.Range(0, pool.Count);
                PassiveItem pick = pool[idx];
                pool.RemoveAt(idx);

                log.LogInfo($"[probe] +grant id={pick.PickupObjectId} name={pick.name}");
                player.AcquirePassiveItemPrefabDirectly(pick);
                // granted counts the acquisition calls made here, not whether the player actually
                // ended up holding each item.
                granted++;
            }

            log.LogInfo($"[probe] granted {granted} passive(s); dockRows should grow");
        }

        // ---- dump the live dock state --------------------------------------------

        private void DumpDock()
        {
            GameManager gm = GameManager.Instance;
            if (gm == null || gm.PrimaryPlayer == null)
            {
                log.LogInfo("[probe] 不在局内，F8 无意义");
                return;
            }

            MinimapUIController ui = Minimap.Instance != null ? Minimap.Instance.UIMinimap : null;
            if (ui == null)
            {
                // Falls back to a scene-wide search when the minimap singleton has no controller,
                // so the dump can still run in that case.
                ui = UnityEngine.Object.FindObjectOfType<MinimapUIController>();
            }
            if (ui == null)
            {
                log.LogWarning("[probe] 找不到 MinimapUIController");
                return;
            }

            log.LogInfo("================ DOCK DUMP BEGIN ================");
            // tileScale prints -1 when the Pixelator instance is missing, which keeps that case
            // distinguishable from a real scale.
            log.LogInfo($"screen={Screen.width}x{Screen.height} tileScale={(Pixelator.Instance != null ? Pixelator.Instance.CurrentTileScale : -1f)}");
            log.LogInfo($"mapHeldDown={Input.GetKey(KeyCode.Tab)}");

            if (ui.DockPanel != null && ui.DockPanel.GUIManager != null)
            {
                dfGUIManager m = ui.DockPanel.GUIManager;
                log.LogInfo($"manager: ppu={m.PixelsToUnits():F6} uiScale={m.UIScale:F4} tk2dDfScale={GameUIUtility.GetCurrentTK2D_DFScale(m):F4} screen={m.GetScreenSize()}");
            }

            DescribeControl("DockPanel", ui.DockPanel);
            DescribeControl("DockSprite", ui.DockSprite);
            DumpCorners("DockPanel", ui.DockPanel);
            DumpCorners("DockSprite", ui.DockSprite);
            DescribeControl("DropItemButton", ui.DropItemButton);
            DescribeControl("ItemPanel_PC", ui.ItemPanel_PC);
            DescribeControl("GrabbyPanel", ui.GrabbyPanel);

            var dockItems = Reflect.GetField(ui, "dockItems") as List<Tuple<tk2dSprite, PassiveItem>>;
            int count = dockItems != null ? dockItems.Count : 0;
            log.LogInfo($"dockItems.Count = {count}");

            // Centers and half-widths are stored per index for the pairwise overlap pass below;
            // slots whose sprite is null keep the default zero center and zero half-width.
            var worldCenters = new Vector2[count];
            var halfWidths = new float[count];
            for (int i = 0; i < count; i++)
            {
                var t = dockItems[i];
                tk2dSprite spr = t != null ? t.First : null;
                PassiveItem passive = t != null ? t.Second : null;

                if (spr == null)
                {
                    log.LogInfo($"  [{i}] sprite=null");
                    continue;
                }

                Bounds meshBounds = spr.GetBounds();           // local-space mesh bounds
                Vector3 scale = spr.scale;
                Vector2 worldCenter = spr.WorldCenter;
                worldCenters[i] = worldCenter;
                // Half of the scaled mesh width: a mesh 1.0 wide at scale 0.5 gives 0.25.
                halfWidths[i] = 0.5f * meshBounds.size.x * scale.x;

                // canDrop is evaluated only when a passive is present, so a null Second never
                // reaches CanActuallyBeDropped.
                log.LogInfo(
                    $"  [{i}] name={(passive != null ? passive.name : "?")} id={(passive != null ? passive.PickupObjectId : -1)} " +
                    $"center=({worldCenter.x:F3},{worldCenter.y:F3}) bounds=({meshBounds.size.x:F3},{meshBounds.size.y:F3}) " +
                    $"meshScale={scale.x:F3} worldW={meshBounds.size.x * scale.x:F3} localPos=({spr.transform.localPosition.x:F2},{spr.transform.localPosition.y:F2}) " +
                    $"parent={(spr.transform.parent != null ? spr.transform.parent.name : "null")} canDrop={(passive != null && passive.CanActuallyBeDropped(passive.Owner))}");
            }

            // Every unordered pair is compared exactly once because b starts after a, so n icons
            // give n(n-1)/2 comparisons; for example, 10 icons make 45.
            int overlapping = 0;
            float minDist = float.MaxValue;
            for (int a = 0; a < count; a++)
            {
                for (int b = a + 1; b < count; b++)
                {
                    float dist = Vector2.Distance(worldCenters[a], worldCenters[b]);
                    if (dist < minDist) minDist = dist;
                    // two icons count as overlapping when their centers are closer together than
                    // half the narrower icon's width
                    float minBoth = Mathf.Min(halfWidths[a], halfWidths[b]);
                    // Example: half-widths 0.4 and 0.6 give a threshold of 0.4, so centers 0.3
                    // apart count as an overlapping pair while centers 0.5 apart do not. A
                    // null-sprite slot has half-width 0 and so never counts, though its zero
                    // center still feeds minDist.
                    if (dist < minBoth) overlapping++;
                }
            }
            // With fewer than two icons minDist stays at float.MaxValue, so -1 is printed instead.
            log.LogInfo($"overlappingPairs={overlapping} minCenterDistance={(count > 1 ? minDist : -1f):F3}");
            log.LogInfo("================= DOCK DUMP END =================");
        }

        private void DescribeControl(string label, dfControl control)
        {
            if (control == null)
            {
                log.LogInfo($"{label} = null");
                return;
            }
            log.LogInfo($"{label}: name={control.name} size=({control.Size.x:F1},{control.Size.y:F1}) relPos=({control.RelativePosition.x:F1},{control.RelativePosition.y:F1},{control.RelativePosition.z:F1}) worldPos=({control.transform.position.x:F2},{control.transform.position.y:F2},{control.transform.position.z:F2}) visible={control.IsVisible} enabled={control.IsEnabled} ppu={control.PixelsToUnits():F3}");
            dfControl parent = control.Parent;
            if (parent != null)
                log.LogInfo($"    parent: {parent.name} size=({parent.Size.x:F1},{parent.Size.y:F1}) relPos=({parent.RelativePosition.x:F1},{parent.RelativePosition.y:F1})");
        }

        private void DumpCorners(string label, dfControl control)
        {
            if (control == null) { log.LogInfo($"{label} corners = null"); return; }
            Vector3[] c = control.GetCorners();
            // An empty corner array is logged rather than silently skipped, so the dump shows a
            // corners line for each label.
            if (c == null || c.Length == 0) { log.LogInfo($"{label} corners = empty"); return; }
            string s = "";
            for (int i = 0; i < c.Length; i++)
                s += $"[{i}]({c[i].x:F3},{c[i].y:F3}) ";
            log.LogInfo($"{label} corners: {s}");
        }

        // ---- registry dump -------------------------------------------------------

        private void DumpPassiveRegistry()
        {
            log.LogInfo("============ PASSIVE REGISTRY BEGIN =============");

            var seenAssemblies = new HashSet<string>();
            int totalTypes = 0;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int a = 0; a < assemblies.Length; a++)
            {
                Assembly asm = assemblies[a];
                string name = asm.GetName().Name;
                // Skipping by name prefix keeps the framework and engine assemblies out of both
                // the scan and the log.
                if (name == "mscorlib" || name == "System" || name.StartsWith("System.") ||
                    name.StartsWith("UnityEngine") || name.StartsWith("Mono.")) continue;
                // Deduplicating by full name means an assembly loaded more than once is listed and
                // counted only once.
                if (!seenAssemblies.Add(asm.FullName)) continue;

                log.LogInfo($"  assembly: {asm.FullName}");
                Type[] types;
                // When some types fail to load, ReflectionTypeLoadException still carries the
                // loadable ones in Types, with null in place of each failure; any other exception
                // drops the whole assembly.
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                catch { continue; }
                if (types == null) continue;

                int hits = 0;
                for (int i = 0; i < types.Length; i++)
                {
                    Type t = types[i];
                    // The null check covers those failed slots; abstract and open generic types
                    // are left out because neither can be instantiated directly. PassiveItem
                    // itself is counted if it is not abstract.
                    if (t == null || t.IsAbstract || t.ContainsGenericParameters) continue;
                    if (!typeof(PassiveItem).IsAssignableFrom(t)) continue;
                    hits++;
                }
                if (hits > 0)
                {
                    log.LogInfo($"    -> {hits} PassiveItem subclass(es)");
                    totalTypes += hits;
                }
            }
            log.LogInfo($"total PassiveItem subclasses across all mods = {totalTypes}");

            PickupObjectDatabase db = PickupObjectDatabase.Instance;
            // The END marker is still written on this early return, so every BEGIN line in the log
            // has a matching END.
            if (db == null || db.Objects == null)
            {
                log.LogWarning("  PickupObjectDatabase not ready");
                log.LogInfo("============= PASSIVE REGISTRY END ==============");
                return;
            }

            int registered = 0;
            for (int i = 0; i < db.Objects.Count; i++)
            {
                PickupObject po = db.Objects[i];
                if (po == null) continue;
                // This counts database entries that carry a PassiveItem component, which can
                // differ from the subclass total above because many entries can share one class.
                if (po.GetComponent<PassiveItem>() != null) registered++;
            }
            log.LogInfo($"registered passive pickups = {registered} / database objects = {db.Objects.Count}");
            log.LogInfo("============= PASSIVE REGISTRY END ==============");
        }
    }
}
