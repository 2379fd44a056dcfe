/*
 * Drives ApplicationController end to end on the one camera FindCameras reports, and checks two
 * helpers used when capturing and drawing measurements. Each test object gets its own capture
 * folder and resets the shared core settings, so every test starts from defaults. Connect builds
 * and connects the controller, and Dispose stops it. NextFrame waits on the controller's preview
 * stream, which is how the tests see rotation, face detection and background correction take
 * effect. The capture tests hand CaptureImage a file, clipboard or TWAIN destination, then inspect
 * the files, clipboard or child process it touched.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Forms;
using BackgroundCorrection;
using ImageProcessorModule;
using Mars.Common;
using Mars.Common.Processing;
using Mars.inPhoto.Core;
using Mars.inPhoto.Core.CaptureDestinations;
using Mars.inPhoto.Core.Messaging.Twain;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Profiles;
using Mars.inPhoto.Core.Protection;
using Mars.inPhoto.Core.Services;
using Xunit;
using Settings = Mars.inPhoto.Core.Properties.Settings;

namespace MarsinPhoto.Tests
{
  public class CoreTests : IDisposable
  {
    /// <summary>
    /// A fresh folder name per test object keeps one test's saved captures out of another's file
    /// counts. The folder is not created here; the first capture writes into it.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "captures-" + Guid.NewGuid().ToString("N"));
    private ApplicationController controller;

    public CoreTests()
    {
      Environment.SetEnvironmentVariable("INPHOTO_CAMERA_DIR", TestSupport.DataDir);
      // Settings are process-wide and persisted, so the test resets them and then pins the folder,
      // TotalAuto mode, background correction off and demo mode off. Each test then starts the
      // same way whatever ran before.
      Settings.Default.Reset();
      Settings.Default.CaptureFolder = folder;
      Settings.Default.ImageProcessingMode = ImageProcessorMode.TotalAuto;
      BackgroundCorrection.Properties.Settings.Default.Enabled = false;
      ProtectionStatus.DemoMode = false;
    }

    public void Dispose()
    {
      // Null-conditional because the helper and spline tests never call Connect, which leaves
      // controller null.
      controller?.Stop();
    }

    /// <summary>
    /// The controller joined as the program joins it, connected to the stand-in camera.
    /// </summary>
    private ApplicationController Connect()
    {
      // The controller is stored in the field so Dispose can stop it even when an assertion fails
      // midway through a test.
      controller = new ApplicationController(new Worker())
      {
        StatusService = new StatusService(),
        ImageProcessorFactory = () => new IDImageProcessorService()
      };
      controller.Initialize();
      // Single throws unless FindCameras reports exactly one camera, so a missing or extra device
      // fails here rather than later.
      controller.ConnectCamera(controller.FindCameras().Single());
      return controller;
    }

    private Bitmap NextFrame(int skip = 1)
    {
      // Skip drops frames that may predate the setting just changed, and FirstAsync takes the next
      // frame. Timeout turns a stalled stream into a TimeoutException after 20 seconds, and Wait
      // blocks the test thread until a frame or that error arrives.
      return controller.NextPreviewFrame.Skip(skip).FirstAsync().Timeout(TimeSpan.FromSeconds(20)).Wait();
    }

    /// <summary>
    /// Red must exceed both green and blue by more than 60. For example, (200, 30, 30) passes,
    /// while (200, 150, 30) fails on green.
    /// </summary>
    private static bool Reddish(Color c) => c.R > c.G + 60 && c.R > c.B + 60;

    [Fact]
    public void PreviewFramesAreTurnedShowTheFaceFrameAndCanBeCorrected()
    {
      // Face detection starts off, so no face frame is painted into the frames compared with the
      // source picture.
      Settings.Default.EnableFaceDetection = false;
      var astronaut = TestSupport.Astronaut();
      Connect();
      // At rotation 0 the preview matches the source picture pixel for pixel at (5, 500).
      Assert.Equal(astronaut.GetPixel(5, 500), NextFrame().GetPixel(5, 500));
      controller.RotateRight();
      Assert.Equal(90, Settings.Default.Rotation);
      // A clockwise quarter turn of the 512 by 512 picture sends (x, y) to (511 - y, x), so (5,
      // 500) lands at (11, 5).
      Assert.Equal(astronaut.GetPixel(5, 500), NextFrame().GetPixel(11, 5));
      controller.RotateLeft();
      controller.RotateLeft();
      // One right turn and then two left turns sum to -90, which the setting keeps as 270 rather
      // than a negative angle.
      Assert.Equal(270, Settings.Default.Rotation);
      // A counterclockwise quarter turn sends (x, y) to (y, 511 - x), so (5, 500) lands at (500,
      // 506).
      Assert.Equal(astronaut.GetPixel(5, 500), NextFrame().GetPixel(500, 506));
      controller.RotationReset();
      Assert.Equal(0, Settings.Default.Rotation);

      Settings.Default.EnableFaceDetection = true;
      controller.ApplyFaceDetectionSettings();
      // Two frames are skipped after the setting is applied. The face frame must then show as a
      // strongly green pixel somewhere in x 170 to 189 on row 120.
      var frame = NextFrame(2);
      Assert.Contains(Enumerable.Range(170, 20), x => frame.GetPixel(x, 120).G > 200 && frame.GetPixel(x, 120).R < 60);

      BackgroundCorrection.Properties.Settings.Default.Enabled = true;
      BackgroundCorrection.Properties.Settings.Default.ProcessPreview = true;
      controller.ApplyBackgroundProcessingSettings();
      // With ProcessPreview on, correction must raise the brightness of pixel (300, 20) by more
      // than 0.05 over the source.
      Assert.True(NextFrame().GetPixel(300, 20).GetBrightness() > astronaut.GetPixel(300, 20).GetBrightness() + 0.05);
    }

    [Fact]
    public void CaptureToFileSavesThePhotoTheResultAndTheDemoTextOrShowsTheFolderError()
    {
      // Demo mode, the Measurements type and SaveBoth together make the capture save both the
      // photo and the annotated result.
      ProtectionStatus.DemoMode = true;
      Settings.Default.ImageProcessingType = "Measurements";
      Settings.Default.ResultImageSavingOption = ResultImageSavingOption.SaveBoth;
      Connect();
      NextFrame();
      var destination = new FileCaptureDestination(() => new ImageSaver(new FileNameProvider()), new MessagingService(), new ExternalToolsService());
      Assert.True(controller.CaptureImage(destination));
      // Single demands exactly one photo and exactly one result image. The photo keeps the full
      // 512 by 512 frame, while the result must be cropped narrower.
      var photo = Directory.GetFiles(folder, "*.jpg").Single();
      var result = Directory.GetFiles(folder, "*-resulted.bmp").Single();
      using (var saved = new Bitmap(photo))
        Assert.Equal(new Size(512, 512), saved.Size);
      using (var cropped = new Bitmap(result))
      {
        Assert.True(cropped.Width < 512);
        // The cropped result's middle row must contain at least one reddish pixel.
        Assert.Contains(Enumerable.Range(0, cropped.Width), x => Reddish(cropped.GetPixel(x, cropped.Height / 2)));
      }

      // A folder beneath an existing file can never be created, so this capture fails and shows a
      // form.
      Settings.Default.CaptureFolder = Path.Combine(photo, "below-a-file");
      string shown = null;
      // TestSupport.Answer handles the form the failing capture opens, recording its caption and
      // closing it so CaptureImage can return.
      using (TestSupport.Answer(f => { shown = f.Text; f.Close(); }))
        controller.CaptureImage(destination);
      Assert.Equal(AppInfo.ProductName, shown);
      // Only the photo and result from the first capture remain.
      Assert.Equal(2, Directory.GetFiles(folder).Length);
    }

    [Fact]
    public void CaptureToClipboardPutsThePictureThere()
    {
      Settings.Default.EnableImageProcessing = false;
      Connect();
      NextFrame();
      Clipboard.Clear();
      // Scheduler.Immediate runs scheduled work on the calling thread at once, so the clipboard
      // can be checked right after CaptureImage returns.
      controller.CaptureImage(new ClipboardCaptureDestination(Scheduler.Immediate, new MessagingService(), new ExternalToolsService()));
      Assert.True(Clipboard.ContainsImage());
    }

    [Fact]
    public void CaptureToTwainNotifiesTheDataSourceAndKeepsABackup()
    {
      // The same port is passed to the child source process on its command line, so both sides
      // meet there. TwainBackup makes the capture also keep a jpg in the capture folder, as the
      // last assertion checks.
      Settings.Default.TwainPort = 50793;
      Settings.Default.TwainBackup = true;
      var source = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwainSource.exe") + " 50793") { UseShellExecute = false, RedirectStandardOutput = true });
      try
      {
        // Blocks until the source prints its first line, so the messenger starts only after the
        // source is running.
        source.StandardOutput.ReadLine();
        TwainMessenger.Instance.Start();
        Connect();
        NextFrame();
        // A snapshot of the existing twain_ files lets Except isolate the one file this capture
        // made, even when earlier runs left files behind.
        var before = Directory.GetFiles(AppInfo.TempDir, "twain_*");
        controller.CaptureImage(new TwainCaptureDestination(new FileNameProvider(), new ExternalToolsService()));
        var transferred = Directory.GetFiles(AppInfo.TempDir, "twain_*").Except(before).Single();
        // The source prints the notification it received, followed by a line naming the
        // transferred file.
        Assert.Equal("Notification: TRANSFER", source.StandardOutput.ReadLine());
        Assert.Contains(transferred, source.StandardOutput.ReadLine());
        Assert.Single(Directory.GetFiles(folder, "*.jpg"));
      }
      finally
      {
        // Runs even when an assertion fails, so neither the messenger nor the child process
        // outlives the test.
        TwainMessenger.Instance.Stop();
        source.Kill();
      }
    }

    [Fact]
    public void CaptureHelperChoosesWhatToSave()
    {
      // Each call reports which of the three callbacks CaptureHelper.Save invoked; an empty string
      // would mean none of them ran.
      Func<string> save = () =>
      {
        var saved = "";
        CaptureHelper.Save(() => saved = "original", () => saved = "extra", () => saved = "both");
        return saved;
      };
      Settings.Default.ResultImageSavingOption = ResultImageSavingOption.SaveBoth;
      // With the default processing type, SaveBoth still saves only the original; "both" is chosen
      // only once the type is Measurements.
      Assert.Equal("original", save());
      Settings.Default.ImageProcessingType = "Measurements";
      Assert.Equal("both", save());
      Settings.Default.ResultImageSavingOption = ResultImageSavingOption.ImageWithAnnotationsOnly;
      Assert.Equal("extra", save());
      Settings.Default.ResultImageSavingOption = ResultImageSavingOption.ImageWithoutAnnotations;
      Assert.Equal("original", save());
      // 7 is not a defined option, so Save throws ArgumentOutOfRangeException.
      Settings.Default.ResultImageSavingOption = (ResultImageSavingOption)7;
      Assert.Throws<ArgumentOutOfRangeException>(() => save());
    }

    [Fact]
    public void SplineLengthAndMiddleOfAStraightRun()
    {
      var run = new[] { new PointF(0, 0), new PointF(10, 0), new PointF(20, 0), new PointF(30, 0) };
      // Four collinear points 10 apart give a curve of length 30 at tension 0.5, accurate to three
      // decimals.
      Assert.Equal(30, FastBezier.Spline.CalcLength(0.5f, run), 3);
      Assert.Equal(new PointF(15, 0), FastBezier.Spline.GetMiddlePoint(0.5f, run));
      // With three points the run is 20 long, so its middle is (10, 0). A single point has length
      // 0.
      Assert.Equal(new PointF(10, 0), FastBezier.Spline.GetMiddlePoint(0.5f, run.Take(3).ToArray()));
      Assert.Equal(0, FastBezier.Spline.CalcLength(0.5f, run.Take(1).ToArray()));
    }
  }
}
