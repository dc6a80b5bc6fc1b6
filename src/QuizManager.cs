/*
 * Owns the quiz panel and the word list for the running game. When the node enters the tree, it
 * publishes itself as Instance, reads the word list from the packed resources and adds an instance
 * of the panel scene as its child. The card-play patch calls ShowQuiz. The deferred handler then
 * opens the panel, or, if no panel was loaded, lets the held card play go through at once.
 */
using Godot;
using MegaCrit.Sts2.Core.Logging;

namespace EnglishLearning.Scripts;

[GlobalClass]
public partial class QuizManager : Node
{
    public static QuizManager Instance { get; private set; }
    public override void _Ready()
    {
        Instance = this;
        // Always-mode processing keeps this node and its child panel, which inherits the mode,
        // responsive while the quiz pauses the scene tree.
        ProcessMode=ProcessModeEnum.Always;
        
        LoadWordDatabase();
        LoadSceneFromRes();
        if (_quizPanel != null)
        {
            AddChild(_quizPanel);
            Log.Debug("[EnglishLearning] QuizPanel 场景已加载");
        }
        else
        {
            Log.Error("[EnglishLearning] 无法加载 QuizPanel 场景");
        }
    }

    private void LoadSceneFromRes()
    {
        var path = "res://QuizPanel.tscn";
        
        if (!ResourceLoader.Exists(path))
        {
            Log.Error($"[EnglishLearning] 场景不存在: {path}");
            return;
        }
        // With Reuse, an already cached scene resource is returned instead of being loaded again.
        // If this fails, _quizPanel stays null, and ShowQuizDeferred handles that case.
        var scene = ResourceLoader.Load<PackedScene>(path, null,ResourceLoader.CacheMode.Reuse);
        if (scene != null)
        {
            _quizPanel = scene.Instantiate<QuizPanel>();
            Log.Info("[EnglishLearning] 场景加载成功");
        }
        else
            Log.Error("[EnglishLearning] 加载失败");
    }
    
    [Export]
    public PackedScene? QuizScene;
    private QuizPanel? _quizPanel;

    public void ShowQuiz()
    {
        // 在单词卡中添加UI并显示必须延迟执行
        CallDeferred(nameof(ShowQuizDeferred));
    }

    private void ShowQuizDeferred()
    {
        // A missing panel means no question can be asked, so the intercepted card is played
        // instead of being held forever.
        if (_quizPanel != null)
            _quizPanel.ShowQuiz();
        else
            TryPlayCard_Patch.ResumePlay();
    }
    

    private void LoadWordDatabase()
    {
        var path = "res://word.json";
        if (!FileAccess.FileExists(path))
        {
            Log.Error($"找不到 words.json: {path}");
            return;
        }

        // The using declaration closes the file when the method returns, which is after the whole
        // text has been read.
        using var file = FileAccess.Open(path, FileAccess.ModeFlags.Read);
        if (file == null)
        {
            Log.Error("无法打开 words.json");
            return;
        }

        var jsonString = file.GetAsText();
        WordDatabase.LoadFromJsonString(jsonString);
        
        Log.Info("[EnglishLearning] 从 pck 加载单词库成功");
    }
}
