using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The parts keep their settings in shared static objects, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MarsinPhoto.Tests
{
  internal static class TestSupport
  {
    public static string DataDir
    {
      get
      {
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "testdata")))
          dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        return Path.Combine(dir, "testdata");
      }
    }

    public static Bitmap Astronaut()
    {
      return new Bitmap(Path.Combine(DataDir, "astronaut.png"));
    }

    /// <summary>
    /// Answers the dialogs that open while the returned timer runs, one step for each new form.
    /// </summary>
    public static Timer Answer(params Action<Form>[] steps)
    {
      var queue = new Queue<Action<Form>>(steps);
      var handled = new HashSet<Form>();
      var timer = new Timer { Interval = 200 };
      timer.Tick += (s, e) =>
      {
        var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !handled.Contains(f));
        if (form == null || queue.Count == 0)
          return;
        handled.Add(form);
        queue.Dequeue()(form);
      };
      timer.Start();
      return timer;
    }

    public static void Click(Form form, string button)
    {
      ((Button)form.Controls.Find(button, true)[0]).PerformClick();
    }
  }
}
