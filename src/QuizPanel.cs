/*
 * Shows a four-choice vocabulary question over a paused game and reports the outcome to the
 * card-play patch. ShowQuiz picks a word and fills every button with a decoy wired to the
 * wrong-answer handler. It then overwrites one random button with the right translation and
 * rewires that button. The first press shows the result and rewires all buttons to a confirm
 * handler. Confirming unpauses the game and hides the panel. It then either resumes the held card
 * play after a correct answer or drops it after a wrong one.
 */
using System;
using System.Collections.Generic;
using Godot;
using MegaCrit.Sts2.Core.Logging;

namespace EnglishLearning.Scripts;

[GlobalClass]
public partial class QuizPanel : Control
{
    /// <summary>
    /// The scene may fill these exported references. _Ready falls back to unique-name node lookups
    /// for any that are left empty.
    /// </summary>
    [Export] private Label _wordLabel;
    [Export] private Button _Button1;
    [Export] private Button _Button2;
    [Export] private Button _Button3;
    [Export] private Button _Button4;
    private List<Button> buttons;
    private bool _isShowingResult = false;
    
    private WordEntry? _currentWord;
    private string? _correctText;
    public override void _Ready()
    {
        if (_wordLabel == null)
            _wordLabel = GetNode<Label>("%WordLabel");
        if (_Button1 == null)
            _Button1 = GetNode<Button>("%Answer1Button");
        if (_Button2 == null)
            _Button2 = GetNode<Button>("%Answer2Button");
        if (_Button3 == null)
            _Button3 = GetNode<Button>("%Answer3Button");
        if (_Button4 == null)
            _Button4 = GetNode<Button>("%Answer4Button");
        
        // The list order matches the correctIndex cases below: index 0 is _Button1 and index 3 is
        // _Button4.
        buttons = [_Button1,_Button2,_Button3,_Button4];
        
        Hide();
        Log.Debug("QuizPanel created");
    }
    public void ShowQuiz()
    {
        _currentWord = WordDatabase.GetRandomWord();

        if (_currentWord == null)
        {
            Log.Error("[EnglishLearning] 没有可用单词");
            TryPlayCard_Patch.ResumePlay();
            return;
        }

        _correctText = FormatTranslation(_currentWord);

        _wordLabel.Text = _currentWord.Word;
        // Next(0, 4) yields 0 to 3, one value per button. For example, 2 puts the answer on the
        // third button.
        var correctIndex = Random.Shared.Next(0, 4);
        // Subscriptions left over from the previous quiz are removed first, so a single press
        // cannot fire a handler twice.
        ResetButtons();
        foreach (var button in buttons)
        {
            // Decoys are random words; one showing the correct text gives way to the next word in
            // the list that doesn't. Decoys may still match each other.
            var decoy = WordDatabase.GetRandomWord();
            var at = WordDatabase.Words.IndexOf(decoy);
            // Starting one past the decoy's position and wrapping with modulo, the loop tries at
            // most Count-1 other words. For example, with 5 words and the decoy at index 3, it
            // checks 4, 0, 1, 2.
            for (var step = 1; step < WordDatabase.Words.Count && FormatTranslation(decoy) == _correctText; step++)
                decoy = WordDatabase.Words[(at + step) % WordDatabase.Words.Count];
            button.Text = FormatTranslation(decoy);
            button.Pressed += OnWrongPressed;
        }
        switch (correctIndex)
        {
            case 0:
                _Button1.Text = FormatTranslation(_currentWord);
                _Button1.Pressed += OnCorrectPressed;
                // After this removal, the chosen button is wired only to the correct-answer
                // handler.
                _Button1.Pressed -= OnWrongPressed;
                break;
            case 1:
                _Button2.Text = FormatTranslation(_currentWord);
                _Button2.Pressed += OnCorrectPressed;
                _Button2.Pressed -= OnWrongPressed;
                break;
            case 2:
                _Button3.Text = FormatTranslation(_currentWord);
                _Button3.Pressed += OnCorrectPressed;
                _Button3.Pressed -= OnWrongPressed;
                break;
            case 3:
                _Button4.Text = FormatTranslation(_currentWord);
                _Button4.Pressed += OnCorrectPressed;
                _Button4.Pressed -= OnWrongPressed;
                break;
        }

        Show();
        // The pause stops the game while the question is up. Input still reaches the panel through
        // its parent's Always process mode.
        GetTree().Paused = true;

        Log.Info("Quiz shown");
    }
    
    private void ResetButtons()
    {
        foreach (var btn in buttons)
        {
            btn.Pressed -= OnWrongPressed;
            btn.Pressed -= OnCorrectPressed;
            btn.Pressed -= OnConfirmAfterWrong;
            btn.Pressed -= OnConfirmAfterCorrect;
        }
    }

    private void OnCorrectPressed()
    {
        // This flag makes only the first answer press count. It stays set until a confirm handler
        // clears it.
        if (_isShowingResult) return;
        Log.Info("Correct pressed");
        _isShowingResult = true;
        
        _wordLabel.Text = "正确！";
        ResetButtons();
        foreach (var button in buttons)
        {
            button.Text = "继续";
            button.Pressed -= OnWrongPressed;
            button.Pressed -= OnCorrectPressed;
            button.Pressed += OnConfirmAfterCorrect;
        }
    }

    private void OnWrongPressed()
    {
        if (_isShowingResult) return;
        Log.Info("Wrong pressed");
        _isShowingResult = true;
        
        // The label switches from the asked word to the right translation, so the player sees what
        // they missed.
        _wordLabel.Text = $"正确答案：\n{_correctText}";
        ResetButtons();
        foreach (var button in buttons)
        {
            button.Text = "继续";
            button.Pressed -= OnWrongPressed;
            button.Pressed -= OnCorrectPressed;
            button.Pressed += OnConfirmAfterWrong;
        }
    }
    private void OnConfirmAfterCorrect()
    {
        Log.Info("Confirm after correct");
        GetTree().Paused = false;
        Hide();
        // The flag is cleared before handing control back, so the next quiz accepts answers again.
        _isShowingResult = false;
        TryPlayCard_Patch.ResumePlay();
    }

    private void OnConfirmAfterWrong()
    {
        Log.Info("Confirm after wrong");
        GetTree().Paused = false;
        Hide();
        _isShowingResult = false;
        // A wrong answer discards the held play, so the card is not played.
        TryPlayCard_Patch.CancelIntercept();
    }

    internal static string FormatTranslation(WordEntry entry)
    {
        // Only the first translation is shown, as its type followed by its meaning. For example,
        // Type "n." and Translation "x" give "n. x".
        var translation = entry.Translations[0];
        return $"{translation.Type} {translation.Translation}";
    }
}
