/*
 * Keeps clients on the host's settings for the length of a session. When a routed RPC system is
 * created, the snapshot handler is registered on it. The host then sends a packed snapshot to each
 * new peer, and to every peer after any local edit. A client applies the snapshot in memory with
 * saving switched off. Once the session's ZNet instance is gone, the client reloads its local file
 * and turns saving back on.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace AquaticEggHatching
{
    /// <summary>
    /// Server ships its settings to the player and they override the local ones until the session ends.
    /// Payload: version + count + {key, serialized} in Cfg.Synced order.
    /// </summary>
    internal static class ConfigSync
    {
        public const string Rpc = "AquaticEggHatching_Config";
        public const int Protocol = 1;

        static ConfigFile s_cfg;
        /// <summary>
        /// Set while values are written from a snapshot or a reload, so the change events those
        /// writes raise are not broadcast again.
        /// </summary>
        static bool s_applying;
        /// <summary>
        /// True from an applied snapshot until the local file has been reloaded.
        /// </summary>
        static bool s_remote;

        public static void Attach(ConfigFile cfg)
        {
            s_cfg = cfg;
            foreach (var e in Cfg.Synced)
                e.GetType().GetEvent("SettingChanged")?.AddEventHandler(e,
                    new System.EventHandler((s, a) => OnChanged()));     // local edit, host sends the new values to everyone
        }

        static void OnChanged()
        {
            if (s_applying) return;
            var z = ZNet.instance;
            if (z != null && z.IsServer() && ZRoutedRpc.instance != null)
                ZRoutedRpc.instance.InvokeRoutedRPC(0L, Rpc, Pack(Cfg.Synced));
        }

        public static void OnRoutedRpcCreated(ZRoutedRpc rpc)
        {
            if (rpc == null) return;
            rpc.Register<ZPackage>(Rpc, OnSnapshot);
            rpc.m_onNewPeer += OnNewPeer;
        }

        static void OnNewPeer(long uid)
        {
            var z = ZNet.instance;
            // A newly joined peer receives the host's current snapshot, addressed to its uid only.
            if (z != null && z.IsServer() && ZRoutedRpc.instance != null)
                ZRoutedRpc.instance.InvokeRoutedRPC(uid, Rpc, Pack(Cfg.Synced));
        }

        public static ZPackage Pack(IList<ConfigEntryBase> entries)
        {
            var pkg = new ZPackage();
            pkg.Write(Protocol);
            pkg.Write(entries.Count);
            foreach (var e in entries) { pkg.Write(e.Definition.Key); pkg.Write(e.GetSerializedValue()); }
            return pkg;
        }

        /// <summary>Returns how many values changed, or -1 if the protocol does not match.</summary>
        public static int Unpack(ZPackage pkg, IList<ConfigEntryBase> entries)
        {
            // A different protocol number stops reading right after the header, before the count,
            // and leaves every entry untouched.
            if (pkg.ReadInt() != Protocol) return -1;
            int n = pkg.ReadInt();
            int changed = 0;
            for (int i = 0; i < n; i++)
            {
                string key = pkg.ReadString(), value = pkg.ReadString();
                // Pairs are matched by key, so an unknown key is read and dropped. An unchanged
                // value is not counted: a snapshot that differs from the local values only in
                // Enabled returns 1.
                foreach (var e in entries)
                {
                    if (e.Definition.Key != key) continue;
                    if (e.GetSerializedValue() == value) continue;
                    e.SetSerializedValue(value);
                    changed++;
                }
            }
            return changed;
        }

        static void OnSnapshot(long sender, ZPackage pkg)
        {
            var z = ZNet.instance;
            if (z == null || z.IsServer() || s_cfg == null) return;   // singleplayer keeps the local file

            s_applying = true;
            try
            {
                // Remote values must not be written to the local .cfg.
                s_cfg.SaveOnConfigSet = false;
                int changed = Unpack(pkg, Cfg.Synced);
                // On a protocol mismatch, saving is turned back on and s_remote stays false, so
                // nothing is reloaded later.
                if (changed < 0) { s_cfg.SaveOnConfigSet = true; Log.Warn("Server runs another Aquatic Egg Hatching sync protocol - using local settings."); return; }
                // Marked only after the protocol matched. The finally below then clears the parsed
                // lists and the kind cache, so the server's lists apply to the next egg check.
                s_remote = true;
                Log.Info("Using the server's Aquatic Egg Hatching settings (" + changed + " differ from local).");
            }
            catch (System.Exception ex) { Log.Warn("Could not read server settings: " + ex.Message); }
            finally { s_applying = false; Cfg.Invalidate(); }
        }

        // Restores the local settings once the session is gone.
        public static void Tick() { if (s_remote && ZNet.instance == null) OnZNetDestroyed(); }

        public static void OnZNetDestroyed()
        {
            // Does nothing unless a snapshot was applied, so leaving a singleplayer or hosted game
            // keeps the local values as they are.
            if (!s_remote || s_cfg == null) return;
            s_remote = false;
            s_applying = true;
            // Reload re-reads the local file, which the remote values never reached, while
            // s_applying keeps any resulting change events from being broadcast.
            try { s_cfg.Reload(); s_cfg.SaveOnConfigSet = true; }
            catch (System.Exception ex) { Log.Warn("Could not restore local settings: " + ex.Message); }
            finally { s_applying = false; Cfg.Invalidate(); }
        }
    }
}
