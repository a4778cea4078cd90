/*
 * Sends the plugin's log messages to the BepInEx log source once AquaticEggHatchingPlugin.Awake has
 * set Source, and writes them to the console before that.
 */
using System;

namespace AquaticEggHatching
{
    internal static class Log
    {
        internal static BepInEx.Logging.ManualLogSource Source;
        internal static void Info(string m) { if (Source != null) Source.LogInfo(m); else Console.WriteLine("[Info] " + m); }
        internal static void Warn(string m) { if (Source != null) Source.LogWarning(m); else Console.WriteLine("[Warn] " + m); }
    }
}
