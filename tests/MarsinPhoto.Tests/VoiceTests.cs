/*
 * Tests for the voice-command listener, its settings form and the informant. Each test writes
 * settings with Store, then builds a fresh listener with NewListener, which also installs it as
 * the shared Instance, so a form opened afterwards by Open reflects both. Recognition is driven
 * without audio: Say reaches the private engine field of CommandListener by reflection and calls
 * EmulateRecognize. The listener's event handlers append command names to the shared heard list.
 * The order Store, NewListener, Open matters, because the form and the listener read what was set
 * before them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Speech.Recognition;
using System.Threading;
using System.Windows.Forms;
using Mars.inPhoto.Voice;
using Xunit;
using Settings = Mars.inPhoto.Voice.Properties.Settings;

namespace MarsinPhoto.Tests
{
  public class VoiceTests
  {
    /// <summary>
    /// Reaches non-public instance members: the engine field of CommandListener and the
    /// OnLinkClicked method of LinkLabel.
    /// </summary>
    private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Say returns this same list object, so a result must be checked before the next Say clears
    /// it.
    /// </summary>
    private readonly List<string> heard = new List<string>();

    /// <summary>
    /// A new listener built from the stored settings, as the program's first use builds it.
    /// </summary>
    private InPhotoCommandListener NewListener()
    {
      // Passing true allows a non-public constructor, so each test gets its own listener rather
      // than reusing the shared one.
      var listener = (InPhotoCommandListener)Activator.CreateInstance(typeof(InPhotoCommandListener), true);
      listener.CaptureToTwain += (s, e) => heard.Add("CaptureToTwain");
      listener.CaptureToFile += (s, e) => heard.Add("CaptureToFile");
      listener.UpdateAeAf += (s, e) => heard.Add("UpdateAeAf");
      InPhotoCommandListener.Instance = listener;
      return listener;
    }

    private List<string> Say(InPhotoCommandListener listener, string phrase)
    {
      // Clearing first means the returned list holds only commands raised by this phrase.
      heard.Clear();
      ((SpeechRecognitionEngine)typeof(CommandListener).GetField("engine", Hidden).GetValue(listener)).EmulateRecognize(phrase);
      return heard;
    }

    /// <summary>
    /// Searches nested controls and takes the first match; a missing name fails with an index
    /// exception.
    /// </summary>
    private static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    private static Form Open()
    {
      var form = new TestForm();
      form.Show();
      // Lets the form handle its pending show messages, so its controls hold the stored settings
      // before the asserts run.
      Application.DoEvents();
      return form;
    }

    private static void Store(bool enabled, int controlSwitch, int captureToFile)
    {
      // Reset drops values left by earlier tests, and Save persists the new ones so the listener
      // built next reads them.
      Settings.Default.Reset();
      Settings.Default.VoiceControlEnabled = enabled;
      Settings.Default.ControlSwitch = controlSwitch;
      Settings.Default.CaptureToFile = captureToFile;
      Settings.Default.Save();
    }

    [Fact]
    public void TheTestProgramShowsTheStoredSettingsAndRecognitionRuns()
    {
      Store(true, 1, 2);
      var listener = NewListener();
      using (var form = Open())
      {
        // Stored index 1 of the control switch shows as Camera, and index 2 of the capture
        // variants shows as Save.
        Assert.Equal("Camera", Find<ComboBox>(form, "cmbControlSwitch").SelectedItem);
        Assert.Equal("Save", Find<ComboBox>(form, "cmbCaptureToFile").SelectedItem);
        Assert.True(Find<CheckBox>(form, "chkRunning").Checked);
        Assert.True(listener.Running);
        Say(listener, "camera save picture");
        Assert.Contains("CaptureToFile: Capture to file", Find<ListBox>(form, "events").Items.Cast<string>());
      }
    }

    [Fact]
    public void PhrasesRaiseTheirCommandsWithTheControlSwitchOnlyWhenItIsSet()
    {
      Store(false, 1, 0);
      var listener = NewListener();
      foreach (var command in new[] { CommandInfo.CaptureToFile, CommandInfo.CaptureToTwain, CommandInfo.UpdateAeAf })
      {
        listener.SetControlSwitch("Camera");
        // Uses the last variant phrase of each command.
        var phrase = command.Choices.Last();
        Assert.Equal(new[] { command.Name }, Say(listener, "Camera " + phrase));
        Assert.Empty(Say(listener, phrase));
        listener.SetControlSwitch("None");
        // With the switch set to None the bare phrase matches, even in upper case, and the
        // prefixed form no longer does.
        Assert.Equal(new[] { command.Name }, Say(listener, phrase.ToUpper()));
        Assert.Empty(Say(listener, "Camera " + phrase));
      }
      Assert.Empty(Say(listener, "open the pod bay doors"));
      // A switch name outside the known set is rejected.
      Assert.Throws<ArgumentException>(() => listener.SetControlSwitch("Computer"));
    }

    [Fact]
    public void AnotherVariantSetRebuildsTheGrammarAndIsStored()
    {
      Store(true, 0, 0);
      var listener = NewListener();
      using (var form = Open())
      {
        Assert.Equal(new[] { "CaptureToFile" }, Say(listener, "capture picture"));
        // Changing the selection through the form rebuilds the grammar, so the new variant matches
        // and the old one stops matching.
        Find<ComboBox>(form, "cmbCaptureToFile").SelectedIndex = 1;
        Assert.Equal(new[] { "CaptureToFile" }, Say(listener, "take picture"));
        Assert.Empty(Say(listener, "capture picture"));
      }
      // The choice must also reach the settings file and survive a Reload.
      Assert.Contains("<setting name=\"CaptureToFile\">1</setting>", File.ReadAllText(Path.Combine(Mars.Common.AppInfo.UserDataDir, "Voice.settings.xml")));
      Settings.Default.Reload();
      Assert.Equal(1, Settings.Default.CaptureToFile);
    }

    [Fact]
    public void RecognitionIsOffWhileAHandlerRunsAndComesBackWhenItThrows()
    {
      Store(false, 0, 0);
      var listener = NewListener();
      // Starts true, so a false value proves the handler ran and saw recognition switched off.
      var enabledInHandler = true;
      listener.UpdateAeAf += (s, e) =>
      {
        enabledInHandler = listener.Enabled;
        throw new InvalidOperationException("camera busy");
      };
      // The handler's exception comes back out through Say, and Enabled must still be restored
      // afterwards.
      Assert.Throws<InvalidOperationException>(() => Say(listener, "focus"));
      Assert.False(enabledInHandler);
      Assert.True(listener.Enabled);

      listener.Enabled = false;
      Assert.Empty(Say(listener, "capture"));
    }

    [Fact]
    public void InformantSpeaksAndTicksOnlyWhenEnabledAndResets()
    {
      // Records each tick's number and the time it arrived, so the spacing between ticks can be
      // checked.
      var ticks = new List<Tuple<int, DateTime>>();
      var reset = false;
      var informant = Informant.Instance;
      informant.Tick += (s, e) => ticks.Add(Tuple.Create(e.Data, DateTime.Now));
      informant.Reseted += (s, e) => reset = true;
      var output = new StringWriter();
      var console = Console.Out;
      Console.SetOut(output);
      try
      {
        Informant.Enabled = false;
        informant.Execute();
        Assert.Empty(ticks);
        Informant.Enabled = true;
        informant.Execute();
      }
      finally
      {
        Console.SetOut(console);
      }
      Assert.Contains(Informant.Text, output.ToString());
      // Four ticks numbered 0 to 3, with 2.8 to 6 seconds between the first and the last.
      Assert.Equal(new[] { 0, 1, 2, 3 }, ticks.Select(t => t.Item1));
      Assert.InRange((ticks[3].Item2 - ticks[0].Item2).TotalSeconds, 2.8, 6);
      informant.Reset();
      Assert.True(reset);
    }

    [DllImport("libc")]
    private static extern int dup(int fd);

    [DllImport("libc")]
    private static extern int dup2(int fd, int fd2);

    [Fact]
    public void TheLinkOpensTheSpeechControlPanelAndTheInformantBoxIsKept()
    {
      // The committed control panel stand-in, first on the path; what it prints goes to a file.
      var bin = Path.Combine(Path.GetDirectoryName(TestSupport.DataDir), "stubs", "bin");
      Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
      var record = Path.GetTempFileName();
      Store(false, 0, 0);
      NewListener();
      using (var form = Open())
      {
        var link = Find<LinkLabel>(form, "linkOpenCpl");
        // dup keeps a copy of descriptor 1. dup2 then points standard output at the record file,
        // so the process the link starts writes its output there.
        var stdout = dup(1);
        using (var output = File.OpenWrite(record))
        {
          dup2((int)output.SafeFileHandle.DangerousGetHandle(), 1);
          try
          {
            // Calling the protected OnLinkClicked acts as a click on the first link without any
            // mouse input.
            typeof(LinkLabel).GetMethod("OnLinkClicked", Hidden).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
          }
          finally
          {
            dup2(stdout, 1);
          }
        }
        Find<CheckBox>(form, "informantEnabled").Checked = true;
      }
      // Waits up to 50 polls of 100 ms each, about 5 seconds, for the launched process to write
      // its line.
      for (var i = 0; i < 50 && new FileInfo(record).Length == 0; i++)
        Thread.Sleep(100);
      Assert.Equal("[control] open panel: speech", File.ReadAllText(record).Trim());
      Settings.Default.Reload();
      Assert.True(Settings.Default.VoiceInformantEnabled);
    }

    [Fact]
    public void WithoutRecognitionThePanelTurnsVoiceControlOffAndWarns()
    {
      Store(true, 0, 0);
      // Culture is static and shared by all tests. de-DE leaves recognition unsupported here, and
      // the finally block puts en-US back.
      CommandListener.Culture = new System.Globalization.CultureInfo("de-DE");
      try
      {
        Assert.False(NewListener().Supported);
        using (var form = Open())
        {
          Assert.False(Settings.Default.VoiceControlEnabled);
          Assert.False(Find<CheckBox>(form, "chkRunning").Enabled);
          Assert.False(Find<ComboBox>(form, "cmbControlSwitch").Enabled);
          Assert.True(Find<Label>(form, "lblWarning").Visible);
        }
      }
      finally
      {
        CommandListener.Culture = new System.Globalization.CultureInfo("en-US");
      }
    }
  }
}
