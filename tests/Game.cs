/*
 * The game that the plug-in tests play in. The plug-in's state is static and its hooks are
 * process-wide, so it is loaded once, as the start loads it, over a settings file that a user has
 * edited; the tests run one at a time, and the unload test runs last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AquaticEggHatching.Example;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("AquaticEggHatching.Tests.UnloadLast", "AquaticEggHatching.Tests")]

namespace AquaticEggHatching.Tests
{
    internal static class Game
    {
        public static readonly string CfgPath = Path.Combine("BepInEx", "config", AquaticEggHatchingPlugin.Guid + ".cfg");
        public static readonly AquaticEggHatchingPlugin Plugin;
        /// <summary>What the plug-in logged while it loaded.</summary>
        public static readonly string LoadLog;

        // The ground rises from the sea at x = 0 (Program.World); the campfire is at (100, 40, 0).
        public static readonly Vector3 Sea = new Vector3(-100f, 30f, 0f), Shore = new Vector3(3f, 30.3f, 0f),
                                       Land = new Vector3(60f, 36f, 0f), ByFire = new Vector3(101f, 40.1f, 0f);

        static Game()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
            File.WriteAllText(CfgPath, "[1 - General]\nNoRoofEggs = Seeker,Tick\n");
            AquaticEggHatchingPlugin plugin = null;
            LoadLog = Capture(() => plugin = Program.Load());
            Plugin = plugin;
            Program.World();
        }

        /// <summary>Does nothing itself: the first call runs the static constructor, which loads the plug-in.</summary>
        public static void Load() { }

        public static string Capture(Action act)
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { act(); } finally { Console.SetOut(console); }
            return log.ToString();
        }

        public static EggGrow Serpent(Vector3 at) => Program.Egg("SerpentEgg_LMTY", at, "MiniSerpent");
        public static EggGrow Seeker(Vector3 at) => Program.Egg("SeekerEgg_LMTY", at, "MiniSeeker");
    }

    /// <summary>Runs the "Unload" collection after every other.</summary>
    public class UnloadLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName == "Unload");
    }
}
