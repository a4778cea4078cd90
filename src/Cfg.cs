/*
 * Binds the plugin's seven settings to the BepInEx config file and turns the two creature lists
 * into case-insensitive sets that the egg rules read. The sets are parsed the first time they are
 * read. Whenever any setting changes, they are dropped together with the egg classification cache
 * in EggPatches, so the next egg check rebuilds them from the current values. Bind must run before
 * ConfigSync.Attach, because Bind fills the Synced list that the sync code walks and packs.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace AquaticEggHatching
{
    /// <summary>
    /// Player settings (BepInEx/config/com.jaltavio.aquaticegghatching.cfg).
    /// Creature lists are matched case-insensitively against the names an egg stands for:
    /// the creature it hatches into (MiniX) and what that grows into.
    /// </summary>
    internal static class Cfg
    {
        private const string Sec = "1 - General";
        private const string Sync = " [Synced from the server when it runs this mod.]";

        public static ConfigEntry<bool>   Enabled;
        public static ConfigEntry<string> AquaticEggs;
        public static ConfigEntry<string> NoRoofEggs;
        public static ConfigEntry<bool>   RequireWater;
        public static ConfigEntry<float>  WaterMargin;
        public static ConfigEntry<bool>   PreventDespawn;
        public static ConfigEntry<bool>   AnchorInWater;

        public const string DefaultAquatic = "Leech,Serpent,Neck,BonemawSerpent";
        public const string DefaultNoRoof  = "Seeker,SeekerBrute,SeekerSoldier,SeekerBrood,SeekerQueen,Tick,Deathsquito,Gjall,Hatchling";

        /// <summary>
        /// Null means not parsed yet, and the properties below rebuild them on demand.
        /// </summary>
        private static HashSet<string> s_aquatic, s_noRoof;

        /// <summary>
        /// An entry that is still null (before Bind) parses as an empty set, and the parsed set is
        /// kept until Invalidate.
        /// </summary>
        public static ICollection<string> AquaticSet => s_aquatic ?? (s_aquatic = EggRules.ParseList(AquaticEggs?.Value));
        public static ICollection<string> NoRoofSet  => s_noRoof  ?? (s_noRoof  = EggRules.ParseList(NoRoofEggs?.Value));

        /// <summary>
        /// Clears both parsed lists and the per-prefab kind cache, so an edited list is used on the
        /// very next egg lookup.
        /// </summary>
        public static void Invalidate()
        {
            s_aquatic = null;
            s_noRoof = null;
            EggPatches.ClearCache();
        }

        public static void Bind(ConfigFile c)
        {
            Enabled = c.Bind(Sec, "Enabled", true,
                "Turn the mod's egg rules on or off." + Sync);

            AquaticEggs = c.Bind(Sec, "AquaticEggs", DefaultAquatic,
                "Creatures (prefab names, comma separated) whose eggs hatch in water with no fire or roof. " +
                "Matched against the Let Me Tame You egg (<Creature>Egg_LMTY), the hatched creature (Mini<Creature>) and what it grows into." + Sync);

            NoRoofEggs = c.Bind(Sec, "NoRoofEggs", DefaultNoRoof,
                "Creatures whose eggs still need a fire (warmth) but no roof / cover. Hatchling also covers the Dragon Egg from Let Me Tame You's Hatchling Egg option. " +
                "AquaticEggs wins if a creature is on both lists." + Sync);

            RequireWater = c.Bind(Sec, "RequireWater", true,
                "Aquatic eggs only grow in or at water (floating, sunk, or on the shore at the waterline). Off = they hatch anywhere, no fire or roof." + Sync);

            WaterMargin = c.Bind(Sec, "WaterMargin", 0.5f,
                new ConfigDescription("How far (m) above the water surface an egg still counts as at the water (shore / waves)." + Sync,
                    new AcceptableValueRange<float>(0f, 3f)));

            PreventDespawn = c.Bind(Sec, "PreventDespawn", true,
                "Aquatic eggs are never cleaned up by the game's 1-hour dropped-item despawn (it normally removes items outside a ward with no player within 25 m)." + Sync);

            AnchorInWater = c.Bind(Sec, "AnchorInWater", true,
                "Damp the sideways drift of aquatic eggs while they are in the water, so they stay where you drop them." + Sync);

            // Every setting is synced and gets an Invalidate handler. SettingChanged is found by
            // reflection on each entry's runtime type, so one loop over the base-typed entries
            // hooks all of them. An entry whose type lacks the event is silently skipped.
            Synced.AddRange(new ConfigEntryBase[] { Enabled, AquaticEggs, NoRoofEggs, RequireWater, WaterMargin, PreventDespawn, AnchorInWater });
            foreach (var e in Synced)
                e.GetType().GetEvent("SettingChanged")?.AddEventHandler(e, new System.EventHandler((s, a) => Invalidate()));
        }

        /// <summary>
        /// Pack writes the entries in this list's order, but Unpack matches them by key, so the
        /// receiver's order does not have to agree.
        /// </summary>
        public static readonly List<ConfigEntryBase> Synced = new List<ConfigEntryBase>();
    }
}
