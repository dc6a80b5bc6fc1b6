/*
 * Plain data classes that the JSON word list deserializes into: a word, its typed translations and
 * its phrases.
 */
using System.Collections.Generic;

namespace EnglishLearning.Scripts;

public class WordEntry
{
    public string Word { get; set; }
    public List<TranslationEntry> Translations { get; set; }
    public List<PhraseEntry> Phrases { get; set; }
}

public class TranslationEntry
{
    public string Translation { get; set; }
    
    public string Type { get; set; }
}
public class PhraseEntry
{
    public string Phrase { get; set; }
    /// <summary>
    /// This is a single string, unlike the list on WordEntry.
    /// </summary>
    public string Translations { get; set; }
}
