/*
 * Exercises the program as a whole: the executable started as a child process, the
 * InphotoMessenger link between instances on the configured port, the command line, the main
 * window with its presenter, and profiles spanning several modules. Until polls a condition while
 * pumping Windows messages, Start launches the executable, and RunCli collects the output of one
 * CLI run. Every test that leaves an instance running stops or kills it in a finally block. A
 * leftover instance would keep holding the port and make later starts report themselves as
 * secondary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Speech.Recognition;
using System.Threading;
using System.Windows.Forms;
using BackgroundCorrection;
using ImageProcessorModule;
using Mars.Common;
using Mars.Common.Messaging;
using Mars.Common.Processing;
using Mars.Common.Profiles;
using Mars.Common.Tools;
using Mars.inPhoto.Core;
using Mars.inPhoto.Core.CaptureDestinations;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Messaging;
using Mars.inPhoto.Core.Presentation;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Protection;
using Mars.inPhoto.Core.Services;
using Mars.inPhoto.Core.UI;
using Mars.inPhoto.Voice;
using Xunit;
using Settings = Mars.inPhoto.Core.Properties.Settings;

namespace MarsinPhoto.Tests
{
  public class ProgramTests
  {
    /// <summary>
    /// A unique folder per test object keeps one test's output files out of another's.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "program-" + Guid.NewGuid().ToString("N"));

    public ProgramTests()
    {
      Environment.SetEnvironmentVariable("INPHOTO_CAMERA_DIR", TestSupport.DataDir);
      // Core settings are reset for every test, then the capture folder, TotalAuto mode and
      // messenger port are pinned.
      Settings.Default.Reset();
      Settings.Default.CaptureFolder = folder;
      Settings.Default.ImageProcessingMode = ImageProcessorMode.TotalAuto;
      Settings.Default.MessengerPort = 50791;
    }

    private static void Until(Func<bool> condition)
    {
      // Up to 300 tries 50 ms apart, about 15 seconds. DoEvents lets forms on this thread paint
      // and handle events while the test waits, and the final assert fails if the condition never
      // held.
      for (var i = 0; i < 300 && !condition(); i++)
      {
        Application.DoEvents();
        Thread.Sleep(50);
      }
      Assert.True(condition());
    }

    private static Process Start(string args, bool output = false)
    {
      var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mars.inPhoto.exe");
      // Redirection is only requested when needed, and it requires UseShellExecute to be false.
      return Process.Start(new ProcessStartInfo("mono", exe + " " + args) { UseShellExecute = false, RedirectStandardOutput = output });
    }

    /// <summary>
    /// Runs the program with -cli and returns what it printed.
    /// </summary>
    private static string RunCli(string args)
    {
      using (var cli = Start("-cli " + args, true))
      {
        // Output is read to the end before waiting, so a full output pipe cannot stall the child
        // while the test waits for it.
        var output = cli.StandardOutput.ReadToEnd();
        Assert.True(cli.WaitForExit(60000));
        return output;
      }
    }

    [Fact]
    public void TheProgramRunsInDemoModeAndASecondStartShutsItDown()
    {
      Settings.Default.MessengerPort = 50701;
      var program = Start("");
      try
      {
        // True once the started program holds the messenger port and answers as the running
        // instance.
        Until(() => new InphotoMessenger(false).IsSecondaryInstance() == true);
        Assert.True(new ClientHttp().IsServerRunning() == true);
        // False means the running instance is a GUI rather than a CLI run.
        Assert.False(new InphotoMessenger(false).RequestIsCli());
        // A second start with -shutdown tells the first to quit, and both must exit within 20
        // seconds.
        var second = Start("-shutdown");
        Assert.True(second.WaitForExit(20000));
        Assert.True(program.WaitForExit(20000));
        Assert.Contains("running in demo mode", File.ReadAllText(Path.Combine(AppInfo.UserDataDir, "Logs", "MainLog.log")));
      }
      finally
      {
        // Kills the program only if it is still running, so a failed assertion does not leave it
        // holding the port.
        if (!program.HasExited)
          program.Kill();
      }
      // With the program gone, nothing answers on the messenger port or over HTTP.
      Assert.True(new InphotoMessenger(false).IsSecondaryInstance() == false);
      Assert.True(new ClientHttp().IsServerRunning() == false);

      ProtectionStatus.DemoMode = true;
      // Handle returns true and leaves demo mode set.
      Assert.True(GuardantCheck.Handle());
      Assert.True(ProtectionStatus.DemoMode);
    }

    [Fact]
    public void TheMessengerCarriesCommandLinesAndLogMessagesToTheRunningInstance()
    {
      var cmdLine = new CommandLineService(new[] { "-profile", "Studio A", "-saveas", "/tmp/a.jpg", "-shutdown" });
      // Arguments containing spaces are quoted again when the line is rebuilt.
      Assert.Equal("-profile \"Studio A\" -saveas /tmp/a.jpg -shutdown", cmdLine.CommandLine);

      // The true flag marks this instance as a CLI, which RequestIsCli later reports to the other
      // side.
      var running = new InphotoMessenger(true);
      CommandLineParameters received = null;
      string logged = null;
      running.CommandLineReceived += (s, e) => received = e.Data;
      running.LogMessageReceived += (s, e) => logged = e.Data;
      var other = new InphotoMessenger(false);
      // Nothing listens yet, so no primary instance is seen.
      Assert.True(other.IsSecondaryInstance() == false);
      running.Start();
      try
      {
        // The port is held by running, so starting a second messenger on it throws
        // SocketException.
        Assert.Throws<SocketException>(() => other.Start());
        Assert.True(other.IsSecondaryInstance() == true);
        Assert.True(other.RequestIsCli());
        cmdLine.Parameters.Activate = true;
        // The parameters arrive in the running instance's event handler, including Activate, which
        // was set after parsing.
        other.SendCommandLine(cmdLine.Parameters);
        Assert.Equal(new object[] { "Studio A", "/tmp/a.jpg", true, true }, new object[] { received.Profile, received.SaveAs, received.Shutdown, received.Activate });
        other.SendLogMessage("line one\nline two");
        // The \n sent arrives as Environment.NewLine.
        Assert.Equal("line one" + Environment.NewLine + "line two", logged);
      }
      finally
      {
        running.Stop();
      }
      // After Stop, no instance answers any more.
      Assert.True(other.IsSecondaryInstance() == false);
    }

    [Fact]
    public void TheWindowShowsThePreviewAndItsButtonsVoiceAndOtherInstancesDriveIt()
    {
      Mars.inPhoto.Voice.Properties.Settings.Default.Reset();
      Mars.inPhoto.Voice.Properties.Settings.Default.ControlSwitch = 0;
      // The listener is built through its non-public constructor and installed as Instance, so the
      // test can later reach its private recognition engine.
      InPhotoCommandListener.Instance = (InPhotoCommandListener)Activator.CreateInstance(typeof(InPhotoCommandListener), true);
      Informant.Enabled = false;
      var status = new StatusService();
      var messenger = new InphotoMessenger(false);
      var controller = new ApplicationController(new Worker()) { StatusService = status, ImageProcessorFactory = () => new IDImageProcessorService() };
      controller.Initialize();
      var form = new MainForm();
      var tools = new ExternalToolsService();
      // The presenter wires the controller, status, messenger, profiles and the three capture
      // destinations to the form.
      new MainFormPresenter(controller, status, messenger, new ProfileManager(),
        new FileCaptureDestination(() => new ImageSaver(new FileNameProvider()), new MessagingService(), tools),
        new ClipboardCaptureDestination(Scheduler.Immediate, new MessagingService(), tools),
        new TwainCaptureDestination(new FileNameProvider(), tools)).SetMainForm(form);
      // The messenger is started so the later messages from other instances reach this window.
      messenger.Start();
      try
      {
        form.Show();
        var preview = (PictureBox)form.Controls.Find("preview", true)[0];
        Func<string> statusLine = () => form.Controls.OfType<StatusStrip>().Single().Items[0].Text;
        // Waits for the first preview frame and the connected status line.
        Until(() => preview.Image != null && statusLine().StartsWith("Connected to"));

        ((Button)form.Controls.Find("rotateRight", true)[0]).PerformClick();
        Assert.Equal(90, Settings.Default.Rotation);
        ((Button)form.Controls.Find("rotationReset", true)[0]).PerformClick();
        Assert.Equal(0, Settings.Default.Rotation);

        // The spacesuit's clipped white turns red while exposure control is on.
        var exposure = (CheckBox)form.Controls.Find("exposureControl", true)[0];
        exposure.Checked = true;
        // With exposure control on, the clipped white at (404, 34) turns red in the preview.
        Until(() => ((Bitmap)preview.Image).GetPixel(404, 34).ToArgb() == Color.Red.ToArgb());
        exposure.Checked = false;

        string title = null;
        using (TestSupport.Answer(f => { title = f.Text; TestSupport.Click(f, "cancelButton"); }))
          ((Button)form.Controls.Find("cropSettings", true)[0]).PerformClick();
        // The crop settings button opens the dialog titled with IDImageProcessing's Title, and
        // Cancel closes it.
        Assert.Equal(new IDImageProcessing().Title, title);
        ImageProcessorModule.Properties.Settings.Default.ZoomV2 = 90;
        ((Button)form.Controls.Find("cropSettingsReset", true)[0]).PerformClick();
        // The reset button brings ZoomV2 back from 90 to 40.
        Assert.Equal(40, ImageProcessorModule.Properties.Settings.Default.ZoomV2);

        ((Button)form.Controls.Find("captureToFile", true)[0]).PerformClick();
        // The first capture writes exactly one file.
        Until(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == 1);
        Thread.Sleep(100);
        ((SpeechRecognitionEngine)typeof(CommandListener).GetField("engine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(InPhotoCommandListener.Instance)).EmulateRecognize("capture");
        // Recognition of the word "capture" is emulated on the listener's engine, which must
        // produce a second file.
        Until(() => Directory.GetFiles(folder).Length == 2);

        // The preview holds still while the dialog is open; cancelling it shows in the status line.
        Settings.Default.ImageProcessingMode = ImageProcessorMode.Auto;
        // In Auto mode the processing dialog opens during capture. held records whether
        // StillPreviewProcessor was enabled while the dialog was up.
        var held = false;
        using (TestSupport.Answer(f => { held = controller.StillPreviewProcessor.IsEnabled; TestSupport.Click(f, "cancelButton"); }))
        {
          ((Button)form.Controls.Find("captureToFile", true)[0]).PerformClick();
          // The test waits for the cancel status before leaving the Answer scope.
          Until(() => statusLine() == "Capture cancelled");
        }
        Assert.True(held);
        // After the cancel, the preview moves again, and no file was added.
        Assert.False(controller.StillPreviewProcessor.IsEnabled);
        Assert.Equal(2, Directory.GetFiles(folder).Length);

        new InphotoMessenger(false).SendLogMessage("hello from the second instance");
        // A log message from another messenger is written into the main log.
        Assert.Contains("hello from the second instance", File.ReadAllText(Path.Combine(AppInfo.UserDataDir, "Logs", "MainLog.log")));
        new InphotoMessenger(false).SendCommandLine(new CommandLineParameters { Profile = "window" });
        // A command line naming a profile switches the running window's Profile setting.
        Assert.Equal("window", Settings.Default.Profile);
        new InphotoMessenger(false).SendCommandLine(new CommandLineParameters { Shutdown = true });
        // Shutdown closes the form, disconnects the camera, saves the window profile and persists
        // the settings that Reload then reads.
        Until(() => form.IsDisposed);
        Assert.False(controller.IsCameraConnected);
        Assert.True(File.Exists(Path.Combine(AppInfo.UserDataDir, "Profiles", "window.xml")));
        Settings.Default.Reload();
        Assert.Equal("IDImageProcessing", Settings.Default.ImageProcessingType);
      }
      finally
      {
        // Both the messenger and the controller are stopped even when an assertion fails.
        messenger.Stop();
        controller.Stop();
      }
    }

    [Fact]
    public void TheCliSavesTheProcessedPictureAndRefusesAnExistingFile()
    {
      Directory.CreateDirectory(folder);
      var path = Path.Combine(folder, "out.png");
      // The run must print the saved path. The written bytes are kept to compare after the refused
      // second run.
      Assert.Contains("Saved " + path, RunCli("-saveas " + path));
      var written = File.ReadAllBytes(path);
      using (var saved = new Bitmap(path))
      {
        // The png extension yields PNG format, a width under 512 means the picture was cropped,
        // and the middle row must contain a reddish pixel.
        Assert.Equal(ImageFormat.Png, saved.RawFormat);
        Assert.True(saved.Width < 512);
        Assert.Contains(Enumerable.Range(0, saved.Width), x => saved.GetPixel(x, saved.Height / 2).R > saved.GetPixel(x, saved.Height / 2).G + 60);
      }
      // The second run refuses, and the file stays byte-for-byte unchanged.
      Assert.Contains("File already exists: " + path, RunCli("-saveas " + path));
      Assert.Equal(written, File.ReadAllBytes(path));
    }

    [Fact]
    public void TheCliClosesARunningGuiAndExitsWhenACliRuns()
    {
      Settings.Default.MessengerPort = 50701;
      // The window takes commands once it is shown, which the status line tells in the log.
      var log = Path.Combine(AppInfo.UserDataDir, "Logs", "MainLog.log");
      // Counting the status lines lets the wait ignore lines earlier runs left in the shared log.
      Func<int> shown = () => File.Exists(log) ? File.ReadAllLines(log).Count(line => line.Contains("Status: Connected to")) : 0;
      var before = shown();
      // The window remembers the profile it was given as it closes, and the CLI then takes that one.
      var profile = "gui-" + Guid.NewGuid().ToString("N");
      // A unique profile name ensures the "loaded" line in the log can only come from this run.
      var program = Start("-profile " + profile);
      try
      {
        Until(() => shown() > before);
        // A CLI run with no arguments closes the running GUI and reports that it did.
        Assert.Contains("GUI was successfully closed.", RunCli(""));
        Assert.True(program.WaitForExit(20000));
        Assert.Contains("Profile '" + profile + "' loaded", File.ReadAllText(log));
      }
      finally
      {
        if (!program.HasExited)
          program.Kill();
      }

      // An in-process messenger flagged as CLI holds the port, so the next CLI run sees a CLI
      // already running.
      var cli = new InphotoMessenger(true);
      cli.Start();
      try
      {
        var output = RunCli("");
        Assert.Contains("CLI is already running. Exiting.", output);
        // The run exits at once, without reaching its "Nothing to do" report.
        Assert.DoesNotContain("Nothing to do", output);
      }
      finally
      {
        cli.Stop();
      }
    }

    [Fact]
    public void ProfilesCarryTheBackgroundCorrectionAndTellBothModules()
    {
      var correction = BackgroundCorrection.Properties.Settings.Default;
      var told = new List<string>();
      // Each module notification is recorded as the module id plus the event, so one list
      // comparison checks both source and order. The handlers are attached to static events.
      Action<object, string> note = (s, what) => told.Add(((ModuleAppSettings)s).ModuleId + " " + what);
      BackgroundCorrectionAppSettings.ProfileChanged += (s, e) => note(s, "changed " + e.Data);
      BackgroundCorrectionAppSettings.ProfileSaving += (s, e) => note(s, "saving");
      BackgroundCorrectionAppSettings.ProfileUpdated += (s, e) => note(s, "updated " + e.Data);
      BackgroundCorrectionAppSettings.LatestProfileModified += (s, e) => note(s, "modified");
      VoiceModuleAppSettings.ProfileChanged += (s, e) => note(s, "changed " + e.Data);
      VoiceModuleAppSettings.ProfileSaving += (s, e) => note(s, "saving");
      VoiceModuleAppSettings.ProfileUpdated += (s, e) => note(s, "updated " + e.Data);
      VoiceModuleAppSettings.LatestProfileModified += (s, e) => note(s, "modified");
      // Each Save raises "saving" on both modules, then "updated" with the profile name on both.
      var profiles = new ProfileManager(new BackgroundCorrectionAppSettings(), new VoiceModuleAppSettings());
      correction.Enabled = true;
      // The "on" profile stores correction enabled with a Low preset of (-9, -9); the "off"
      // profile stores the default presets.
      correction.Presets = new CorrectionPresets { Low = new CorrectionPresets.PresetData(-9, -9) };
      profiles.Save("on");
      correction.Enabled = false;
      correction.Presets = new CorrectionPresets();
      profiles.Save("off");
      Assert.Equal(new[] { "BackgroundCorrection saving", "Voice saving", "BackgroundCorrection updated on", "Voice updated on",
        "BackgroundCorrection saving", "Voice saving", "BackgroundCorrection updated off", "Voice updated off" }, told);

      // The ID crop would look for a face in the corrected picture, whose dark space background turns white.
      Settings.Default.EnableImageProcessing = false;
      var controller = new ApplicationController(new Worker()) { StatusService = new StatusService(), ImageProcessorFactory = () => new IDImageProcessorService() };
      controller.Initialize();
      // Each capture clears the record, runs a CLI pass in-process through ConsoleApplication with
      // the given profile and output path, checks for exactly one "changed" notification per
      // module, and returns the saved picture.
      Func<string, Bitmap> capture = name =>
      {
        told.Clear();
        var cmdLine = new CommandLineService(new[] { "-cli", "-profile", name, "-saveas", Path.Combine(folder, name + ".jpg") });
        new ConsoleApplication(controller, cmdLine, profiles).Run(cmdLine.Parameters);
        Assert.Equal(new[] { "BackgroundCorrection changed " + name, "Voice changed " + name }, told);
        return new Bitmap(Path.Combine(folder, name + ".jpg"));
      };
      Directory.CreateDirectory(folder);
      using (var on = capture("on"))
      {
        // Loading "on" restores correction enabled and the Low preset gain of -9.
        Assert.True(correction.Enabled);
        Assert.Equal(-9, CorrectionPreset.FindByName("Low").NormalizationGain);
        using (var off = capture("off"))
          Assert.True(on.GetPixel(3, 3).GetBrightness() > off.GetPixel(3, 3).GetBrightness() + 0.05);
      }
      Assert.False(correction.Enabled);
      // Loading "off" restores the default presets, whose Low gain is -3.
      Assert.Equal(-3, CorrectionPreset.FindByName("Low").NormalizationGain);

      told.Clear();
      Mars.inPhoto.Voice.Properties.Settings.Default.ControlSwitch = 1;
      correction.Mode = 1;
      // Together, the ControlSwitch and Mode changes must raise exactly these two "modified"
      // notifications, in this order.
      Assert.Equal(new[] { "BackgroundCorrection modified", "Voice modified" }, told);
      correction.Mode = 0;
    }
  }
}
