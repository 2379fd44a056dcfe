/*
 * Tests the ID photo processing module on its own: face detection with its 3:4 crop, the
 * TotalAuto, SemiAuto and Auto modes of IDImageProcessorService, the corrections ImageProcessor
 * applies, and its settings dialog. Dialogs are answered through TestSupport.Answer, whose
 * handlers find controls by name, edit the PropertyGrid through reflection and click buttons, so
 * each dialog closes and the call returns. Most pictures come from
 * BackgroundCorrectionTests.Picture: the pixel checks here read the first colour near the corners
 * and the second in a centre square. Module settings are reset for every test, and Reload after a
 * dialog checks what was persisted rather than what sits in memory.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using ImageProcessorModule;
using MagicWandCore;
using Mars.Common.Processing;
using Xunit;
using Settings = ImageProcessorModule.Properties.Settings;

namespace MarsinPhoto.Tests
{
  public class ImageProcessorTests
  {
    public ImageProcessorTests()
    {
      // xUnit builds a new instance for each test, and the tests here write module settings, so
      // Reset starts every test from defaults.
      Settings.Default.Reset();
    }

    /// <summary>
    /// Allows 4 units of error. For example, 300x400 gives 1200 - 1200 = 0 and passes, 301x400
    /// gives 4 and passes, and 302x400 gives 8 and fails.
    /// </summary>
    private static bool IsThreeToFour(Size s) => Math.Abs(s.Width * 4 - s.Height * 3) <= 4;

    [Fact]
    public void DetectFaceFindsTheAstronautsFaceWithAThreeToFourCrop()
    {
      var service = new IDImageProcessorService();
      var result = service.DetectFace(TestSupport.Astronaut());
      Assert.Equal(FaceDetectionState.Found, result.State);
      // dlib's box is (179,83)-(266,170), both corners inside the face.
      Assert.Equal(new Rectangle(179, 83, 88, 88), result.Face);
      // The crop must keep the 3:4 proportion, lie inside the 512 by 512 source and contain the
      // whole face box. Its text becomes the failure message.
      Assert.True(IsThreeToFour(result.Crop.Size) && new Rectangle(0, 0, 512, 512).Contains(result.Crop), result.Crop.ToString());
      Assert.True(result.Crop.Contains(result.Face));

      // A uniformly gray picture yields NotFound.
      Assert.Equal(FaceDetectionState.NotFound, service.DetectFace(BackgroundCorrectionTests.Picture(Color.Gray, Color.Gray, 200)).State);
    }

    [Fact]
    public void TotalAutoCropsThePhotoAndKeepsItsExifItems()
    {
      var photo = TestSupport.Astronaut();
      // PropertyItem has no public constructor, so an uninitialized instance is created and each
      // field is set by hand.
      var tag = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
      tag.Id = 0x010F;
      tag.Type = 2;
      // ASCII values (type 2) carry a trailing NUL, and Len counts it, giving 5 bytes here.
      tag.Value = Encoding.ASCII.GetBytes("Mars\0");
      tag.Len = tag.Value.Length;
      photo.SetPropertyItem(tag);

      // No Answer handler is active, so TotalAuto must finish without waiting on any dialog.
      var result = new IDImageProcessorService().ProcessImage(photo, "photo.png", ImageProcessorMode.TotalAuto, false);
      Assert.Equal(ImageProcessingOutcome.Success, result.Outcome);
      // Narrower than 512 at 3:4 means the photo was cropped. The tag must survive the crop, and
      // pixel (10, 10) must be fully opaque.
      Assert.True(IsThreeToFour(result.Image.Size) && result.Image.Width < 512, result.Image.Size.ToString());
      Assert.Contains(0x010F, result.Image.PropertyIdList);
      Assert.Equal(255, result.Image.GetPixel(10, 10).A);
    }

    [Fact]
    public void SemiAutoOpensTheDialogOnAPlainPictureAndOkOrCancelDecides()
    {
      var service = new IDImageProcessorService();
      // The plain picture has no face, so SemiAuto opens the processing dialog, and the clicked
      // button decides the outcome.
      var plain = BackgroundCorrectionTests.Picture(Color.Gray, Color.Gray, 200);
      using (TestSupport.Answer(f => TestSupport.Click(f, "okButton")))
        Assert.Equal(ImageProcessingOutcome.Success, service.ProcessImage(plain, null, ImageProcessorMode.SemiAuto, false).Outcome);
      using (TestSupport.Answer(f => TestSupport.Click(f, "cancelButton")))
        Assert.Equal(ImageProcessingOutcome.Cancell, service.ProcessImage(plain, null, ImageProcessorMode.SemiAuto, false).Outcome);
    }

    [Fact]
    public void CorrectionsChangeTheProcessedImage()
    {
      // Each case gets a fresh processor, so adjustments never accumulate. Turning the crop off
      // keeps pixel coordinates equal to those of the 120 pixel source.
      Func<Action<ImageProcessor>, Bitmap> process = setup =>
      {
        var processor = new ImageProcessor(BackgroundCorrectionTests.Picture(Color.FromArgb(64, 64, 64), Color.FromArgb(200, 100, 50), 120), new IDImageProcessing());
        processor.ApplyCropRectangle = false;
        processor.FaceRectangle = processor.FaceRectangle;
        setup(processor);
        return processor.ProcessedImage.Bitmap;
      };
      // Pixel (5, 5) lies in the 64 gray background and stays unchanged when no correction is set.
      Assert.Equal(64, process(p => { }).GetPixel(5, 5).R);
      // Brightness 50 adds 50 to the channel: 64 + 50 = 114.
      Assert.Equal(114, process(p => p.Brightness = 50).GetPixel(5, 5).R);
      // Contrast 50 pushes the dark background further down, below 40.
      Assert.True(process(p => p.Contrast = 50).GetPixel(5, 5).R < 40);
      // Gamma 2 maps 64 to about 128.
      Assert.InRange(process(p => p.Gamma = 2).GetPixel(5, 5).R, 127, 129);
      // Sharpening raises the contrast at the edge of the centre square.
      Assert.True(process(p => p.Sharpness = 3).GetPixel(39, 60).R < 64);
      // The centre square is (200, 100, 50), so equal channels there show the grayscale conversion
      // ran.
      var gray = process(p => p.ConvertToGrayscale = true).GetPixel(60, 60);
      Assert.True(gray.R == gray.G && gray.G == gray.B);
      // Resizing yields exactly the requested 30 by 40.
      Assert.Equal(new Size(30, 40), process(p => { p.ResizingEnabled = true; p.ResultSize = new Size(30, 40); }).Size);
      var rounded = process(p => { p.FrameEffect = 1; p.RoundedCornerRad = 100; p.RoundedCornerBackground = Color.Red; });
      // With the rounded frame, the corner pixel takes the chosen background, while (60, 5) in the
      // middle of the top edge keeps the source value of 64.
      Assert.Equal(Color.Red.ToArgb(), rounded.GetPixel(1, 1).ToArgb());
      Assert.Equal(64, rounded.GetPixel(60, 5).R);
    }

    [Fact]
    public void ConfigureSavesTheDialogsSettingsOnOkAndResetRestoresDefaults()
    {
      var service = new IDImageProcessorService();
      using (TestSupport.Answer(f =>
      {
        // The grid named properties shows the ImageProcessor being configured; Brightness is
        // edited on that object, and then OK is pressed.
        var grid = (PropertyGrid)f.Controls.Find("properties", true)[0];
        ((ImageProcessor)grid.SelectedObject).Brightness = 7;
        TestSupport.Click(f, "okButton");
      }))
        service.Configure();
      // Reload rereads the persisted values, proving that OK saved Brightness and did not only
      // change it in memory.
      Settings.Default.Reload();
      Assert.Equal(7, Settings.Default.Brightness);

      Settings.Default.ZoomV2 = 90;
      Settings.Default.WidthRatio = 1;
      // ResetSettings brings back the 3:4 ratio, offsets 50 and 40 and zoom 40, overriding the two
      // edits above.
      service.ResetSettings();
      Assert.Equal(new object[] { 3m, 4m, 50, 40, 40 }, new object[] { Settings.Default.WidthRatio, Settings.Default.HeightRatio, Settings.Default.HorizontalOffsetV2, Settings.Default.VerticalOffsetV2, Settings.Default.ZoomV2 });
    }

    private static GridItem Item(GridItem item, string label)
    {
      // Depth-first search of the grid item tree. It returns the item whose label matches,
      // otherwise the first match among its children, otherwise null.
      return item.Label == label ? item : item.GridItems.Cast<GridItem>().Select(i => Item(i, label)).FirstOrDefault(i => i != null);
    }

    /// <summary>
    /// Sets a value in the dialog's property grid as an edit there does.
    /// </summary>
    private static void Edit(Form dialog, string label, object value)
    {
      // Climbs from the selected item to the root, so the search covers every category and not
      // only the selected branch.
      var root = ((PropertyGrid)dialog.Controls.Find("properties", true)[0]).SelectedGridItem;
      while (root.Parent != null)
        root = root.Parent;
      // The second slot receives the error text from the out parameter of the item's public
      // SetValue, and it becomes the assertion message when the grid refuses the edit.
      var args = new[] { value, null };
      Assert.True((bool)Item(root, label).GetType().GetMethod("SetValue").Invoke(Item(root, label), args), (string)args[1]);
    }

    /// <summary>
    /// Reads whatever image the preview box shows at the moment of the call, so a call after an
    /// edit sees the re-rendered picture.
    /// </summary>
    private static Bitmap Preview(Form dialog) => (Bitmap)((PictureBox)dialog.Controls.Find("preview", true)[0]).Image;

    [Fact]
    public void TheDialogEditsTheChromaKeyShowsItAndKeepsItOnOk()
    {
      // Pure green background with a red centre square.
      var processor = new ImageProcessor(BackgroundCorrectionTests.Picture(Color.FromArgb(0, 255, 0), Color.FromArgb(200, 30, 30), 200), new IDImageProcessing());
      var corners = new Color[2];
      using (TestSupport.Answer(f =>
      {
        // Before chroma key is enabled, the preview corner still shows the green screen. After
        // enabling it with Gray50, the corner must read (127, 127, 127).
        corners[0] = Preview(f).GetPixel(1, 1);
        Edit(f, "IsEnabled", true);
        Edit(f, "Background", ChromaKey.ChromaBackground.Gray50);
        corners[1] = Preview(f).GetPixel(1, 1);
        TestSupport.Click(f, "okButton");
      }))
        processor.ProcessImage();
      Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), corners[0].ToArgb());
      Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), corners[1].ToArgb());
      Settings.Default.Reload();
      // After OK and Reload, the persisted settings hold the key enabled and the Gray50 background
      // stored as 2.
      Assert.Equal(new object[] { true, 2 }, new object[] { Settings.Default.ApplyChromakey, Settings.Default.ChromakeyBackground });
    }

    [Fact]
    public void TheDialogTurnsASidewaysPictureUntilTheFaceIsFoundAndDrawsTheFace()
    {
      Settings.Default.ShowFaceRectangle = true;
      Settings.Default.ShowFaceCenter = true;
      var sideways = TestSupport.Astronaut();
      // The astronaut turned a quarter clockwise; the processor finds no face in it at
      // construction.
      sideways.RotateFlip(RotateFlipType.Rotate90FlipNone);
      var processor = new ImageProcessor(sideways, new IDImageProcessing());
      Assert.True(processor.NotFound);
      Bitmap shown = null;
      using (TestSupport.Answer(f =>
      {
        // Turning left undoes the clockwise turn, after which the face is found. The preview is
        // copied before Cancel, and NotFound stays false after the dialog closes.
        TestSupport.Click(f, "rotateLeftButton");
        shown = new Bitmap(Preview(f));
        TestSupport.Click(f, "cancelButton");
      }))
        processor.ProcessImage();
      Assert.False(processor.NotFound);
      var face = processor.FaceRectangle;
      // FaceRectangle is in source coordinates; shifting it by the crop origin gives its place in
      // the cropped preview.
      face.Offset(-processor.CropRectangle.X, -processor.CropRectangle.Y);
      // Red 10 pixels below the box's top-left corner marks the face rectangle. Red 4 pixels right
      // of its centre marks the face centre.
      Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(face.X, face.Y + 10).ToArgb());
      Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(face.X + face.Width / 2 + 4, face.Y + face.Height / 2).ToArgb());
    }

    [Fact]
    public void ChromaKeyReplacesTheGreenScreen()
    {
      var picture = BackgroundCorrectionTests.Picture(Color.FromArgb(0, 255, 0), Color.FromArgb(200, 30, 30));
      var custom = Path.Combine(Path.GetTempPath(), "chroma-background.png");
      // A blue picture is written to the temp folder for the CustomImage case.
      BackgroundCorrectionTests.Picture(Color.Blue, Color.Blue).Save(custom, ImageFormat.Png);
      Func<ChromaKey.ChromaBackground, string, Color> background = (kind, image) =>
      {
        // Each background kind gets its own key, disposed after use. With these bounds the green
        // corners must be replaced, while the red centre at (30, 30) must stay exactly as it was.
        using (var key = new ChromaKey { IsEnabled = true, LowerBound = 560, UpperBound = 660, Soften = 128, Background = kind, CustomColor = Color.Yellow, CustomImage = image })
        {
          var result = key.ProcessImage(picture);
          Assert.Equal(Color.FromArgb(200, 30, 30).ToArgb(), result.GetPixel(30, 30).ToArgb());
          return result.GetPixel(2, 2);
        }
      };
      Assert.Equal(Color.White.ToArgb(), background(ChromaKey.ChromaBackground.White, null).ToArgb());
      Assert.Equal(127, background(ChromaKey.ChromaBackground.Gray50, null).R);
      Assert.Equal(Color.Yellow.ToArgb(), background(ChromaKey.ChromaBackground.CustomColor, null).ToArgb());
      Assert.Equal(Color.Blue.ToArgb(), background(ChromaKey.ChromaBackground.CustomImage, custom).ToArgb());
      // A custom image path that cannot be read falls back to white.
      Assert.Equal(Color.White.ToArgb(), background(ChromaKey.ChromaBackground.CustomImage, "/no/such/picture.png").ToArgb());
    }

    [Fact]
    public void BoundingBoxFindsADarkObjectButNotOneFillingTheFrame()
    {
      var picture = new Bitmap(200, 150);
      using (var g = Graphics.FromImage(picture))
      {
        g.Clear(Color.WhiteSmoke);
        // A black 60 by 50 rectangle at (50, 40) on a light background.
        g.FillRectangle(Brushes.Black, 50, 40, 60, 50);
      }
      var found = BoundingBox.FindObject(new Image<Bgr, byte>(picture));
      // Position within 3 pixels and size within 6 pixels are accepted, and the found rectangle
      // becomes the failure message.
      Assert.True(Math.Abs(found.X - 50) <= 3 && Math.Abs(found.Y - 40) <= 3 && Math.Abs(found.Width - 60) <= 6 && Math.Abs(found.Height - 50) <= 6, found.ToString());

      using (var g = Graphics.FromImage(picture))
        g.FillRectangle(Brushes.Black, 3, 3, 194, 144);
      Assert.Equal(Rectangle.Empty, BoundingBox.FindObject(new Image<Bgr, byte>(picture)));
    }

    [Fact]
    public void MagicWandReplacesTheClickedBackgroundAndReplaysOnASmallerPicture()
    {
      // Magic wand on, with white and blue as its two fill colours.
      Settings.Default.UseMagicWand = true;
      Settings.Default.MagicWandColor1 = Color.White;
      Settings.Default.MagicWandColor2 = Color.Blue;
      // A light gray background around a dark (50, 50, 50) centre, and no face, so Auto mode opens
      // its dialogs.
      var picture = BackgroundCorrectionTests.Picture(Color.FromArgb(200, 200, 200), Color.FromArgb(50, 50, 50), 300);
      MagicWandCore.Task task = null;
      Bitmap shown = null;
      ImageProcessorResult result;
      // Two handlers, one for each dialog the Auto run opens: one only clicks OK, and the other
      // works the magic wand form.
      using (TestSupport.Answer(f => TestSupport.Click(f, "okButton"), f =>
      {
        var wand = (MagicWandForm)f;
        var box = (PictureBox)wand.Controls.Find("picture", true)[0];
        // OnMouseDown is protected, so reflection raises a left click at (3, 3) in the background.
        // The shown result and the wand's Task are captured before OK.
        typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
          .Invoke(box, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0) });
        shown = new Bitmap(box.Image);
        task = wand.Task;
        TestSupport.Click(f, "okButton");
      }))
        result = new IDImageProcessorService().ProcessImage(picture, null, ImageProcessorMode.Auto, false);
      Assert.Equal(ImageProcessingOutcome.Success, result.Outcome);
      // The same checks run on the wand preview, on the final result, and on the Task replayed by
      // Worker.ApplyTask on a half-size copy. Passing on the copy shows the recorded task scales
      // to a smaller picture.
      foreach (var image in new[] { shown, result.Image, Worker.ApplyTask(new Bitmap(shown, shown.Width / 2, shown.Height / 2), task) })
      {
        // The top middle must equal MagicWandColor1 and the bottom middle come close to
        // MagicWandColor2, while the dark centre keeps red 50.
        Assert.Equal(Color.White.ToArgb(), image.GetPixel(image.Width / 2, 0).ToArgb());
        Assert.True(image.GetPixel(image.Width / 2, image.Height - 1).B > 240 && image.GetPixel(image.Width / 2, image.Height - 1).R < 15);
        Assert.Equal(50, image.GetPixel(image.Width / 2, image.Height / 2).R);
      }

      // A picture 2000 wide replays the wand behind a wait dialog; on a thin strip the replay is
      // done before the dialog is up.
      var wide = new Bitmap(2000, 2);
      using (var g = Graphics.FromImage(wide))
        g.Clear(Color.FromArgb(200, 200, 200));
      // Crop settings off, so the processed bitmap keeps its full 2000 width and pixel (1000, 0)
      // exists.
      Settings.Default.ApplyCropSettings = false;
      using (var processor = new ImageProcessor(wide, new IDImageProcessing()))
      {
        // Writes the recorded task into the private field, as a wand session would, so
        // ProcessedImage replays it.
        typeof(ImageProcessor).GetField("magicWandTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(processor, task);
        Assert.Equal(Color.White.ToArgb(), processor.ProcessedImage.Bitmap.GetPixel(1000, 0).ToArgb());
      }
    }
  }
}
