using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Speech.Recognition;
using System.Threading;
using System.Windows.Forms;
using ImageProcessorModule;
using Mars.Common;
using Mars.Common.Messaging;
using Mars.Common.Processing;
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
    private readonly string folder = Path.Combine(Path.GetTempPath(), "program-" + Guid.NewGuid().ToString("N"));

    public ProgramTests()
    {
      Environment.SetEnvironmentVariable("INPHOTO_CAMERA_DIR", TestSupport.DataDir);
      Settings.Default.Reset();
      Settings.Default.CaptureFolder = folder;
      Settings.Default.ImageProcessingMode = ImageProcessorMode.TotalAuto;
      Settings.Default.MessengerPort = 50791;
    }

    private static void Until(Func<bool> condition)
    {
      for (var i = 0; i < 300 && !condition(); i++)
      {
        Application.DoEvents();
        Thread.Sleep(50);
      }
      Assert.True(condition());
    }

    private static Process Start(string args)
    {
      var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mars.inPhoto.exe");
      return Process.Start(new ProcessStartInfo("mono", exe + " " + args) { UseShellExecute = false });
    }

    [Fact]
    public void TheProgramRunsInDemoModeAndASecondStartShutsItDown()
    {
      Settings.Default.MessengerPort = 50701;
      var program = Start("");
      try
      {
        Until(() => new InphotoMessenger(false).IsSecondaryInstance() == true);
        Assert.True(new ClientHttp().IsServerRunning() == true);
        Assert.False(new InphotoMessenger(false).RequestIsCli());
        var second = Start("-shutdown");
        Assert.True(second.WaitForExit(20000));
        Assert.True(program.WaitForExit(20000));
        Assert.Contains("running in demo mode", File.ReadAllText(Path.Combine(AppInfo.UserDataDir, "Logs", "MainLog.log")));
      }
      finally
      {
        if (!program.HasExited)
          program.Kill();
      }
      Assert.True(new InphotoMessenger(false).IsSecondaryInstance() == false);
      Assert.True(new ClientHttp().IsServerRunning() == false);

      ProtectionStatus.DemoMode = true;
      Assert.True(GuardantCheck.Handle());
      Assert.True(ProtectionStatus.DemoMode);
    }

    [Fact]
    public void TheMessengerCarriesCommandLinesAndLogMessagesToTheRunningInstance()
    {
      var cmdLine = new CommandLineService(new[] { "-profile", "Studio A", "-saveas", "/tmp/a.jpg", "-shutdown" });
      Assert.Equal("-profile \"Studio A\" -saveas /tmp/a.jpg -shutdown", cmdLine.CommandLine);

      var running = new InphotoMessenger(true);
      CommandLineParameters received = null;
      string logged = null;
      running.CommandLineReceived += (s, e) => received = e.Data;
      running.LogMessageReceived += (s, e) => logged = e.Data;
      var other = new InphotoMessenger(false);
      Assert.True(other.IsSecondaryInstance() == false);
      running.Start();
      try
      {
        Assert.Throws<SocketException>(() => other.Start());
        Assert.True(other.IsSecondaryInstance() == true);
        Assert.True(other.RequestIsCli());
        cmdLine.Parameters.Activate = true;
        other.SendCommandLine(cmdLine.Parameters);
        Assert.Equal(new object[] { "Studio A", "/tmp/a.jpg", true, true }, new object[] { received.Profile, received.SaveAs, received.Shutdown, received.Activate });
        other.SendLogMessage("line one\nline two");
        Assert.Equal("line one" + Environment.NewLine + "line two", logged);
      }
      finally
      {
        running.Stop();
      }
      Assert.True(other.IsSecondaryInstance() == false);
    }

    [Fact]
    public void TheWindowShowsThePreviewAndItsButtonsVoiceAndOtherInstancesDriveIt()
    {
      Mars.inPhoto.Voice.Properties.Settings.Default.Reset();
      Mars.inPhoto.Voice.Properties.Settings.Default.ControlSwitch = 0;
      InPhotoCommandListener.Instance = (InPhotoCommandListener)Activator.CreateInstance(typeof(InPhotoCommandListener), true);
      Informant.Enabled = false;
      var status = new StatusService();
      var messenger = new InphotoMessenger(false);
      var controller = new ApplicationController(new Worker()) { StatusService = status, ImageProcessorFactory = () => new IDImageProcessorService() };
      controller.Initialize();
      var form = new MainForm();
      var tools = new ExternalToolsService();
      new MainFormPresenter(controller, status, messenger,
        new FileCaptureDestination(() => new ImageSaver(new FileNameProvider()), new MessagingService(), tools),
        new ClipboardCaptureDestination(new ControlScheduler(form), new MessagingService(), tools),
        new TwainCaptureDestination(new FileNameProvider(), tools)).SetMainForm(form);
      messenger.Start();
      try
      {
        form.Show();
        var preview = (PictureBox)form.Controls.Find("preview", true)[0];
        Until(() => preview.Image != null && ((StatusStrip)form.Controls.OfType<StatusStrip>().Single()).Items[0].Text.StartsWith("Connected to"));

        ((Button)form.Controls.Find("rotateRight", true)[0]).PerformClick();
        Assert.Equal(90, Settings.Default.Rotation);
        ((Button)form.Controls.Find("rotationReset", true)[0]).PerformClick();
        Assert.Equal(0, Settings.Default.Rotation);

        ((Button)form.Controls.Find("captureToFile", true)[0]).PerformClick();
        Until(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == 1);
        Thread.Sleep(100);
        ((SpeechRecognitionEngine)typeof(CommandListener).GetField("engine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(InPhotoCommandListener.Instance)).EmulateRecognize("capture");
        Until(() => Directory.GetFiles(folder).Length == 2);

        new InphotoMessenger(false).SendLogMessage("hello from the second instance");
        Assert.Contains("hello from the second instance", File.ReadAllText(Path.Combine(AppInfo.UserDataDir, "Logs", "MainLog.log")));
        new InphotoMessenger(false).SendCommandLine(new CommandLineParameters { Shutdown = true });
        Until(() => form.IsDisposed);
        Assert.False(controller.IsCameraConnected);
      }
      finally
      {
        messenger.Stop();
        controller.Stop();
      }
    }
  }
}
