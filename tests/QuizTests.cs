/*
 * Drives the mod through the stub engine as the game would. The static constructor runs Entry.Init
 * once, adds the card node to the shared tree and fetches the quiz panel. Each test then plays a
 * card on a new Creature, runs a frame and clicks buttons, checking PlayCount, the panel's
 * visibility and the tree's pause. Tree, card and panel are shared across tests, so every test
 * that opens a quiz answers and continues before it ends, and the next one starts with the quiz
 * closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using EnglishLearning.Scripts;
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Nodes.Combat;
using Xunit;

// The mod's state is static, as in the game, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnglishLearning.Tests;

public class QuizTests
{
    /// <summary>
    /// Also read by WordDatabaseTests, which reloads it to restore the shared list.
    /// </summary>
    internal static readonly string WordJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "word.json"));
    private static readonly SceneTree Tree = new();
    private static readonly NCardPlay Card = new();
    private static readonly QuizPanel Panel;

    // The game calls Entry.Init once; a second PatchAll would add the prefix twice.
    static QuizTests()
    {
        Entry.Init();
        // Runs the calls queued for the first frame, as the example host does after loading the
        // mod, before the manager's panel is looked up.
        Tree.RunFrame();
        Tree.Root.AddChild(Card);
        // If no node of that name sits under the manager, the stub's GetNode creates a new
        // QuizPanel there rather than fail.
        Panel = QuizManager.Instance.GetNode<QuizPanel>("%QuizPanel");
    }

    private static Label WordLabel => Panel.GetNode<Label>("%WordLabel");

    /// <summary>
    /// Looked up on each access; index 0 is Answer1Button and index 3 is Answer4Button.
    /// </summary>
    private static Button[] Buttons => [.. Enumerable.Range(1, 4).Select(i => Panel.GetNode<Button>($"%Answer{i}Button"))];

    // The right button is the one wired to the right handler; a one-word list shows its text on all four.
    private static bool IsRight(Button button) =>
        ((Delegate)typeof(Button).GetField("Pressed", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(button)!)
        .GetInvocationList().Any(handler => handler.Method.Name == "OnCorrectPressed");

    /// <summary>
    /// The frame runs the deferred calls, so the panel and pause reflect the play before the caller
    /// asserts.
    /// </summary>
    private static void Play()
    {
        Card.TryPlayCard(new Creature());
        Tree.RunFrame();
    }

    private static void Click(Button button)
    {
        button.Click();
        Tree.RunFrame();
    }

    /// <summary>
    /// After an answer, every button reads as continue, so Buttons[0] closes the quiz. With right
    /// false, First throws if every button is wired as right.
    /// </summary>
    private static void AnswerAndContinue(bool right)
    {
        Click(Buttons.First(b => IsRight(b) == right));
        Click(Buttons[0]);
    }

    [Fact]
    public void CardPlayIsHeldForAQuizOnAWordFromWordJson()
    {
        var played = Card.PlayCount;
        Play();

        // An unchanged count shows the play was held, not run.
        Assert.Equal(played, Card.PlayCount);
        Assert.True(Panel.Visible);
        Assert.True(Tree.Paused);
        var words = JsonSerializer.Deserialize<List<WordEntry>>(WordJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
        // The shown word must match exactly one entry in word.json.
        var word = Assert.Single(words, w => w.Word == WordLabel.Text);
        // The right text is the first translation's type, a space, then its translation, e.g. "n.
        // 猫" for a noun translated 猫.
        Assert.Equal($"{word.Translations[0].Type} {word.Translations[0].Translation}", Buttons.Single(IsRight).Text);

        AnswerAndContinue(right: false);
    }

    [Fact]
    public void RightAnswerThenContinuePlaysTheCardOnce()
    {
        var played = Card.PlayCount;
        Play();
        Click(Buttons.Single(IsRight));

        Assert.Equal("正确！", WordLabel.Text);
        Assert.All(Buttons, b => Assert.Equal("继续", b.Text));
        Assert.True(Tree.Paused);

        // Uses the last button to show that any of the four continues, not just the first.
        Click(Buttons[3]);
        Assert.False(Tree.Paused);
        Assert.False(Panel.Visible);
        Assert.Equal(played + 1, Card.PlayCount);
    }

    [Fact]
    public void WrongAnswerShowsTheAnswerAndDropsThePlay()
    {
        var played = Card.PlayCount;
        Play();
        // Read before the click, since answering rewrites the buttons.
        var answer = Buttons.Single(IsRight).Text;
        Click(Buttons.First(b => !IsRight(b)));

        Assert.Equal($"正确答案：\n{answer}", WordLabel.Text);
        Click(Buttons[0]);
        Assert.False(Tree.Paused);
        Assert.False(Panel.Visible);
        Assert.Equal(played, Card.PlayCount);

        // The dropped play must not block the next card, which opens a fresh quiz.
        Play();
        Assert.True(Panel.Visible);
        Assert.Equal(played, Card.PlayCount);
        AnswerAndContinue(right: true);
        Assert.Equal(played + 1, Card.PlayCount);
    }

    [Fact]
    public void SecondPlayWhileTheQuizWaitsIsDroppedAndTheFirstStillResolves()
    {
        var played = Card.PlayCount;
        Play();
        var word = WordLabel.Text;
        // Played while the first quiz waits; the label must still show the first word.
        Play();

        Assert.Equal(word, WordLabel.Text);
        Assert.Equal(played, Card.PlayCount);
        AnswerAndContinue(right: true);
        Assert.Equal(played + 1, Card.PlayCount);
    }

    [Fact]
    public void WithoutAWordOrAQuizPanelTheHeldPlayGoesThrough()
    {
        // An empty list leaves no word to ask.
        WordDatabase.LoadFromJsonString("[]");
        try
        {
            var played = Card.PlayCount;
            Play();
            Assert.Equal(played + 1, Card.PlayCount);
            Assert.False(Tree.Paused);
            Assert.False(Panel.Visible);
        }
        finally
        {
            // Restores the words even if an assert fails, so later tests still get quizzes.
            WordDatabase.LoadFromJsonString(WordJson);
        }

        // As when res://QuizPanel.tscn fails to load: the manager is set, its panel is not.
        var panelField = typeof(QuizManager).GetField("_quizPanel", BindingFlags.NonPublic | BindingFlags.Instance)!;
        panelField.SetValue(QuizManager.Instance, null);
        try
        {
            var played = Card.PlayCount;
            Play();
            // Two plays both go through, so neither leaves a quiz waiting that would drop the
            // next.
            Play();
            Assert.Equal(played + 2, Card.PlayCount);
        }
        finally
        {
            panelField.SetValue(QuizManager.Instance, Panel);
        }
    }
}
