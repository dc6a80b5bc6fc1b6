// A short example that does the game's part, so the mod runs as players run it: it loads the mod
// as the mod loader does, runs the frames, plays cards on a target and passes clicks to the quiz.
// Input, one a line: p plays a card, 1 to 4 clicks that quiz button, q or the end of input quits.
using System;
using System.Linq;
using System.Reflection;
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Nodes.Combat;

var tree = new SceneTree();
var entry = Assembly.Load("EnglishLearning").GetTypes().First(type => type.IsDefined(typeof(ModInitializerAttribute)));
var init = entry.GetCustomAttribute<ModInitializerAttribute>()!.MethodName;
entry.GetMethod(init)!.Invoke(null, null);
tree.RunFrame();

var card = new NCardPlay();
tree.Root.AddChild(card);
var target = new Creature();
var panel = tree.Root.GetNode<Control>("%QuizPanel");

while (Console.ReadLine()?.Trim() is { } line && line != "q")
{
    if (line == "p")
        card.TryPlayCard(target);
    else if (int.TryParse(line, out var number) && number is >= 1 and <= 4)
        panel.GetNode<Button>($"%Answer{number}Button").Click();
    tree.RunFrame();

    if (panel.Visible)
    {
        Console.WriteLine($"  {panel.GetNode<Label>("%WordLabel").Text.Replace("\n", "\n  ")}");
        for (var i = 1; i <= 4; i++)
            Console.WriteLine($"  {i}. {panel.GetNode<Button>($"%Answer{i}Button").Text}");
    }
    Console.WriteLine($"cards played: {card.PlayCount}, paused: {tree.Paused}");
}
