/*
 * Holds the fixed voice commands and, for each command, its sets of phrases. Each command is a
 * static instance with a private constructor, and its phrase sets are the Variant arrays below.
 * Choices has a public setter and gets no value here, so it stays null until set from outside.
 */
namespace Mars.inPhoto.Voice
{
    /// <summary>
    /// A voice command: its Name is the grammar's semantic value, Choices the phrases that say it
    /// now. Each command has a few sets of phrases to choose from.
    /// </summary>
    public class CommandInfo
    {
        public static readonly CommandInfo CaptureToTwain = new CommandInfo("CaptureToTwain", "Capture to TWAIN");
        public static readonly CommandInfo CaptureToFile = new CommandInfo("CaptureToFile", "Capture to file");
        public static readonly CommandInfo UpdateAeAf = new CommandInfo("UpdateAeAf", "Update AE/AF");

        /// <summary>
        /// One Variant per phrase set: its Name labels the set and Variants lists the phrases, here
        /// a short one and a longer one.
        /// </summary>
        public static readonly Variant[] CaptureToTwainChoices =
        {
            new Variant("Send", "Send", "Send picture"),
            new Variant("Transfer", "Transfer", "Transfer picture"),
            new Variant("Scan", "Scan", "Scan picture")
        };

        public static readonly Variant[] CaptureToFileChoices =
        {
            new Variant("Capture", "Capture", "Capture picture"),
            new Variant("Shoot", "Shoot", "Take picture"),
            new Variant("Save", "Save", "Save picture")
        };

        public static readonly Variant[] UpdateAeAfChoices =
        {
            new Variant("Focus", "Focus", "Auto focus"),
            new Variant("Adjust", "Adjust", "Adjust exposure"),
            new Variant("Update", "Update", "Update exposure")
        };

        /// <summary>
        /// Because the constructor is private, no commands exist beyond the static fields above.
        /// </summary>
        private CommandInfo(string name, string title)
        {
            Name = name;
            Title = title;
        }

        public string Name { get; private set; }
        public string Title { get; private set; }
        public string[] Choices { get; set; }

        public class Variant
        {
            /// <summary>
            /// With params, phrases can be listed inline as in the tables above; a call with no
            /// phrases gives an empty array.
            /// </summary>
            public Variant(string name, params string[] variants)
            {
                Name = name;
                Variants = variants;
            }

            public string Name { get; private set; }
            public string[] Variants { get; private set; }
        }
    }
}
