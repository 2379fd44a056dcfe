/*
 * Speaks a fixed warning phrase and runs a blocking four-step countdown. It raises Tick with
 * counts 0 to 3, one second apart. The lazily created instance flags itself unavailable when the
 * OS lacks text-to-speech or the synthesizer cannot be set up. Enabled is static and starts from
 * the saved setting. Execute starts speech asynchronously, walks the ticks on the calling thread,
 * and then waits on an event that is signalled when the ticks complete.
 */
using Mars.Common.Logging;
using Mars.Common.Tools;
using Mars.inPhoto.Voice;
using Mars.inPhoto.Voice.Properties;
using System;
using System.Reactive.Linq;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows.Forms;

namespace Mars.inPhoto.Voice
{
    public class Informant
    {
        public const string Text = "Attention. Look into the camera. Shooting.";
        private static readonly TimeSpan intervalBetweenCounts;

        private const int TickCount = 4;

        private static Informant instance;
        public static Informant Instance => instance ?? (instance = new Informant());

        /// <summary>
        /// Cleared by the constructor when TTS is missing, or when synthesizer setup fails. Reading
        /// Available also creates the instance if needed.
        /// </summary>
        private static bool available = true;
        public static bool Available => available && Instance != null;

        private SpeechSynthesizer synthesizer;
        public static bool Enabled { get; set; }

        private bool running;

        internal event EventHandler<EventArgs<int>> Tick;
        internal event EventHandler Reseted;

        static Informant()
        {
            intervalBetweenCounts = TimeSpan.FromSeconds(1);
            Enabled = Settings.Default.VoiceInformantEnabled;
        }

        /// <summary>
        /// Set by OnCompleted and consumed by WaitCompleted. Because it resets automatically, each
        /// Execute waits for its own signal.
        /// </summary>
        private readonly AutoResetEvent completed = new AutoResetEvent(false);

        public Informant()
        {
            if (!OSUtils.IsTtsSupportedByOS())
            {
                Log.Info("Text-to-speech is not supported on the system");
                available = false;
                return;
            }

            InitSyntheser();
        }

        private void InitSyntheser()
        {
            try
            {
                synthesizer = new SpeechSynthesizer();
                synthesizer.SetOutputToDefaultAudioDevice();
                Log.Info($"Informant initialized. Enabled={Enabled}");
            }
            catch (Exception e)
            {
                HandleInitError(e);
            }
        }

        private static void HandleInitError(Exception e)
        {
            Log.Error(e.ToString());
            available = false;
            MessageBox.Show(Resources.TextSynthesizer_SpeechSynthIsNotAvailable, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Returns immediately when disabled or when a countdown is already running. Otherwise it
        /// blocks the caller for about TickCount × 1 s = 4 s. Range(0, 4) emits 0, 1, 2, 3, and
        /// each count is logged, raised as Tick, pumped through DoEvents and followed by a
        /// one-second sleep. After the last sleep, OnCompleted clears running and signals, so
        /// WaitCompleted then returns at once. The spoken text plays alongside the countdown.
        /// </summary>
        public void Execute()
        {
            if (!Enabled || running)
            {
                Log.DebugFormat("Informant: Execute() rejected: Enabled={0}, running={1}", Enabled, running);
                return;
            }

            Log.Debug("Informant: starting speech");
            synthesizer.SpeakAsync(Text);
            running = true;

            Observable.Range(0, TickCount)
                .Do(x => Log.DebugFormat("Informant: tick {0}", x))
                .Do(OnTick, OnCompleted)
                .Do(_ =>
                {
                    // The calling thread is blocked by the sleeps, so pending window messages are
                    // processed here between counts.
                    Application.DoEvents();
                })
                .ForEach(_ =>
                {
                    Delay();
                });

            WaitCompleted();
        }

        private void OnTick(int tick)
        {
            Tick.RaiseSafe(this, new EventArgs<int> { Data = tick });
        }

        private static void Delay()
        {
            Thread.Sleep(intervalBetweenCounts);
        }

        private void OnCompleted()
        {
            Log.Debug("Informant: ticks completed");
            running = false;
            completed.Set();
        }

        private void WaitCompleted()
        {
            completed.WaitOne();
        }

        /// <summary>
        /// Only raises Reseted. It does not stop the speech or the tick loop.
        /// </summary>
        public void Reset()
        {
            Log.Debug("Informant: reset");
            Reseted.RaiseSafe(this, EventArgs.Empty);
        }
    }
}
