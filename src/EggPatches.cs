/*
 * Hooks the game's egg growth check, the egg and item hover text, the dropped-item despawn timer
 * and egg start. Each hook first asks KindOf, which returns Vanilla when the mod is off and
 * otherwise classifies each prefab once, caching the result until Cfg.Invalidate clears it.
 * Vanilla eggs therefore always fall through to the game's own code. The growth and hover hooks
 * use the same water and heat checks and pass them to EggRules, so the hover status matches the
 * growth decision. Aquatic eggs also skip the despawn timer and get an EggAnchor when they start.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace AquaticEggHatching
{
    /// <summary>
    /// Vanilla leaves the game's logic untouched, Aquatic drops the fire and roof checks, and
    /// NoRoof drops only the roof check.
    /// </summary>
    public enum EggKind { Vanilla, Aquatic, NoRoof }

    /// <summary>
    /// Collects the label of each hook that attached or failed, for the plugin's startup log.
    /// </summary>
    internal sealed class PatchReport
    {
        public readonly List<string> Applied = new List<string>();
        public readonly List<string> Failed = new List<string>();
    }

    /// <summary>
    /// Hooks on the game's own egg logic (which egg can grow, its hover text, which item runs out after an hour).
    /// One try per hook, so a game change losing a method does not take the others down.
    /// </summary>
    internal static class EggPatches
    {
        /// <summary>
        /// Keyed by the prefab name without its clone suffix, so every copy of one egg type shares
        /// an entry.
        /// </summary>
        static readonly Dictionary<string, EggKind> s_cache = new Dictionary<string, EggKind>(StringComparer.Ordinal);

        // Console trace: prints every hook being patched to stdout.
        internal static bool Trace = false;

        public static void ClearCache() => s_cache.Clear();

        public static PatchReport ApplyAll(Harmony h)
        {
            var rep = new PatchReport();
            Patch(h, rep, "EggGrow.CanGrow", AccessTools.Method(typeof(EggGrow), "CanGrow"),
                prefix: nameof(CanGrow_Prefix));
            Patch(h, rep, "EggGrow.GetHoverText", AccessTools.Method(typeof(EggGrow), "GetHoverText"),
                postfix: nameof(EggHover_Postfix));
            Patch(h, rep, "ItemDrop.GetHoverText (LMTY egg hover)", AccessTools.Method(typeof(ItemDrop), "GetHoverText"),
                postfix: nameof(ItemHover_Postfix));
            Patch(h, rep, "ItemDrop.TimedDestruction", AccessTools.Method(typeof(ItemDrop), "TimedDestruction"),
                prefix: nameof(TimedDestruction_Prefix));
            Patch(h, rep, "EggGrow.Start", AccessTools.Method(typeof(EggGrow), "Start"),
                postfix: nameof(EggStart_Postfix));
            // Hooking the constructor registers the sync handler on every ZRoutedRpc instance the
            // game creates.
            Patch(h, rep, "ZRoutedRpc..ctor (config sync)",
                AccessTools.Constructor(typeof(ZRoutedRpc), new[] { typeof(bool) }),
                postfix: nameof(RoutedRpc_Postfix));
            return rep;
        }

        static void Patch(Harmony h, PatchReport rep, string what, MethodBase target,
                          string prefix = null, string postfix = null)
        {
            if (Trace) Console.WriteLine("  patching " + what);
            // A target that resolved to null is recorded as not found and is never passed to
            // Harmony.
            if (target == null) { rep.Failed.Add(what + " (not found)"); return; }
            try
            {
                var pre = prefix == null ? null : new HarmonyMethod(AccessTools.Method(typeof(EggPatches), prefix));
                // Postfixes get the lowest priority, so they run after other postfixes and the
                // hover edits see text that other patches have already added.
                var post = postfix == null ? null : new HarmonyMethod(AccessTools.Method(typeof(EggPatches), postfix)) { priority = Priority.Last };
                h.Patch(target, prefix: pre, postfix: post);
                rep.Applied.Add(what);
            }
            catch (Exception ex) { rep.Failed.Add(what + ": " + ex.Message); }
        }

        /// <summary>Used by the water anchor too, so a destroyed egg must count as Vanilla.</summary>
        public static EggKind KindOf(EggGrow egg)
        {
            // Unity's overloaded null test also catches a destroyed egg. Enabled is checked before
            // the cache, so turning the mod off takes effect without clearing anything.
            if (egg == null || Cfg.Enabled == null || !Cfg.Enabled.Value) return EggKind.Vanilla;
            string name = EggRules.Clean(egg.gameObject.name);
            if (s_cache.TryGetValue(name, out var cached)) return cached;

            string grown = null, target = null;
            if (egg.m_grownPrefab != null)
            {
                grown = egg.m_grownPrefab.name;
                var g = egg.m_grownPrefab.GetComponent<Growup>();
                // The target is the prefab that the hatched creature's Growup component turns
                // into, when it has one.
                if (g != null && g.m_grownPrefab != null) target = g.m_grownPrefab.name;
            }
            // For example, a SerpentEgg_LMTY clone yields Serpent first, which the default aquatic
            // list contains, so it is cached as Aquatic.
            var names = EggRules.CreatureNames(name, grown, target);
            var kind = EggRules.Classify(names, Cfg.AquaticSet, Cfg.NoRoofSet);
            s_cache[name] = kind;
            if (kind != EggKind.Vanilla)
                Log.Info("Egg " + name + " (" + string.Join("/", names) + ") uses the "
                         + (kind == EggKind.Aquatic ? "water" : "no-roof") + " rule.");
            return kind;
        }

        public static bool AtWater(Vector3 p)
        {
            float margin = Cfg.WaterMargin != null ? Cfg.WaterMargin.Value : 0.5f;
            // The level is also sampled margin plus 0.1 m below the egg, so an egg resting just
            // above the surface still finds the water under it. The higher of the two samples is
            // used.
            float liquid = Mathf.Max(Floating.GetLiquidLevel(p, 1f, LiquidType.Water),
                                     Floating.GetLiquidLevel(p + Vector3.down * (margin + 0.1f), 1f, LiquidType.Water));
            var zone = ZoneSystem.instance;
            // Without a ZoneSystem, these fixed fallback values are passed to IsAtWater instead.
            float ground = zone != null ? zone.GetGroundHeight(p) : -10000f;
            float sea = zone != null ? zone.m_waterLevel : 30f;
            return EggRules.IsAtWater(p.y, liquid, ground, sea, margin);
        }

        static bool Stacked(EggGrow egg)
        {
            var d = egg.GetComponent<ItemDrop>();
            // A stack of two or more never grows, a rule that CanGrow and StatusText both keep.
            return d != null && d.m_itemData != null && d.m_itemData.m_stack > 1;
        }

        /// <summary>Skip vanilla's fire and roof checks for aquatic eggs (still only when not stacked). No-roof eggs keep the fire check.</summary>
        static bool CanGrow_Prefix(EggGrow __instance, ref bool __result)
        {
            try
            {
                var kind = KindOf(__instance);
                if (kind == EggKind.Vanilla) return true;               // native behaviour untouched

                var pos = __instance.transform.position;
                bool waterRule = Cfg.RequireWater.Value;
                // Each lookup runs only for the kind that needs it, so a NoRoof egg never samples
                // water and an Aquatic egg never queries heat areas.
                bool atWater = kind == EggKind.Aquatic && waterRule && AtWater(pos);
                bool fire = __instance.m_requireNearbyFire;
                bool heat = kind == EggKind.NoRoof && fire && EffectArea.IsPointInsideArea(pos, EffectArea.Type.Heat, 0.5f) != null;

                __result = EggRules.CanGrow(kind, Stacked(__instance), waterRule, atWater, fire, heat);
                // Returning false skips the game's CanGrow, so __result alone decides.
                return false;
            }
            catch (Exception ex) { Log.Warn("CanGrow check failed, using vanilla: " + ex.Message); return true; }
        }

        // --- status text on the egg's inspect panel -----------------------------

        static void EggHover_Postfix(EggGrow __instance, ref string __result)
        {
            Hover(__instance, ref __result);
        }

        /// <summary>LMT's own EggGrowLMTY craft recipes hover through ItemDrop.GetHoverText, not EggGrow's.</summary>
        static void ItemHover_Postfix(ItemDrop __instance, ref string __result)
        {
            if (__instance == null || string.IsNullOrEmpty(__result)) return;
            var egg = __instance.GetComponent<EggGrow>();
            // If both hover postfixes reach the same egg, ApplyStatus removes the repeated status.
            if (egg != null) Hover(egg, ref __result);
        }

        static void Hover(EggGrow egg, ref string result)
        {
            try
            {
                if (egg == null || string.IsNullOrEmpty(result) || Localization.instance == null) return;
                var kind = KindOf(egg);
                if (kind == EggKind.Vanilla) return;
                var nview = egg.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;

                // A stored grow start above zero is taken as growth already under way. The water
                // and heat lookups below are then skipped, because StatusText ignores them while
                // growing.
                bool growing = nview.GetZDO().GetFloat(ZDOVars.s_growStart, 0f) > 0f;
                bool stacked = Stacked(egg);
                bool waterRule = Cfg.RequireWater.Value;
                var pos = egg.transform.position;
                bool atWater = !growing && kind == EggKind.Aquatic && waterRule && AtWater(pos);
                bool fire = egg.m_requireNearbyFire;
                bool heat = !growing && kind == EggKind.NoRoof && fire && EffectArea.IsPointInsideArea(pos, EffectArea.Type.Heat, 0.5f) != null;

                string status = EggRules.StatusText(kind, stacked, growing, waterRule, atWater, fire, heat);
                if (status == null) return;

                // The game's localized warm and cold phrases are replaced by the status, so it
                // stays in the same place on the line.
                result = EggRules.ApplyStatus(result,
                    Localization.instance.Localize("$item_chicken_egg_warm"),
                    Localization.instance.Localize("$item_chicken_egg_cold"),
                    status);
            }
            catch (Exception ex) { Log.Warn("Egg hover failed: " + ex.Message); }
        }

        // --- keep aquatic eggs alive --------------------------------------------

        static bool TimedDestruction_Prefix(ItemDrop __instance)
        {
            // Skip the whole method for our eggs, so they never despawn.
            if (Cfg.PreventDespawn == null || !Cfg.PreventDespawn.Value || __instance == null) return true;
            // Only Aquatic eggs are spared; NoRoof eggs and plain items still run the game's
            // despawn timer.
            var egg = __instance.GetComponent<EggGrow>();
            return egg == null || KindOf(egg) != EggKind.Aquatic;
        }

        static void EggStart_Postfix(EggGrow __instance)
        {
            try
            {
                // The anchor is added once per object and checks the kind again itself, so a later
                // list change stops the damping without removing the component.
                if (KindOf(__instance) == EggKind.Aquatic && __instance.GetComponent<EggAnchor>() == null)
                    __instance.gameObject.AddComponent<EggAnchor>();
            }
            catch (Exception ex) { Log.Warn("Egg anchor failed: " + ex.Message); }
        }

        static void RoutedRpc_Postfix(ZRoutedRpc __instance) => ConfigSync.OnRoutedRpcCreated(__instance);
    }

    /// <summary>Damps the sideways drift of aquatic eggs that sit in water.</summary>
    public class EggAnchor : MonoBehaviour
    {
        Rigidbody m_body;
        ZNetView m_nview;
        EggGrow m_egg;
        float m_nextCheck;
        bool m_inWater;

        /// <summary>
        /// Components are cached once. FixedUpdate then does nothing when the body or view is
        /// missing, the body is kinematic, or this client does not own the object.
        /// </summary>
        void Awake() { m_body = GetComponent<Rigidbody>(); m_nview = GetComponent<ZNetView>(); m_egg = GetComponent<EggGrow>(); }

        void FixedUpdate()
        {
            if (m_body == null || m_body.isKinematic || m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
            if (Cfg.AnchorInWater == null || !Cfg.AnchorInWater.Value) return;

            if (Time.time >= m_nextCheck)                                // water check once a second
            {
                m_nextCheck = Time.time + 1f;
                // The kind and the water check are refreshed together, so a cleared list or an egg
                // leaving the water stops the damping within a second.
                m_inWater = EggPatches.KindOf(m_egg) == EggKind.Aquatic && EggPatches.AtWater(transform.position);
            }
            if (!m_inWater) return;

            // Damp sideways drift while it bobs.
            var v = m_body.linearVelocity;
            // Only horizontal speed is scaled, so bobbing is untouched. At Unity's default 50
            // physics steps a second, a 1 m/s drift falls to about 0.2 m/s after 10 steps (0.85^10
            // ≈ 0.197).
            v.x *= 0.85f;
            v.z *= 0.85f;
            m_body.linearVelocity = v;
        }
    }
}
