/*
 * Plugin entry point that wires the mod up when BepInEx loads it and follows the Unity object's
 * lifetime afterwards. Awake sets the log source first so later messages reach the BepInEx log. It
 * binds the settings before attaching sync, because sync walks the bound entries, then applies all
 * hooks and logs either the hook count or the failures. Update lets ConfigSync notice the end of a
 * session, and OnDestroy removes every patch made under this plugin's Harmony id.
 */
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace AquaticEggHatching
{
    /// <summary>
    /// Lets selected creatures' eggs hatch like chicken eggs.
    ///
    /// <para>- Aquatic eggs (serpent, leech, bonemaw) only grow in or at water: floating, sunk, or on the shore at the waterline.</para>
    /// <para>- No-roof eggs (Seeker, Tick, Deathsquito, Gjall) still need a
    ///   fire nearby for warmth (campfire, brazier, or anything else
    ///   which emits EffectArea heat) - everything else is vanilla.</para>
    /// <para>- Dropped aquatic eggs never despawn, and eggs resting in water do not drift away.</para>
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(LmtyGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class AquaticEggHatchingPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.jaltavio.aquaticegghatching";
        public const string Name = "Aquatic Egg Hatching";
        public const string Version = "1.0.0";
        public const string LmtyGuid = "ixtania.LetMeTameYou";

        Harmony _harmony;

        void Awake()
        {
            Log.Source = Logger;
            Cfg.Bind(Config);
            ConfigSync.Attach(Config);
            _harmony = new Harmony(Guid);
            var report = EggPatches.ApplyAll(_harmony);

            // The dependency is optional: its absence is only logged, and every hook stays in
            // place.
            if (!Chainloader.PluginInfos.ContainsKey(LmtyGuid))
                Log.Info("Let Me Tame You is not installed - only vanilla eggs on the lists (e.g. DragonEgg -> Hatchling) are affected.");

            if (report.Failed.Count == 0)
                Log.Info($"{Name} {Version} ready: {report.Applied.Count} hooks. Aquatic eggs: {Cfg.AquaticEggs.Value}. No-roof eggs: {Cfg.NoRoofEggs.Value}. RequireWater={Cfg.RequireWater.Value}.");
            else
                Log.Warn($"{Name} {Version}: {report.Applied.Count} hooks attached, {report.Failed.Count} failed: {string.Join("; ", report.Failed)}");
        }

        void Update() => ConfigSync.Tick();

        void OnDestroy() => _harmony?.UnpatchAll(Guid);
    }
}
