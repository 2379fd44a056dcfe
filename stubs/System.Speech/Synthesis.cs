// Stand-in for Windows speech synthesis (System.Speech.Synthesis): the spoken text is written to
// standard output.
using System;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer : IDisposable
    {
        public void SetOutputToDefaultAudioDevice()
        {
        }

        public void SpeakAsync(string textToSpeak)
        {
            Console.WriteLine("[speech] " + textToSpeak);
        }

        public void Dispose()
        {
        }
    }
}
