/*
 * The start: plays the host's part around the plug-in. As BepInEx it lists the plug-in, creates it
 * on a GameObject (Awake runs), calls its Update each frame and destroys it at the end. As the game
 * it lays out a world with the sea at 30, a shore and a campfire, spawns a few eggs and runs their
 * start, growth check, hovers, physics steps and timed despawn, then hosts a short session that a
 * peer joins. It prints the log and what a player would see. The tests load the plug-in and spawn
 * their eggs through the same helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AquaticEggHatching.Example
{
    public static class Program
    {
        /// <summary>The objects whose Update and FixedUpdate each frame runs.</summary>
        static readonly List<GameObject> s_scene = new List<GameObject>();

        static void Main()
        {
            var plugin = Load();
            World();
            foreach (var egg in new[]
            {
                Egg("SerpentEgg_LMTY", new Vector3(-100f, 30f, 0f), "MiniSerpent"),    // floating in the sea
                Egg("SerpentEgg_LMTY", new Vector3(60f, 36.2f, 0f), "MiniSerpent"),    // on dry land
                Egg("SeekerEgg_LMTY", new Vector3(101f, 40.2f, 0f), "MiniSeeker"),     // by the campfire
                Egg("SeekerEgg_LMTY", new Vector3(80f, 38.2f, 0f), "MiniSeeker"),      // away from it
                Egg("ChickenEgg", new Vector3(99f, 40.2f, 0f), "Chick", "Hen"),        // by the campfire, with no roof
            })
                Play(egg);

            Console.WriteLine("\nA hosted session; a peer joins:");
            var net = ZNet.StartSession(server: true);
            ZRoutedRpc.instance.PeerJoined(2L);
            var sent = ZRoutedRpc.instance.m_sent.Last();
            var (protocol, values) = Received(sent.args[0]);
            Console.WriteLine($"  snapshot for peer {sent.target}, protocol {protocol}:");
            foreach (var pair in values) Console.WriteLine($"    {pair.Key} = {pair.Value}");
            Object.Destroy(net.gameObject);
            Frame();

            Object.Destroy(plugin.gameObject);
            var seaEgg = Egg("SerpentEgg_LMTY", new Vector3(-100f, 30f, 0f), "MiniSerpent");
            Console.WriteLine($"\nUnloaded: a serpent egg in the sea grows: {(seaEgg.CanGrow() ? "yes" : "no")}; hover: {Line(seaEgg.GetHoverText())}");
        }

        /// <summary>As BepInEx: lists the plug-in, creates it on its own GameObject (its Awake runs) and runs the first frame.</summary>
        public static AquaticEggHatchingPlugin Load()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(typeof(AquaticEggHatchingPlugin), typeof(BepInPlugin));
            Chainloader.PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta };
            Console.WriteLine($"[Info   :   BepInEx] Loading [{meta.Name} {meta.Version}]");
            var plugin = new GameObject("BepInEx_Manager").AddComponent<AquaticEggHatchingPlugin>();
            s_scene.Add(plugin.gameObject);
            Frame();
            return plugin;
        }

        /// <summary>One frame with one physics step: the clock advances, then each object's Update and FixedUpdate run.</summary>
        public static void Frame()
        {
            Time.time += 0.02f;
            s_scene.RemoveAll(o => o == null);
            foreach (var o in s_scene.ToArray()) { o.SendMessage("Update"); o.SendMessage("FixedUpdate"); }
        }

        /// <summary>As the game: the sea at 30, ground rising by 1 m each 10 m of x (the shore at x = 0), and a campfire at (100, 40, 0).</summary>
        public static void World()
        {
            ZoneSystem.instance = new ZoneSystem { m_waterLevel = 30f, m_terrain = p => 30f + p.x / 10f };
            var fire = new GameObject("fire_pit");
            fire.transform.position = new Vector3(100f, 40f, 0f);
            fire.AddComponent<EffectArea>().m_radius = 3f;
        }

        /// <summary>
        /// As the game spawns an egg item: its network view, body, item and egg, hatching into the
        /// first of <paramref name="grows"/>, which grows into the next; then its Start runs.
        /// </summary>
        public static EggGrow Egg(string prefab, Vector3 position, params string[] grows)
        {
            var go = new GameObject(prefab + "(Clone)");
            go.transform.position = position;
            go.AddComponent<ZNetView>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<ItemDrop>();
            var egg = go.AddComponent<EggGrow>();
            for (int i = grows.Length - 1; i >= 0; i--)
            {
                var creature = new GameObject(grows[i]);
                if (egg.m_grownPrefab != null) creature.AddComponent<Growup>().m_grownPrefab = egg.m_grownPrefab;
                egg.m_grownPrefab = creature;
            }
            s_scene.Add(go);
            go.SendMessage("Start");
            return egg;
        }

        /// <summary>A sent snapshot as the peer reads it from the bytes that reach it: the protocol, then each key and value.</summary>
        public static (int protocol, Dictionary<string, string> values) Received(object sent)
        {
            var pkg = new ZPackage(((ZPackage)sent).GetArray());
            int protocol = pkg.ReadInt();
            var values = new Dictionary<string, string>();
            for (int n = pkg.ReadInt(); n > 0; n--) values.Add(pkg.ReadString(), pkg.ReadString());
            return (protocol, values);
        }

        static void Play(EggGrow egg)
        {
            Console.WriteLine($"\n{egg.gameObject.name} at {egg.transform.position}:");
            Console.WriteLine($"  grows: {(egg.CanGrow() ? "yes" : "no")}");
            Console.WriteLine($"  hover: {Line(egg.GetHoverText())}");
            Console.WriteLine($"  item hover: {Line(egg.GetComponent<ItemDrop>().GetHoverText())}");
            egg.GrowUpdate();
            Console.WriteLine($"  hover after the growth check: {Line(egg.GetHoverText())}");
            var body = egg.GetComponent<Rigidbody>();
            body.linearVelocity = new Vector3(1f, -0.5f, 1f);
            for (int i = 0; i < 10; i++) Frame();
            Console.WriteLine($"  drift (1.00, -0.50, 1.00) after 10 physics steps: {body.linearVelocity}");
            egg.GetComponent<ItemDrop>().TimedDestruction();
            Console.WriteLine($"  an hour later: {(egg == null ? "despawned" : "still there")}");
        }

        static string Line(string hover) => hover.Replace("\n", " | ");
    }
}
