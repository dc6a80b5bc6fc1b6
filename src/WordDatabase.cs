/*
 * Keeps the loaded word list in static state and hands out words from it for the quiz.
 * LoadFromJsonString replaces the list with the deserialized JSON array and matches property names
 * regardless of case. If parsing throws, the previous list is kept and the error is logged.
 */
using System.Collections.Generic;
using System.Text.Json;
using MegaCrit.Sts2.Core.Logging;

namespace EnglishLearning.Scripts;

public static class WordDatabase
{
    public static List<WordEntry> Words { get; private set; } = new();
    public static System.Random Random { get; } = new();

    public static void LoadFromJsonString(string json)
    {
        try
        {
            Words = JsonSerializer.Deserialize<List<WordEntry>>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
            Log.Info($"Loaded {Words.Count} words from database", 2);
        }
        catch (System.Exception ex)
        {
            Log.Error($"Failed to load word database: {ex.Message}", 2);
        }
    }

    public static WordEntry GetRandomWord()
    {
        // An empty list returns null. QuizPanel.ShowQuiz treats null as having no word to ask and
        // resumes the play.
        if (Words.Count == 0)
            return null;
        
        return Words[Random.Next(Words.Count)];
    }

    public static WordEntry GetWordByIndex(int index)
    {
        // An index outside 0 to Count-1 returns null instead of throwing.
        if (index < 0 || index >= Words.Count)
            return null;
        return Words[index];
    }
}
