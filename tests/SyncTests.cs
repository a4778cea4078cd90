/*
 * Settings sync in a session: what a host sends, how a client plays by the server's settings and
 * gets its own back when the session ends, and the branches of ConfigSync.Unpack.
 */
using System.Collections.Generic;
using System.IO;
using AquaticEggHatching.Example;
using BepInEx.Configuration;
using Xunit;
using static AquaticEggHatching.Tests.Game;

namespace AquaticEggHatching.Tests
{
    public class SyncTests
    {
        public SyncTests() => Load();

        /// <summary>
        /// Builds a package laid out as a protocol number, a pair count, and then each key followed
        /// by its value, for feeding straight to Receive and Unpack.
        /// </summary>
        static ZPackage Snapshot(int protocol, params (string key, string value)[] pairs)
        {
            var pkg = new ZPackage();
            pkg.Write(protocol);
            pkg.Write(pairs.Length);
            foreach (var (key, value) in pairs) { pkg.Write(key); pkg.Write(value); }
            return pkg;
        }

        /// <summary>
        /// After destroying the session object, a frame is run so that whatever reacts to the
        /// session ending has finished before the test goes on.
        /// </summary>
        static void EndSession(ZNet net)
        {
            UnityEngine.Object.Destroy(net.gameObject);
            Program.Frame();
        }

        [Fact]
        public void A_host_sends_a_joining_peer_the_snapshot_and_every_peer_each_edit()
        {
            var net = ZNet.StartSession(server: true);
            try
            {
                var rpc = ZRoutedRpc.instance;
                // When peer 7 joins, exactly one message goes out: the snapshot, sent only to that
                // peer.
                rpc.PeerJoined(7L);
                var joined = Assert.Single(rpc.m_sent);
                Assert.Equal((7L, ConfigSync.Rpc), (joined.target, joined.method));
                var (protocol, snapshot) = Program.Received(joined.args[0]);
                Assert.Equal(ConfigSync.Protocol, protocol);
                Assert.Equal(7, snapshot.Count);
                Assert.Equal("0.5", snapshot["WaterMargin"]);
                // Each edit on the host sends a second message addressed to target 0. Going by the
                // test name, that reaches every peer. The float 1 is written as "1".
                Cfg.WaterMargin.Value = 1f;
                Assert.Equal(0L, rpc.m_sent[1].target);
                Assert.Equal("1", Program.Received(rpc.m_sent[1].args[0]).values["WaterMargin"]);
            }
            finally { Cfg.WaterMargin.Value = 0.5f; EndSession(net); }
        }

        [Fact]
        public void A_client_plays_by_the_server_settings_until_the_session_ends()
        {
            var dry = Serpent(Land);
            var hosted = ZNet.StartSession(server: true);
            // A snapshot received while this side is hosting changes nothing, so the dry egg still
            // cannot grow.
            ZRoutedRpc.instance.Receive(2L, ConfigSync.Rpc, Snapshot(ConfigSync.Protocol, ("RequireWater", "false")));
            EndSession(hosted);
            Assert.False(dry.CanGrow());

            var net = ZNet.StartSession(server: false);
            // A snapshot under another protocol is logged and ignored.
            string log = Capture(() => ZRoutedRpc.instance.Receive(1L, ConfigSync.Rpc, Snapshot(ConfigSync.Protocol + 1, ("RequireWater", "false"))));
            Assert.Contains("another Aquatic Egg Hatching sync protocol", log);
            Assert.False(dry.CanGrow());
            ZRoutedRpc.instance.Receive(1L, ConfigSync.Rpc, Snapshot(ConfigSync.Protocol, ("RequireWater", "false")));
            // The server's RequireWater = false applies in memory only, and the user's file still
            // keeps true.
            Assert.True(dry.CanGrow());
            Assert.Contains("RequireWater = true", File.ReadAllText(CfgPath));
            EndSession(net);
            // Ending the session brings back the local settings and turns saving on set back on.
            Assert.False(dry.CanGrow());
            Assert.True(Plugin.Config.SaveOnConfigSet);
        }

        [Fact]
        public void Unpack_counts_changed_values_and_leaves_everything_on_another_protocol()
        {
            // A throwaway file with saving turned off, so Bind and Unpack write nothing to disk.
            var cfg = new ConfigFile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), false) { SaveOnConfigSet = false };
            var flag = cfg.Bind("s", "Flag", true, "");
            var margin = cfg.Bind("s", "Margin", 0.5f, "");
            var entries = new List<ConfigEntryBase> { flag, margin };
            // The unknown key is skipped, and Flag already holds true, so only Margin changes and
            // the count is 1.
            Assert.Equal(1, ConfigSync.Unpack(Snapshot(ConfigSync.Protocol, ("Unknown", "x"), ("Flag", "true"), ("Margin", "1.5")), entries));
            Assert.Equal(1.5f, margin.Value);
            // Another protocol returns −1 and applies nothing, so Flag stays true.
            Assert.Equal(-1, ConfigSync.Unpack(Snapshot(ConfigSync.Protocol + 1, ("Flag", "false")), entries));
            Assert.True(flag.Value);
        }
    }
}
