using System;
using System.Globalization;
using System.Speech.Recognition;
using Mars.Common.Logging;

namespace Mars.inPhoto.Voice
{
    /// <summary>
    /// Owns one speech recognition engine. Results reach OnSpeechRecognized only while Enabled;
    /// Running starts and stops listening.
    /// </summary>
    public class CommandListener
    {
        private readonly SpeechRecognitionEngine engine;
        private bool running;

        /// <summary>
        /// The language the grammars are built in and the recogniser is asked for.
        /// </summary>
        public static CultureInfo Culture { get; set; } = new CultureInfo("en-US");

        /// <summary>
        /// False when no recogniser could be had; the listener then never runs.
        /// </summary>
        public bool Supported { get; private set; }

        public bool Enabled { get; set; } = true;

        public bool Running
        {
            get { return running; }
            set
            {
                if (!Supported || value == running)
                    return;
                running = value;
                if (value)
                {
                    engine.SetInputToDefaultAudioDevice();
                    engine.RecognizeAsync(RecognizeMode.Multiple);
                    OnStarted();
                }
                else
                {
                    engine.RecognizeAsyncCancel();
                }
                Log.InfoFormat("Voice recognition running: {0}", running);
            }
        }

        protected CommandListener()
        {
            try
            {
                engine = new SpeechRecognitionEngine(Culture);
                engine.SpeechRecognized += (s, e) =>
                {
                    if (Enabled)
                        OnSpeechRecognized(e.Result);
                };
                Supported = true;
            }
            catch (Exception e)
            {
                Log.Warn("Speech recognition is not available: " + e.Message);
            }
        }

        protected void SetGrammar(Grammar grammar)
        {
            if (!Supported)
                return;
            engine.UnloadAllGrammars();
            engine.LoadGrammar(grammar);
        }

        protected virtual void OnStarted()
        {
        }

        protected virtual void OnSpeechRecognized(RecognitionResult result)
        {
        }
    }
}
