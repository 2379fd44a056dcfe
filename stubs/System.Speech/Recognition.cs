// Stand-in for Windows speech recognition (System.Speech.Recognition): the "microphone" is
// standard input, one line a spoken phrase, matched against the loaded grammars with case and
// spacing ignored.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace System.Speech.Recognition
{
    public enum RecognizeMode
    {
        Single,
        Multiple
    }

    public class SemanticValue
    {
        internal SemanticValue(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class RecognitionResult
    {
        internal RecognitionResult(string text, object value)
        {
            Text = text;
            Semantics = new SemanticValue(value);
        }

        public string Text { get; private set; }
        public SemanticValue Semantics { get; private set; }
    }

    public class SpeechRecognizedEventArgs : EventArgs
    {
        internal SpeechRecognizedEventArgs(RecognitionResult result)
        {
            Result = result;
        }

        public RecognitionResult Result { get; private set; }
    }

    public class SemanticResultValue
    {
        internal readonly object Value;

        public SemanticResultValue(object value)
        {
            Value = value;
        }
    }

    public class Choices
    {
        internal readonly List<GrammarBuilder> Alternatives = new List<GrammarBuilder>();

        public Choices(params string[] phrases)
        {
            foreach (var phrase in phrases)
            {
                var builder = new GrammarBuilder();
                builder.Append(phrase);
                Alternatives.Add(builder);
            }
        }

        public Choices(params GrammarBuilder[] alternatives)
        {
            Alternatives.AddRange(alternatives);
        }
    }

    /// <summary>
    /// A sequence of phrases and choices; an appended semantic value becomes the value of every
    /// phrase the builder matches.
    /// </summary>
    public class GrammarBuilder
    {
        private readonly List<Func<IEnumerable<KeyValuePair<string, object>>>> parts = new List<Func<IEnumerable<KeyValuePair<string, object>>>>();
        private object value;

        public CultureInfo Culture { get; set; }

        public void Append(string phrase)
        {
            parts.Add(() => new[] { new KeyValuePair<string, object>(phrase, null) });
        }

        public void Append(Choices choices)
        {
            parts.Add(() => choices.Alternatives.SelectMany(a => a.Phrases()));
        }

        public void Append(SemanticResultValue semanticValue)
        {
            value = semanticValue.Value;
        }

        /// <summary>
        /// Every phrase the builder matches, with its semantic value.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, object>> Phrases()
        {
            IEnumerable<KeyValuePair<string, object>> result = new[] { new KeyValuePair<string, object>("", null) };
            foreach (var part in parts)
            {
                var current = result.ToList();
                result = current.SelectMany(a => part().Select(b => new KeyValuePair<string, object>(a.Key + " " + b.Key, b.Value ?? a.Value)));
            }
            return result.Select(p => new KeyValuePair<string, object>(Normalize(p.Key), value ?? p.Value));
        }

        internal static string Normalize(string text)
        {
            return string.Join(" ", text.ToLowerInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    public class Grammar
    {
        internal readonly Dictionary<string, object> Phrases = new Dictionary<string, object>();

        public Grammar(GrammarBuilder builder)
        {
            foreach (var phrase in builder.Phrases())
                Phrases[phrase.Key] = phrase.Value;
        }
    }

    public class SpeechRecognitionEngine : IDisposable
    {
        private static readonly string[] installedCultures = { "en-US" };
        private readonly List<Grammar> grammars = new List<Grammar>();
        private SynchronizationContext context;
        private Thread listening;
        private volatile bool recognizing;

        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

        /// <summary>
        /// Throws, as Windows does, when no recogniser is installed for the culture.
        /// </summary>
        public SpeechRecognitionEngine(CultureInfo culture)
        {
            // Only en-US counts as installed here, whatever the machine has, where Windows checks
            // the recognisers actually installed.
            if (!installedCultures.Contains(culture.Name))
                throw new ArgumentException("No recognizer of the required ID found.", "culture");
        }

        public void LoadGrammar(Grammar grammar)
        {
            lock (grammars)
                grammars.Add(grammar);
        }

        public void UnloadAllGrammars()
        {
            lock (grammars)
                grammars.Clear();
        }

        /// <summary>
        /// Does nothing, where Windows opens the default audio input.
        /// </summary>
        public void SetInputToDefaultAudioDevice()
        {
        }

        /// <summary>
        /// Listens to standard input until cancelled; results come through the caller's
        /// synchronisation context.
        /// </summary>
        public void RecognizeAsync(RecognizeMode mode)
        {
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            // The mode is ignored, so recognition goes on after a result even for
            // RecognizeMode.Single, which on Windows stops after one phrase.
            recognizing = true;
            // A second call only re-enables listening on the running thread, where Windows throws
            // InvalidOperationException while recognition is still running.
            if (listening != null)
                return;
            listening = new Thread(() =>
            {
                for (var line = Console.In.ReadLine(); line != null; line = Console.In.ReadLine())
                {
                    var phrase = line;
                    if (recognizing)
                        context.Post(_ => Recognize(phrase), null);
                }
            }) { IsBackground = true, Name = "Speech input" };
            listening.Start();
        }

        public void RecognizeAsyncCancel()
        {
            recognizing = false;
        }

        public RecognitionResult EmulateRecognize(string inputText)
        {
            return Recognize(inputText);
        }

        private RecognitionResult Recognize(string text)
        {
            object value = null;
            bool found;
            lock (grammars)
                found = grammars.Any(g => g.Phrases.TryGetValue(GrammarBuilder.Normalize(text), out value));
            if (!found)
                return null;
            var result = new RecognitionResult(text, value);
            SpeechRecognized?.Invoke(this, new SpeechRecognizedEventArgs(result));
            return result;
        }

        public void Dispose()
        {
            recognizing = false;
        }
    }
}
