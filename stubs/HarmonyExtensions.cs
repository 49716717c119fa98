// Stand-in for the PatchAll(Type) overload of the Harmony build that BepInEx ships, which is not
// served as a package: it hands on to Lib.Harmony's class processor.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
