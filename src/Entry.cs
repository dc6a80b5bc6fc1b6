/*
 * Runs once when the mod loads. It applies every Harmony patch in this assembly, queues a
 * QuizManager node to join the scene tree root, and registers the assembly's Godot script classes.
 */
using HarmonyLib;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Modding;
using Godot;
using Godot.Bridge;


namespace EnglishLearning.Scripts;


[ModInitializer("Init")]
public class Entry
{
    public static void Init()
    {
        var harmony = new Harmony("sts2.LanraVia.EnglishLearning");
        harmony.PatchAll();

        var quizMgr = new QuizManager();
        var tree=Engine.GetMainLoop() as SceneTree;
        
        if (tree is { Root: not null })
        {
            // The add is deferred, so the node joins the root on the next idle step. The manager's
            // _Ready runs only after that.
            tree.Root.CallDeferred("add_child", quizMgr);
            Log.Debug("QuizManager added to scene tree");
        }
        else
        {
            Log.Error("Could not find scene tree to add QuizManager");
        }
        
        ScriptManagerBridge.LookupScriptsInAssembly(typeof(Entry).Assembly);

        Log.Debug("EnglishLearning Mod initialized!");
    }
}
