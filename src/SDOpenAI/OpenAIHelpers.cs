/*
 * Holds two fixed lookups: the German instruction texts, by key, that go in front of VBA code or
 * selected text before it is sent to a model, and the context size in tokens of known model names.
 * Both are static and need no setup.
 */
using System;
using System.Collections.Generic;

namespace SDOpenAI
{
    public static class OpenAIHelpers
    {
        /// <summary>
        /// Keys are matched case-sensitively with the default comparer. Reading a key not listed
        /// here through the indexer throws KeyNotFoundException, while TryGetValue returns false. A
        /// repeated key in this initializer would make the class fail when it is first used.
        /// </summary>
        private static Dictionary<string, string> _prompts = new Dictionary<string, string>()
        {
            // The code prompts are followed by " " and the code.
            { "VBACodeCompletion", "Vervollständige den folgenden VBA Code. Antworte ausschließlich mit dem vollständigen VBA Code als reinem Text, ohne Erklärungen und ohne Markdown:" },
            { "VBACodeOptimization", "Optimiere den folgenden VBA Code hinsichtlich Lesbarkeit, Fehlerbehandlung und Geschwindigkeit. Antworte ausschließlich mit dem optimierten VBA Code als reinem Text, ohne Erklärungen und ohne Markdown:" },
            { "VBACodeCompletionContext", "Zur Orientierung folgt der Code der Prozeduren, die mit dem zu bearbeitenden Code zusammenhängen. Verwende ihn nur als Kontext und gib ihn nicht zurück:" },
            { "TextCompletionContext", "Zur Orientierung folgt der übrige Text der E-Mail, in der der zu bearbeitende Text steht. Verwende ihn nur als Kontext:" },
            // The text actions are followed directly by the selected text.
            { "TextCorrection", "Korrigiere Rechtschreibung und Grammatik des folgenden Textes und antworte nur mit dem korrigierten Text: " },
            { "TextImprove", "Verbessere Stil und Verständlichkeit des folgenden Textes und antworte nur mit dem verbesserten Text: " },
            { "TextShorten", "Kürze den folgenden Text auf das Wesentliche und antworte nur mit dem gekürzten Text: " },
            { "TextExpand", "Formuliere den folgenden Text ausführlicher und antworte nur mit dem neuen Text: " },
            { "TextFormal", "Formuliere den folgenden Text formeller und antworte nur mit dem neuen Text: " },
            { "TextTranslateEnglish", "Übersetze den folgenden Text ins Englische und antworte nur mit der Übersetzung: " }
        };

        /// <summary>The German default prompts by key.</summary>
        public static Dictionary<string, string> Prompts
        {
            // Returns this one shared instance, not a copy, so an entry that any caller adds or
            // replaces is seen by every later caller.
            get { return _prompts; }
        }
    }

    public static class OpenAISupportedEngines
    {
        /// <summary>The context size (tokens) of an engine, 4096 for unknown ones.</summary>
        public static int MaxTokens(string engine)
        {
            // Only these exact, case-sensitive names are known, so "GPT-4o" or a name with an
            // added suffix falls through to the default. A null engine also reaches the default
            // and gives 4096 rather than throwing.
            switch (engine)
            {
                case "gpt-3.5-turbo":
                case "gpt-3.5-turbo-16k":
                    return 16385;
                case "gpt-4":
                    return 8192;
                case "gpt-4-32k":
                    return 32768;
                case "gpt-4-turbo":
                case "gpt-4o":
                case "gpt-4o-mini":
                case "o1-mini":
                case "o1-preview":
                    return 128000;
                case "o3-mini":
                    return 200000;
                default:
                    return 4096;
            }
        }
    }
}
