/*
 * Turns spoken phrases into three camera command events: capture to TWAIN, capture to file, and
 * update AE/AF. The constructor reads persisted settings into the control-switch word and into
 * each command's phrase list, builds a speech grammar from them, maps each command to its event,
 * and then sets Running. The phrase lists are held on static CommandInfo members, so every
 * listener and the log helpers read the same lists. Each Set method changes one piece of that
 * state, rebuilds the grammar and logs the change. A recognized phrase carries its command Name as
 * the semantic value, and that Name selects the handler that raises the matching event.
 */
using Mars.Common;
using Mars.Common.Logging;
using Mars.Common.Tools;
using Mars.inPhoto.Voice.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mars.inPhoto.Voice
{
    public class InPhotoCommandListener : CommandListener
    {
        public event EventHandler<EventArgs<string>> CaptureToTwain;
        public event EventHandler<EventArgs<string>> CaptureToFile;
        public event EventHandler<EventArgs<string>> UpdateAeAf;

        private static InPhotoCommandListener instance;

        /// <summary>
        /// Created on first read, so this getter does not return null. The internal setter lets
        /// code in the assembly replace the instance. If it is cleared to null, the next read
        /// builds a fresh listener.
        /// </summary>
        public static InPhotoCommandListener Instance
        {
            get { return instance ?? (instance = new InPhotoCommandListener()); }
            internal set{ instance = value; }
        }

        /// <summary>
        /// Reading this creates the listener and its grammar if none exists yet. The result is true
        /// only when the base class reports Supported.
        /// </summary>
        public static bool SpeechRecognitionAvailable => Instance != null && Instance.Supported;

        /// <summary>
        /// The ControlSwitch setting is stored as an index into this array, so reordering it
        /// changes what saved values mean. Index 0 means no prefix word.
        /// </summary>
        public static readonly string[] ControlSwitches = { "None", "Camera", "Select", "Function" };

        private string controlSwitch = ControlSwitches[0];

        private readonly Dictionary<CommandInfo, Action> commandHandlers = new Dictionary<CommandInfo, Action>();

        /// <summary>
        /// Configure must run before SetGrammar because the grammar reads controlSwitch and the
        /// Choices lists. Running is set last, after the grammar and handlers are in place.
        /// </summary>
        private InPhotoCommandListener()
        {
            Configure();
            SetGrammar();

            InitCommandHandlers();

            Running = Settings.Default.VoiceControlEnabled;
        }

        private void Configure()
        {
            // Saved indices pick the entries, and an out-of-range value throws. For example, the
            // default ControlSwitch of 1 selects "Camera", so by default every command must be
            // preceded by that word.
            controlSwitch = ControlSwitches[Settings.Default.ControlSwitch];

            CommandInfo.CaptureToTwain.Choices = CommandInfo.CaptureToTwainChoices[Settings.Default.CaptureToTwain].Variants;
            CommandInfo.CaptureToFile.Choices = CommandInfo.CaptureToFileChoices[Settings.Default.CaptureToFile].Variants;
            CommandInfo.UpdateAeAf.Choices = CommandInfo.UpdateAeAfChoices[Settings.Default.UpdateAeAf].Variants;
        }

        protected override void OnStarted()
        {
            LogConfig();
        }

        private void LogConfig()
        {
            var s = new StringBuilder();
            s.AppendLine("Voice commands configuration:");
            s.Append("\t").AppendLine(GetControlSwitchLog());
            s.Append("\t").AppendLine(GetCaptureToTwainLog());
            s.Append("\t").AppendLine(GetCaptureToFileLog());
            s.Append("\t").Append(GetUpdateAeAfLog());
            Log.InfoFormat(s.ToString());
        }

        private string GetControlSwitchLog()
        {
            return string.Format("Control switch: {0}", controlSwitch);
        }

        private static string GetCaptureToTwainLog()
        {
            return string.Format("Capture to TWAIN: {0}", string.Join(",", CommandInfo.CaptureToTwain.Choices));
        }

        private static string GetCaptureToFileLog()
        {
            return string.Format("Capture to file: {0}", string.Join(",", CommandInfo.CaptureToFile.Choices));
        }

        private static string GetUpdateAeAfLog()
        {
            return string.Format("Update AE/AF: {0}", string.Join(",", CommandInfo.UpdateAeAf.Choices));
        }

        private static void LogControlChange(string text)
        {
            Log.InfoFormat("Voice control changed: {0}", text);
        }

        private void InitCommandHandlers()
        {
            // Each handler raises its event with the command's Title as Data. NotifyCommand finds
            // these entries by Name.
            commandHandlers[CommandInfo.CaptureToTwain] = () => CaptureToTwain.RaiseSafe(this, new EventArgs<string>{Data = CommandInfo.CaptureToTwain.Title});
            commandHandlers[CommandInfo.CaptureToFile] = () => CaptureToFile.RaiseSafe(this, new EventArgs<string>{Data = CommandInfo.CaptureToFile.Title});
            commandHandlers[CommandInfo.UpdateAeAf] = () => UpdateAeAf.RaiseSafe(this, new EventArgs<string>{Data = CommandInfo.UpdateAeAf.Title});
        }

        private void SetGrammar()
        {
            SetGrammar(CreateGrammar());
        }

        /// <summary>
        /// The resulting grammar is an optional switch word followed by exactly one of the three
        /// commands. Each command is one of its phrase variants, tagged with its Name.
        /// </summary>
        private System.Speech.Recognition.Grammar CreateGrammar()
        {
            var captureToTwain = GetCommandGrammar(CommandInfo.CaptureToTwain);
            var captureToFle = GetCommandGrammar(CommandInfo.CaptureToFile);
            var updateAeAf = GetCommandGrammar(CommandInfo.UpdateAeAf);

            var root = GetRootGrammar();
            root.Append(new System.Speech.Recognition.Choices(captureToTwain, captureToFle, updateAeAf));
            return new System.Speech.Recognition.Grammar(root);
        }

        private System.Speech.Recognition.GrammarBuilder GetRootGrammar()
        {
            var gb = new System.Speech.Recognition.GrammarBuilder { Culture = Culture };
            // With "None" selected, nothing is prepended. Otherwise the word, for example
            // "Camera", must be spoken before a command variant.
            if (controlSwitch != ControlSwitches[0])
                gb.Append(controlSwitch);
            return gb;
        }

        private static System.Speech.Recognition.GrammarBuilder GetCommandGrammar(CommandInfo commandInfo)
        {
            var gb = new System.Speech.Recognition.GrammarBuilder { Culture = Culture };
            gb.Append(new System.Speech.Recognition.Choices(commandInfo.Choices));
            // The command Name becomes the semantic value that OnSpeechRecognized reads from
            // result.Semantics.Value.
            gb.Append(new System.Speech.Recognition.SemanticResultValue(commandInfo.Name));
            return gb;
        }

        protected override void OnSpeechRecognized(System.Speech.Recognition.RecognitionResult result)
        {
            Log.InfoFormat("Voice command recognised: {0} -> {1}", result.Text, result.Semantics.Value);
            // Enabled is turned off while the handler runs. The finally block restores the earlier
            // value even if a handler throws.
            var wasEnabled = Enabled;
            Enabled = false;
            try
            {
                NotifyCommand((string)result.Semantics.Value);
            }
            finally
            {
                Enabled = wasEnabled;
            }
        }

        private void NotifyCommand(string command)
        {
            // Keys are scanned linearly by Name. A Name that matches no registered command is
            // logged as a warning and ignored.
            var handlerCommand = commandHandlers.Keys.FirstOrDefault(ci => ci.Name == command);
            if (handlerCommand == null)
            {
                Log.Warn(string.Format("Recognized, but unknown command: {0}", command));
                return;
            }

            Log.InfoFormat("Command recognized: {0}", command);
            commandHandlers[handlerCommand]();
        }

        public void SetControlSwitch(string value)
        {
            // An unknown value throws ArgumentException. Setting the value already in use returns
            // early without rebuilding the grammar.
            if(!ControlSwitches.Contains(value))
                throw new ArgumentException("Unknown control switch value", "value");

            if (controlSwitch == value)
                return;

            controlSwitch = value;
            SetGrammar();
            LogControlChange(GetControlSwitchLog());
        }

        public void SetCaptureToTwainChoices(string name)
        {
            // First throws if no entry has this name. When the chosen Variants are already the
            // active list (compared with ==), nothing is rebuilt or logged.
            var choices = CommandInfo.CaptureToTwainChoices.First(c => c.Name == name).Variants;
            if (CommandInfo.CaptureToTwain.Choices == choices)
                return;

            CommandInfo.CaptureToTwain.Choices = choices;
            SetGrammar();
            LogControlChange(GetCaptureToTwainLog());
        }

        public void SetCaptureToFileChoices(string name)
        {
            var choices = CommandInfo.CaptureToFileChoices.First(c => c.Name == name).Variants;
            if (CommandInfo.CaptureToFile.Choices == choices)
                return;

            CommandInfo.CaptureToFile.Choices = choices;
            SetGrammar();
            LogControlChange(GetCaptureToFileLog());
        }

        public void SetUpdateAeAfChoices(string name)
        {
            var choices = CommandInfo.UpdateAeAfChoices.First(c => c.Name == name).Variants;
            if (CommandInfo.UpdateAeAf.Choices == choices)
                return;

            CommandInfo.UpdateAeAf.Choices = choices;
            SetGrammar();
            LogControlChange(GetUpdateAeAfLog());
        }
    }
}
