/*
 * The rules behind the egg jobs, one group each: list parsing, clean names, the names an egg
 * stands for, its kind, the waterline, growth, the status line and where it goes in a hover.
 */
using Xunit;
using static AquaticEggHatching.EggRules;

namespace AquaticEggHatching.Tests
{
    /// <summary>
    /// Each check calls the EggRules functions directly through the static import with plain
    /// values, so no scene, world or session has to be set up.
    /// </summary>
    public class EggRulesTests
    {
        [Fact]
        public void ParseList_splits_on_commas_and_semicolons_trims_and_ignores_case()
        {
            // " Leech ; serpent,, " gives exactly two entries, trimmed and in order; the empty
            // pieces around ",," and at the end are dropped.
            var set = ParseList(" Leech ; serpent,, ");
            Assert.Equal(new[] { "Leech", "serpent" }, set);
            // "SERPENT" is found although "serpent" was stored, so lookups ignore case while the
            // stored spelling stays as written.
            Assert.Contains("SERPENT", set);
            // A null list gives an empty set, not an exception.
            Assert.Empty(ParseList(null));
        }

        [Fact]
        public void Clean_cuts_at_the_first_clone_suffix_and_trims()
        {
            // Cutting at the first "(Clone)" also drops the second one, and the leading space is
            // trimmed away.
            Assert.Equal("Neck", Clean(" Neck (Clone)(Clone)"));
            Assert.Equal("Serpent", Clean("Serpent"));
            // Null becomes the empty string, so callers can compare names without a null test.
            Assert.Equal("", Clean(null));
        }

        [Fact]
        public void CreatureNames_lists_each_name_once_in_the_order_found()
        {
            // "SerpentEgg_LMTY(Clone)" gives "Serpent" first and the hatchling follows; the third
            // "Serpent" is a repeat, so it is listed only once.
            Assert.Equal(new[] { "Serpent", "MiniSerpent" }, CreatureNames("SerpentEgg_LMTY(Clone)", "MiniSerpent(Clone)", "Serpent"));
            // A null third name adds nothing to the list.
            Assert.Equal(new[] { "Hatchling" }, CreatureNames("DragonEgg", "Hatchling", null));
            // Neither a bare suffix nor a bare Mini leaves an empty name.
            Assert.Equal(new[] { "Mini" }, CreatureNames("Egg_LMTY", "Mini", ""));
        }

        [Fact]
        public void Classify_lets_the_aquatic_list_win_over_an_earlier_no_roof_match()
        {
            var aquatic = ParseList("Serpent");
            var noRoof = ParseList("Seeker,Serpent");
            // "serpent" matches both lists regardless of case, and Aquatic wins even though
            // "Seeker" matched the no-roof list first.
            Assert.Equal(EggKind.Aquatic, Classify(new[] { "Seeker", "serpent" }, aquatic, noRoof));
            Assert.Equal(EggKind.NoRoof, Classify(new[] { "Seeker" }, aquatic, noRoof));
            Assert.Equal(EggKind.Vanilla, Classify(new[] { "Chicken" }, aquatic, noRoof));
        }

        [Fact]
        public void IsAtWater_measures_from_the_liquid_else_from_the_sea_where_the_ground_is_low()
        {
            // With a liquid surface at 20 and a margin of 0.5, 20.5 still counts and 20.6 does
            // not, so the bound is inclusive.
            Assert.True(IsAtWater(20.5f, 20f, 100f, 30f, 0.5f));     // the liquid counts whatever the ground
            Assert.False(IsAtWater(20.6f, 20f, 0f, 30f, 0.5f));
            Assert.True(IsAtWater(30.5f, -1000f, 30.4f, 30f, 0.5f)); // -1000 means no liquid: the sea level
            Assert.False(IsAtWater(0f, -10000f, 30.5f, 30f, 0.5f));   // ground above sea level plus margin
        }

        [Fact]
        public void CanGrow_follows_the_kind_and_a_stack_never_grows()
        {
            // The aquatic and no-roof kinds each get at least one case that grows and one that
            // does not; the vanilla case is only checked failing.
            Assert.False(CanGrow(EggKind.Aquatic, true, false, true, false, false));
            Assert.False(CanGrow(EggKind.Aquatic, false, true, false, true, true));
            Assert.True(CanGrow(EggKind.Aquatic, false, false, false, true, false));
            Assert.False(CanGrow(EggKind.NoRoof, false, false, true, true, false));
            Assert.True(CanGrow(EggKind.NoRoof, false, true, false, false, false));
            Assert.False(CanGrow(EggKind.Vanilla, false, false, true, false, true));
        }

        [Fact]
        public void StatusText_picks_the_line_for_the_kind_and_state()
        {
            // A vanilla egg gets no status line even with every flag set, so its hover stays as
            // the game writes it.
            Assert.Null(StatusText(EggKind.Vanilla, false, false, true, true, true, true));
            Assert.Null(StatusText(EggKind.Aquatic, true, false, true, true, false, false));
            Assert.Equal(TextGrowingInWater, StatusText(EggKind.Aquatic, false, true, true, false, false, false));
            Assert.Equal(TextGrowing, StatusText(EggKind.Aquatic, false, true, false, false, false, false));
            Assert.Equal(TextInWaterStarting, StatusText(EggKind.Aquatic, false, false, true, true, false, false));
            Assert.Equal(TextNeedsWater, StatusText(EggKind.Aquatic, false, false, true, false, false, false));
            Assert.Equal(TextStarting, StatusText(EggKind.Aquatic, false, false, false, true, false, false));
            Assert.Null(StatusText(EggKind.NoRoof, false, true, false, false, true, false));
            Assert.Equal(TextNeedsFire, StatusText(EggKind.NoRoof, false, false, false, false, true, false));
            Assert.Equal(TextWarmStarting, StatusText(EggKind.NoRoof, false, false, false, false, false, false));
        }

        [Fact]
        public void ApplyStatus_replaces_the_climate_words_in_place_or_adds_the_status_to_the_first_line_once()
        {
            // "(Cold)" is replaced on its own line, and the lines around it are kept.
            Assert.Equal("Egg\n(Growing)\nHint", ApplyStatus("Egg\n(Cold)\nHint", "(Warm)", "(Cold)", "(Growing)"));
            Assert.Equal("Egg (Growing)\nHint", ApplyStatus("Egg\nHint", "(Warm)", "(Cold)", "(Growing)"));
            // An empty first line is skipped, and the status joins "Egg".
            Assert.Equal("\nEgg (Growing)", ApplyStatus("\nEgg", "(Warm)", "(Cold)", "(Growing)"));
            // Copies already present are removed, leaving one status on the first line.
            Assert.Equal("Egg (Growing)\nHint", ApplyStatus("Egg (Growing)\nHint (Growing)", "(Warm)", "(Cold)", "(Growing)"));
            // A null status leaves the text untouched.
            Assert.Equal("Egg (Warm)", ApplyStatus("Egg (Warm)", "(Warm)", "(Cold)", null));
        }
    }
}
