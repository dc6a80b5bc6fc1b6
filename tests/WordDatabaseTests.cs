/*
 * Checks how WordDatabase parses JSON strings into its static word list, and that its lookups give
 * null on an empty list or an index out of range.
 */
using System;
using EnglishLearning.Scripts;
using Xunit;

namespace EnglishLearning.Tests;

public class WordDatabaseTests : IDisposable
{
    // The quiz tests draw from the shared list, so each test here puts word.json back.
    public void Dispose() => WordDatabase.LoadFromJsonString(QuizTests.WordJson);

    [Fact]
    public void LoadReadsTheWordJsonShapeInAnyCaseAndKeepsTheListOnMalformedJson()
    {
        // Keys in mixed case check that property names match case-insensitively.
        WordDatabase.LoadFromJsonString("""
            [{"WORD": "cat", "translations": [{"Translation": "猫", "TYPE": "n."}],
              "Phrases": [{"phrase": "a black cat", "TRANSLATIONS": "一只黑猫"}]}]
            """);
        var cat = Assert.Single(WordDatabase.Words);
        Assert.Equal("cat", cat.Word);
        Assert.Equal(("猫", "n."), (cat.Translations[0].Translation, cat.Translations[0].Type));
        Assert.Equal(("a black cat", "一只黑猫"), (cat.Phrases[0].Phrase, cat.Phrases[0].Translations));

        // Cut off mid-object; the same instance must remain, so the earlier list is kept rather
        // than cleared or reparsed.
        WordDatabase.LoadFromJsonString("""[{"word": """);
        Assert.Same(cat, Assert.Single(WordDatabase.Words));
    }

    [Fact]
    public void LookupsGiveNullOutsideTheList()
    {
        WordDatabase.LoadFromJsonString("[]");
        Assert.Null(WordDatabase.GetRandomWord());

        WordDatabase.LoadFromJsonString("""[{"word": "a"}, {"word": "b"}]""");
        Assert.Null(WordDatabase.GetWordByIndex(-1));
        // With two words, index 2 is one past the end.
        Assert.Null(WordDatabase.GetWordByIndex(2));
        Assert.Equal("b", WordDatabase.GetWordByIndex(1).Word);
    }
}
