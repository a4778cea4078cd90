/*
 * Holds the mod's decisions as plain functions over strings, numbers and flags. These parse the
 * creature lists, name and classify an egg, judge the waterline, decide growth, and pick and place
 * the hover status. EggPatches gathers the game values and calls these in order: CreatureNames
 * then Classify for the kind, IsAtWater for the position, CanGrow and StatusText with the same
 * flags, and finally ApplyStatus to splice the status into the hover.
 */
using System.Collections.Generic;

namespace AquaticEggHatching
{
    /// <summary>Pure decisions behind the mod. No game API here.</summary>
    public static class EggRules
    {
        public const string LmtyEggSuffix = "Egg_LMTY";

        // Hover status lines, shown after the base description
        public const string TextGrowingInWater = "(Growing in water)";
        public const string TextGrowing = "(Growing)";
        public const string TextNeedsWater = "(Needs water)";
        public const string TextInWaterStarting = "(In water - starting to grow)";
        public const string TextStarting = "(Starting to grow)";
        public const string TextNeedsFire =
            "(Too cold - needs a fire, no roof needed)";
        public const string TextWarmStarting = "(Warm - starting to grow, no roof needed)";

        public static HashSet<string> ParseList(string csv)
        {
            var set = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(csv)) return set;
            // Commas and semicolons both separate entries, which are trimmed with blanks dropped.
            // So " Leech ; serpent,," gives Leech and serpent, and the ignore-case comparer lets
            // serpent match Serpent.
            foreach (var part in csv.Split(new[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                var t = part.Trim();
                if (t.Length > 0) set.Add(t);
            }
            return set;
        }

        /// <summary>
        /// Prefab name without the clone suffix.
        /// Empty when there is no name.
        /// </summary>
        public static string Clean(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return "";
            // Cuts at the first "(Clone)" and trims, so "Serpent(Clone)" becomes Serpent.
            int cut = prefabName.IndexOf("(Clone)", System.StringComparison.Ordinal);
            return (cut >= 0 ? prefabName.Substring(0, cut) : prefabName).Trim();
        }

        /// <summary>
        /// Every name this egg is known by, checked against the two lists:
        /// <para>- 1.ChickenEgg_LMTY -> Chicken: LMT's own egg object</para>
        /// <para>- 2.<paramref name="grownPrefab"/>: the egg counts as the creature it hatches into (MiniChicken)</para>
        /// <para>- 3.<paramref name="grownTarget"/>: and what that creature grows into (LoxPet)</para>
        /// </summary>
        public static List<string> CreatureNames(string eggPrefab, string grownPrefab, string grownTarget)
        {
            // A list keeps the names in the order they were found, and Add skips repeats and empty
            // names.
            var names = new List<string>();
            void Add(string n) { if (!string.IsNullOrEmpty(n) && !names.Contains(n)) names.Add(n); }
            void AddClean(string raw)
            {
                var c = Clean(raw);
                if (c.Length == 0) return;
                // A MiniSerpent adds MiniSerpent and then Serpent; the length test keeps a bare
                // Mini from becoming an empty name.
                Add(c);
                // A MiniX hatchling is still "the X egg" for the user; Hatchling (the vanilla dragon egg) is not a Mini.
                if (c.Length > 4 && c.StartsWith("Mini", System.StringComparison.Ordinal)) Add(c.Substring(4));
            }

            var egg = Clean(eggPrefab);
            // The suffix is stripped only when something is left, so a prefab named exactly
            // Egg_LMTY adds nothing here.
            if (egg.EndsWith(LmtyEggSuffix, System.StringComparison.Ordinal) && egg.Length > LmtyEggSuffix.Length)
                Add(egg.Substring(0, egg.Length - LmtyEggSuffix.Length));
            // The Dragon Egg counts as Hatchling.
            if (string.Equals(egg, "DragonEgg", System.StringComparison.OrdinalIgnoreCase)) Add("Hatchling");

            AddClean(grownPrefab);       // the creature the egg hatches into now (MiniChicken, HatchlingDragon)
            AddClean(grownTarget);       // and what that creature grows into (LoxPet, loxpet_LMTY)
            return names;
        }

        public static EggKind Classify(IEnumerable<string> names, ICollection<string> aquatic, ICollection<string> noRoof)
        {
            bool isNoRoof = false;
            // Matching goes through each collection's own Contains, so ignoring case depends on
            // the sets ParseList builds.
            foreach (var n in names)
            {
                if (aquatic.Contains(n)) return EggKind.Aquatic;   // aquatic wins when a creature is on both lists
                if (noRoof.Contains(n)) isNoRoof = true;
            }
            return isNoRoof ? EggKind.NoRoof : EggKind.Vanilla;
        }

        /// <summary>
        /// Standing at the waterline: an egg still counts as at the water when it sits no higher than the
        /// water surface plus <paramref name="margin"/>, so the whole shore, not just the waves, is covered and
        /// inland lakes and rivers count too.
        /// <para><paramref name="liquidLevel"/> is the game's liquid level (ocean, lakes, rivers), -1000 or lower when there is none; <paramref name="seaLevel"/> only counts where the ground lies below it plus the margin.</para>
        /// </summary>
        public static bool IsAtWater(float eggY, float liquidLevel, float groundHeight, float seaLevel, float margin)
        {
            float surface;
            if (liquidLevel > -1000f)
                surface = liquidLevel;
            else if (groundHeight < seaLevel + margin)
                surface = seaLevel;
            else
                return false;
            // With water at 20 and a margin of 0.5, an egg at 20.4 counts and one at 20.6 does
            // not. With no liquid, ground at 40 and sea at 20, the egg is never at water.
            return eggY <= surface + margin;
        }

        public static bool CanGrow(EggKind kind, bool stacked, bool requireWater, bool atWater, bool needFire, bool inHeat)
        {
            // A stack never grows, whatever its kind or surroundings.
            if (stacked) return false;
            switch (kind)
            {
                // With RequireWater off an aquatic egg grows anywhere; with it on, it grows only
                // at water.
                case EggKind.Aquatic: return !requireWater || atWater;
                case EggKind.NoRoof:  return !needFire || inHeat;         // warmth from a heat effect (campfire, brazier, Let Me Tame You's lantern), no roof needed
                default:              return false;                      // never called for Vanilla
            }
        }

        public static string StatusText(EggKind kind, bool stacked, bool growing, bool requireWater, bool atWater, bool needFire, bool inHeat)
        {
            if (kind == EggKind.Vanilla || stacked) return null;
            if (kind == EggKind.Aquatic)
            {
                if (growing) return requireWater ? TextGrowingInWater : TextGrowing;
                // Before growth: water required and found gives the in-water line, and water
                // required but missing gives Needs water. When water is not required, the line is
                // always Starting.
                return !requireWater || !atWater ? (requireWater ? TextNeedsWater : TextStarting)
                                                 : (requireWater ? TextInWaterStarting : TextStarting);
            }
            if (growing) return null;                                     // vanilla already hovers "Growing..." with a completion %
            // A NoRoof egg shows Too cold only when a fire is required and no heat area covers it;
            // otherwise it shows the warm line.
            return needFire && !inHeat ? TextNeedsFire : TextWarmStarting;
        }

        /// <summary>
        /// Swaps vanilla's warm / cold wording for our status text, same position on its line.
        /// Falls back to the end of the first line when the hover has no climate wording.
        /// </summary>
        public static string ApplyStatus(string hover, string warmText, string coldText, string status)
        {
            if (string.IsNullOrEmpty(hover) || string.IsNullOrEmpty(status)) return hover;
            var text = hover;
            // Cold wording is replaced first, then warm. A phrase that is empty or already equals
            // the status is skipped, so it is never replaced by itself.
            foreach (var from in new[] { coldText, warmText })
            {
                if (string.IsNullOrEmpty(from) || from == status) continue;
                text = text.Replace(from, status);
            }
            int i = text.IndexOf(status, System.StringComparison.Ordinal);
            if (i < 0)
            {
                // With no status in the text, the status goes before the first line break, or at
                // the end when the text has none or begins with one. For "Egg\nHint" that gives
                // "Egg (Growing)\nHint".
                int nl = text.IndexOf('\n');
                return nl > 0 ? text.Substring(0, nl) + " " + status + text.Substring(nl) : text + " " + status;
            }
            // A hover that still ends with our line is listed twice (the egg's own hover text and the recipe wrapper, which appends on its own); keep one copy.
            for (int j; (j = text.IndexOf(status, i + status.Length, System.StringComparison.Ordinal)) >= 0;)
            {
                int start = j > 0 && text[j - 1] == ' ' ? j - 1 : j;
                text = text.Remove(start, j + status.Length - start);
            }
            return text;
        }
    }
}
