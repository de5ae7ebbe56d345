// Stands in for DevExpress (DevExpress.XtraBars.Alerter: pop-up notifications), built on a small
// System.Windows.Forms form. Only what the client calls.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars.Alerter
{
    public delegate void AlertClickEventHandler(object sender, AlertClickEventArgs e);

    public class AlertInfo
    {
        public AlertInfo(string caption, string text, string hotTrackedText, Image image, object tag)
        {
            Caption = caption;
            Text = text;
            HotTrackedText = hotTrackedText;
            Image = image;
            Tag = tag;
        }

        public string Caption { get; set; }
        public string Text { get; set; }
        public string HotTrackedText { get; set; }
        public Image Image { get; set; }
        public object Tag { get; set; }
    }

    public delegate void AlertButtonClickEventHandler(object sender, AlertButtonClickEventArgs e);

    /// <summary>A button on every alert of the control; a click raises ButtonClick with its Name.</summary>
    public class AlertButton
    {
        public AlertButton(Image image) => Image = image;

        public Image Image { get; set; }
        public string Name { get; set; }
        public string Hint { get; set; }
    }

    public class AlertButtonCollection : Collection<AlertButton>
    {
    }

    public class AlertButtonClickEventArgs : EventArgs
    {
        public AlertButtonClickEventArgs(AlertButton button, AlertInfo info, Form alertForm)
        {
            Button = button;
            Info = info;
            AlertForm = alertForm;
        }

        public AlertButton Button { get; }
        public string ButtonName => Button.Name;
        public AlertInfo Info { get; }
        public Form AlertForm { get; }
    }

    public class AlertClickEventArgs : EventArgs
    {
        public AlertClickEventArgs(AlertInfo info, Form alertForm)
        {
            Info = info;
            AlertForm = alertForm;
        }

        public AlertInfo Info { get; }
        public Form AlertForm { get; }
    }

    /// <summary>
    /// Shows each alert as a small borderless top-most window in the lower right corner of the
    /// working area. It closes after AutoFormDelay milliseconds; clicking it raises AlertClick.
    /// </summary>
    public class AlertControl : Component
    {
        public event AlertClickEventHandler AlertClick;
        public event AlertButtonClickEventHandler ButtonClick;

        public AlertControl() { }

        public AlertControl(IContainer container) => container?.Add(this);

        public int AutoFormDelay { get; set; } = 7000;
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
        public AlertButtonCollection Buttons { get; } = new AlertButtonCollection();

        public void Show(Form owner, AlertInfo info)
        {
            var form = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                Size = new Size(320, 100),
                Text = string.Empty,
                Owner = owner,
            };
            var picture = new PictureBox { Image = info.Image, Dock = DockStyle.Left, Width = info.Image?.Width + 8 ?? 0, SizeMode = PictureBoxSizeMode.CenterImage };
            // HotTrackedText is never shown in this stub; DevExpress shows it in place of Text
            // while the pointer is over the alert's text.
            var text = new Label { Text = info.Text, Dock = DockStyle.Fill, Padding = new Padding(4) };
            var caption = new Label { Text = info.Caption, Dock = DockStyle.Top, Height = 24, Padding = new Padding(4), Font = new Font(form.Font, FontStyle.Bold) };
            AppearanceCaption.ApplyTo(caption);
            form.Controls.Add(text);
            form.Controls.Add(caption);
            form.Controls.Add(picture);
            if (Buttons.Count != 0)
            {
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
                foreach (AlertButton alertButton in Buttons)
                {
                    // In this stub, each button shows its Hint, or else its Name, as text.
                    // DevExpress draws alert buttons as image buttons and shows Hint as a tooltip.
                    var button = new Button { Text = alertButton.Hint ?? alertButton.Name, Image = alertButton.Image, AutoSize = true };
                    button.Click += (sender, e) => ButtonClick?.Invoke(this, new AlertButtonClickEventArgs(alertButton, info, form));
                    buttons.Controls.Add(button);
                }
                form.Controls.Add(buttons);
            }

            EventHandler click = (sender, e) => AlertClick?.Invoke(this, new AlertClickEventArgs(info, form));
            form.Click += click;
            foreach (Control control in form.Controls)
                control.Click += click;

            var timer = new Timer { Interval = Math.Max(1, AutoFormDelay) };
            timer.Tick += (sender, e) => form.Close();
            form.FormClosed += (sender, e) => timer.Dispose();

            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // In this stub, every alert goes to the same corner of the primary screen, so several
            // open alerts lie on top of each other; DevExpress stacks them.
            form.Location = new Point(area.Right - form.Width - 8, area.Bottom - form.Height - 8);
            form.Show();
            timer.Start();
        }
    }
}
