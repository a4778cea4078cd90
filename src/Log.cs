/*
 * Sends the plugin's log messages to the BepInEx log source once Plugin.Awake has set Source, and
 * writes them to the console before that.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace AquaticEggHatching
{
    internal static class Log
    {
        internal static BepInEx.Logging.ManualLogSource Source;
        internal static void Info(string m) { if (Source != null) Source.LogInfo(m); else Console.WriteLine("[Info] " + m); }
        internal static void Warn(string m) { if (Source != null) Source.LogWarning(m); else Console.WriteLine("[Warn] " + m); }
    }
}
