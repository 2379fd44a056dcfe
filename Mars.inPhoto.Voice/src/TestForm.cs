/*
 * Lets a tester try the voice module by hand. It shows the voice options control at the top, a
 * switch and two buttons that drive the shared Informant at the bottom, and a list that logs each
 * command and informant event as it is raised. Its handlers attach to the shared listener and
 * informant instances rather than to objects of its own.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Mars.Common.Tools;
using Mars.inPhoto.Voice.Properties;

namespace Mars.inPhoto.Voice
{
    /// <summary>
    /// The voice module's test program: the options panel, the commands heard, and the informant.
    /// </summary>
    public class TestForm : Form
    {
        /// <summary>
        /// With IntegralHeight off, the docked list can take any height instead of snapping to
        /// whole rows.
        /// </summary>
        private readonly ListBox events = new ListBox { Name = "events", Dock = DockStyle.Fill, IntegralHeight = false };

        public TestForm()
        {
            Text = "Voice commands test";
            ClientSize = new Size(440, 520);
            var options = new VoiceOptionsControl { Name = "options", Dock = DockStyle.Top };
            var informant = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            // The box starts from the informant's current state, so it agrees with
            // Informant.Enabled before any click.
            var enabled = new CheckBox { Name = "informantEnabled", Text = "Informant", Checked = Informant.Enabled, AutoSize = true };
            var execute = new Button { Name = "execute", Text = "Execute" };
            var reset = new Button { Name = "reset", Text = "Reset" };
            // A toggle takes effect on the informant at once.
            enabled.CheckedChanged += (s, e) => Informant.Enabled = enabled.Checked;
            // Kept in the voice settings, which the informant reads when inPhoto starts.
            new SettingsBinder(Settings.Default).AddBinging(enabled, "Checked", "VoiceInformantEnabled");
            execute.Click += (s, e) => Informant.Instance.Execute();
            reset.Click += (s, e) => Informant.Instance.Reset();
            informant.Controls.AddRange(new Control[] { enabled, execute, reset });
            Controls.Add(events);
            Controls.Add(informant);
            Controls.Add(options);

            // Since the handlers attach to the shared listener, commands it hears anywhere in this
            // process are logged here.
            var listener = InPhotoCommandListener.Instance;
            listener.CaptureToTwain += (s, e) => Show("CaptureToTwain", e);
            listener.CaptureToFile += (s, e) => Show("CaptureToFile", e);
            listener.UpdateAeAf += (s, e) => Show("UpdateAeAf", e);
            Informant.Instance.Tick += (s, e) => Show("Tick", e);
            // Reseted is logged by its name alone, without Show.
            Informant.Instance.Reseted += (s, e) => events.Items.Add("Reseted");
        }

        /// <summary>
        /// Appends a name: data line and scrolls so that it stays in view; for example, a Tick
        /// whose Data is 3 shows as Tick: 3.
        /// </summary>
        private void Show<T>(string name, EventArgs<T> e)
        {
            events.Items.Add(string.Format("{0}: {1}", name, e.Data));
            events.TopIndex = events.Items.Count - 1;
        }
    }
}
