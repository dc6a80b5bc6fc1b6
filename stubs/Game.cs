// Stand-in for the card game that loads the mod, which can't run on these machines: its log, the
// mod loader's attribute, a plain target, and the card play that the mod patches.
using System;
using System.Runtime.CompilerServices;
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;

namespace MegaCrit.Sts2.Core.Logging
{
    /// <summary>Writes each line to the console with its level; the number after the text is not used.</summary>
    public static class Log
    {
        public static void Debug(string text, int depth = 1) => Write("DEBUG", text);

        public static void Info(string text, int depth = 1) => Write("INFO", text);

        public static void Warn(string text, int depth = 1) => Write("WARN", text);

        public static void Error(string text, int depth = 1) => Write("ERROR", text);

        private static void Write(string level, string text) => Console.WriteLine($"[{level}] {text}");
    }
}

namespace MegaCrit.Sts2.Core.Modding
{
    /// <summary>Marks the mod's entry class; the loader calls the static method that it names.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModInitializerAttribute(string methodName) : Attribute
    {
        public string MethodName { get; } = methodName;
    }
}

namespace MegaCrit.Sts2.Core.Entities.Creatures
{
    public class Creature;
}

namespace MegaCrit.Sts2.Core.Nodes.Combat
{
    public class NCardPlay : Node
    {
        public int PlayCount { get; private set; }

        // Never inlined, so every caller goes through Harmony's patch.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TryPlayCard(Creature? target)
        {
            PlayCount++;
            Logging.Log.Info($"Card played on {target?.GetType().Name ?? "no target"}");
        }
    }
}
