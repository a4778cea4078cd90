/*
 * One test a job of the plug-in in a running game: loading, which eggs the rules take, growth in
 * water and by a fire, the hover status, the despawn and the water anchor, and, last, unloading.
 * Each goes through the plug-in as the start loads it and the game's own calls.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AquaticEggHatching.Example;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static AquaticEggHatching.Tests.Game;

namespace AquaticEggHatching.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Each test class touches Game first so its static constructor has loaded the plug-in
        /// once, over the edited settings file, before any test runs.
        /// </summary>
        public PluginTests() => Load();

        /// <summary>
        /// Counts only the patched methods whose Harmony patch info names this plug-in's Guid as an
        /// owner, so patches from any other owner are left out of the count.
        /// </summary>
        internal static int HooksApplied() =>
            Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(AquaticEggHatchingPlugin.Guid));

        [Fact]
        public void Load_binds_the_seven_settings_from_the_file_and_applies_six_hooks()
        {
            Assert.Contains("Let Me Tame You is not installed", LoadLog);
            Assert.Contains("Aquatic Egg Hatching 1.0.0 ready: 6 hooks.", LoadLog);
            Assert.Equal(6, HooksApplied());
            var file = File.ReadAllText(CfgPath);
            Assert.StartsWith("[1 - General]", file);
            // The multiline regex picks the key from each line that starts with a word and " = ",
            // so this checks that all seven settings were written and that they appear in this
            // order.
            Assert.Equal(new[] { "Enabled", "AquaticEggs", "NoRoofEggs", "RequireWater", "WaterMargin", "PreventDespawn", "AnchorInWater" },
                         Regex.Matches(file, @"^(\w+) = ", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
            // The value edited in the file before loading survives binding and is not replaced by
            // the default.
            Assert.Equal("Seeker,Tick", Cfg.NoRoofEggs.Value);    // the value a user edited in the file
        }

        [Fact]
        public void Eggs_count_by_each_name_they_stand_for_and_edits_apply_on_the_next_check()
        {
            // The checks run inside Capture so the lines the plug-in prints while deciding can be
            // checked below.
            string log = Capture(() =>
            {
                // One egg is matched by each name it stands for: its own egg name, the creature it
                // hatches into, or what that creature grows into.
                Assert.True(Program.Egg("LeechEgg_LMTY", Sea, "Fry").CanGrow());             // the Let Me Tame You egg name
                Assert.True(Program.Egg("OddEgg", Sea, "MiniSerpent").CanGrow());            // the creature it hatches into
                Assert.True(Program.Egg("StrangeEgg", Sea, "Larva", "Leech").CanGrow());     // what that grows into
                Assert.False(Program.Egg("ChickenEgg", Sea, "Chick", "Hen").CanGrow());      // vanilla: no fire, no roof
            });
            // The log names the hatchling and its grown form together, and a vanilla egg that
            // matches no rule is not logged at all.
            Assert.Contains("Egg OddEgg (MiniSerpent/Serpent) uses the water rule.", log);
            Assert.DoesNotContain("ChickenEgg", log);
            // The settings are static and shared by every test, so the finally block puts back the
            // defaults even when an assertion fails.
            try
            {
                // With the list reduced to "Neck", the same egg no longer matches on its next
                // CanGrow call, with no reload in between.
                Cfg.AquaticEggs.Value = "Neck";
                Assert.False(Program.Egg("OddEgg", Sea, "MiniSerpent").CanGrow());
                // The list is reset before the plug-in is disabled, so the next failure comes from
                // Enabled alone.
                Cfg.AquaticEggs.Value = Cfg.DefaultAquatic;
                Cfg.Enabled.Value = false;
                Assert.False(Program.Egg("OddEgg", Sea, "MiniSerpent").CanGrow());
            }
            finally { Cfg.AquaticEggs.Value = Cfg.DefaultAquatic; Cfg.Enabled.Value = true; }
        }

        [Fact]
        public void Aquatic_eggs_grow_in_the_sea_or_on_the_shore_but_not_on_dry_land()
        {
            Assert.True(Serpent(Sea).CanGrow());
            Assert.True(Serpent(Shore).CanGrow());
            Assert.False(Serpent(Land).CanGrow());
            // The same egg in the sea stops growing once its item stack holds two.
            var stack = Serpent(Sea);
            stack.GetComponent<ItemDrop>().m_itemData.m_stack = 2;
            Assert.False(stack.CanGrow());
            try
            {
                Cfg.RequireWater.Value = false;
                Assert.True(Serpent(Land).CanGrow());
            }
            finally { Cfg.RequireWater.Value = true; }
        }

        [Fact]
        public void No_roof_eggs_grow_by_a_fire_and_vanilla_eggs_still_need_a_roof()
        {
            Assert.True(Seeker(ByFire).CanGrow());
            Assert.False(Seeker(Land).CanGrow());
            // A chicken egg by the fire still fails until it is marked as under a roof, because
            // only eggs on the no-roof list skip that check.
            var chicken = Program.Egg("ChickenEgg", ByFire, "Chick", "Hen");
            Assert.False(chicken.CanGrow());
            chicken.m_underRoof = true;
            Assert.True(chicken.CanGrow());
        }

        [Fact]
        public void Hovers_show_the_status_once_in_place_of_the_game_words()
        {
            var sea = Serpent(Sea);
            // The status is shown once in both hovers: on its own line in the egg's hover, and
            // after the name in the item hover, above the pick-up prompt.
            Assert.Equal("SerpentEgg_LMTY\n(In water - starting to grow)", sea.GetHoverText());
            Assert.Equal("SerpentEgg_LMTY (In water - starting to grow)\n[E] Pick up", sea.GetComponent<ItemDrop>().GetHoverText());
            // After one growth update the hover reads "Growing in water".
            sea.GrowUpdate();
            Assert.Equal("SerpentEgg_LMTY (Growing in water)\nGrowing", sea.GetHoverText());
            Assert.Equal("SerpentEgg_LMTY\n(Needs water)", Serpent(Land).GetHoverText());
            Assert.Equal("SeekerEgg_LMTY\n(Too cold - needs a fire, no roof needed)", Seeker(Land).GetHoverText());
            Assert.Equal("SeekerEgg_LMTY\n(Warm - starting to grow, no roof needed)", Seeker(ByFire).GetHoverText());
        }

        [Fact]
        public void The_timed_despawn_spares_aquatic_eggs_alone()
        {
            var aquatic = Serpent(Sea).GetComponent<ItemDrop>();
            var chicken = Program.Egg("ChickenEgg", Sea, "Chick").GetComponent<ItemDrop>();
            var wood = new GameObject("Wood(Clone)").AddComponent<ItemDrop>();
            // Unity's overloaded equality reports a destroyed object as null, which is why the
            // checks below compare with null instead of using Assert.NotNull.
            foreach (var item in new[] { aquatic, chicken, wood }) item.TimedDestruction();
            Assert.True(aquatic != null);
            Assert.True(chicken == null);
            Assert.True(wood == null);
            try
            {
                // With PreventDespawn off, the egg that was spared a moment ago is destroyed like
                // any other item.
                Cfg.PreventDespawn.Value = false;
                aquatic.TimedDestruction();
                Assert.True(aquatic == null);
            }
            finally { Cfg.PreventDespawn.Value = true; }
        }

        [Fact]
        public void Aquatic_eggs_in_water_lose_their_sideways_drift_only()
        {
            var drift = new Vector3(1f, -2f, 1f);
            var sea = Serpent(Sea);
            var land = Serpent(Land);
            var notOwned = Serpent(Sea);
            // Marking the egg as owned by another peer leaves its velocity untouched, as the
            // assertions after the frame show.
            notOwned.GetComponent<ZNetView>().m_ownedByOther = true;
            Assert.True(sea.GetComponent<EggAnchor>() != null);
            Assert.True(Program.Egg("ChickenEgg", Sea, "Chick").GetComponent<EggAnchor>() == null);
            foreach (var egg in new[] { sea, land, notOwned }) egg.GetComponent<Rigidbody>().linearVelocity = drift;
            Program.Frame();
            // Only the sideways parts are scaled: 1 × 0.85 gives 0.85 for x and for z, while the
            // vertical −2 stays as it was.
            Assert.Equal(new Vector3(0.85f, -2f, 0.85f), sea.GetComponent<Rigidbody>().linearVelocity);
            Assert.Equal(drift, land.GetComponent<Rigidbody>().linearVelocity);
            Assert.Equal(drift, notOwned.GetComponent<Rigidbody>().linearVelocity);
            try
            {
                Cfg.AnchorInWater.Value = false;
                sea.GetComponent<Rigidbody>().linearVelocity = drift;
                Program.Frame();
                Assert.Equal(drift, sea.GetComponent<Rigidbody>().linearVelocity);
            }
            finally { Cfg.AnchorInWater.Value = true; }
        }
    }

    /// <summary>
    /// UnloadLast sorts this collection after every other, because destroying the plug-in removes
    /// the hooks that all the other tests depend on.
    /// </summary>
    [Collection("Unload")]
    public class UnloadTests
    {
        public UnloadTests() => Load();

        [Fact]
        public void Destroying_the_plugin_object_removes_every_hook()
        {
            var egg = Serpent(Sea);
            Assert.True(egg.CanGrow());
            // Destroying the plug-in's GameObject unpatches everything. After that the same egg
            // follows the game's own rule, cannot grow, and its hover falls back to "(Cold)".
            Object.Destroy(Plugin.gameObject);
            Assert.Equal(0, PluginTests.HooksApplied());
            Assert.False(egg.CanGrow());
            Assert.Equal("SerpentEgg_LMTY\n(Cold)", egg.GetHoverText());
        }
    }
}
