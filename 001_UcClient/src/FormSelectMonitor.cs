/*
 * Shows a dialog that lets the user pick one video source from a list of screen-capture and camera
 * devices, each drawn as a clickable picture button with a large outlined number. On load, every
 * device in the list passed to the constructor becomes a button: screens get a scaled live
 * snapshot of their desktop area, cameras get an icon with the device name below. All button
 * builders share one running counter, so the numbers run across both kinds in list order. A click
 * stores the chosen device in SelectedSipVideoDevice and ends the dialog with OK; on closing, the
 * monitor buttons and their bitmaps are disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UccSipPhone;

namespace UcClient
{
	public partial class FormSelectMonitor : XtraForm
	{
		/// <summary>
		/// Device list handed in by the caller; read once in the Load handler to build the buttons.
		/// </summary>
		private readonly List<UccSipVideoDevice> m_videoDevices = null;
		internal UccSipVideoDevice SelectedSipVideoDevice { get; private set; } = null;
		/// <summary>
		/// Mirrors the checkbox directly, so a value set before the dialog is shown appears as its
		/// initial state, and it is read back after the dialog closes.
		/// </summary>
		internal bool AlwaysUseSelectedSource
		{
			get
			{
				return checkEditAlwaysShareSelectedScreen.Checked;
			}
			set
			{
				checkEditAlwaysShareSelectedScreen.Checked = value;
			}
		}
		/// <summary>
		/// Font family and style for the number drawn over every button.
		/// </summary>
		private readonly UccSkinFormat m_overlayFormat = UccSkinManager.GetFormat("Default", "Default");
		public FormSelectMonitor()
		{
			InitializeComponent();
			FormMain.ConfigureFormBorder(this);
		}
		public FormSelectMonitor(List<UccSipVideoDevice> videoDevices)
		{
			m_videoDevices = videoDevices;
			InitializeComponent();
			FormMain.ConfigureFormBorder(this);
		}

		/// <summary>
		/// The counter starts at 1 and is only advanced by a builder that finished its button, so a
		/// device whose button failed uses no number. Texts switch to the camera wording only when
		/// the first device is not a screen; an empty list keeps the designer texts.
		/// </summary>
		private void FormSelectMonitor_Load(object sender, EventArgs e)
		{
			int monitorNumber = 1;
			foreach (UccSipVideoDevice vd in m_videoDevices)
			{
				if (vd.IsScreenCaptureDevice)
				{
					AddMonitorSelectionButton(vd, ref monitorNumber);
				}
				else
				{
					AddCameraSelectionButton(vd, ref monitorNumber);
				}
			}

			if (m_videoDevices.Count == 0)
			{
				return;
			}
			if (m_videoDevices[0].IsScreenCaptureDevice)
			{
				return;
			}
			//// this is camera selection
			Text = UccUtils.GetString("TitleVideoDeviceSelection");
			labelControlMonitorSelectionHint.Text = UccUtils.GetString("LabelVideoDeviceSelectionHint");
			checkEditAlwaysShareSelectedScreen.Text = UccUtils.GetString("LabelVideoDeviceSelectionAlwaysUseChosenCamera");
		}


		/// <summary>
		/// Builds a screen button: the screen is copied from the display device context into a
		/// bitmap of fixed height, then two overlays with the centred number are drawn, one per
		/// hover state. Any exception skips this device silently, adds no button and leaves the
		/// counter unchanged.
		/// </summary>
		private void AddMonitorSelectionButton(UccSipVideoDevice uccSipVideoDevice, ref int monitorNumber)
		{
			IntPtr hdc = IntPtr.Zero;
			try
			{
				// The last entry in VideoFormats is taken as the full screen size that is copied.
				int originalScreenWidth = uccSipVideoDevice.VideoFormats[uccSipVideoDevice.VideoFormats.Count - 1].Width;
				int originalScreenHeight = uccSipVideoDevice.VideoFormats[uccSipVideoDevice.VideoFormats.Count - 1].Height;
				int scaledHeight = UccSkinManager.UpScale(200, true);
				// Keeps the screen's aspect ratio with integer maths, e.g. a 1920x1080 screen and
				// a height of 200 gives 200*1920/1080 = 355 pixels wide.
				int scaledWidth = scaledHeight * originalScreenWidth / originalScreenHeight;
				Size targetBitmapSize = new Size(scaledWidth, scaledHeight);
				int xOffset = uccSipVideoDevice.XOffset;
				int yOffset = uccSipVideoDevice.YOffset;
				Bitmap bmBase = new Bitmap(scaledWidth, scaledHeight);
				// A device context for the whole display; XOffset/YOffset then select this
				// screen's area inside it. The finally block deletes it on every path.
				hdc = InteropUtils.CreateDC("DISPLAY", null, null, IntPtr.Zero);
				using (Graphics graphicsBase = Graphics.FromImage(bmBase))
				{
					// The device context goes back before the Graphics is disposed (Mono does not release it there).
					IntPtr hdcBase = graphicsBase.GetHdc();
					InteropUtils.StretchBlt(hdcBase, 0, 0, scaledWidth, scaledHeight, hdc, xOffset, yOffset, originalScreenWidth, originalScreenHeight, InteropUtils.TernaryRasterOperations.SRCCOPY);
					graphicsBase.ReleaseHdc(hdcBase);
				}

				Bitmap bmRegular = new Bitmap(targetBitmapSize.Width, targetBitmapSize.Height);
				Bitmap bmMouseOver = new Bitmap(targetBitmapSize.Width, targetBitmapSize.Height);
				string monitorNumberString = monitorNumber.ToString();
				// Text height is 80 percent of the bitmap height in pixels, so the digit fills
				// most of the thumbnail.
				using (Font font = new Font(m_overlayFormat.Font, targetBitmapSize.Height * 0.8f, m_overlayFormat.Style, GraphicsUnit.Pixel))
				{
					using (Graphics graphicsRegular = Graphics.FromImage(bmRegular))
					{
						using (Graphics graphicsMouseOver = Graphics.FromImage(bmMouseOver))
						{
							graphicsRegular.InterpolationMode = InterpolationMode.High;
							graphicsRegular.SmoothingMode = SmoothingMode.HighQuality;
							graphicsRegular.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
							graphicsRegular.CompositingQuality = CompositingQuality.HighQuality;
							graphicsMouseOver.InterpolationMode = InterpolationMode.High;
							graphicsMouseOver.SmoothingMode = SmoothingMode.HighQuality;
							graphicsMouseOver.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
							graphicsMouseOver.CompositingQuality = CompositingQuality.HighQuality;
							SizeF textSize = graphicsRegular.MeasureString(monitorNumberString, font);
							// Centres the measured text in the bitmap; the same point is used for
							// filled text and outline so they line up.
							PointF p = new PointF((targetBitmapSize.Width - textSize.Width) / 2, (targetBitmapSize.Height - textSize.Height) / 2);
							GraphicsPath gp = new GraphicsPath();
							// The path holds the glyph outline, which is stroked with the border
							// colour over the filled digit in both overlays.
							gp.AddString(monitorNumberString, font.FontFamily, (int)font.Style, font.Size, p, new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near });
							graphicsRegular.DrawString(monitorNumberString, font, UccSkinManager.GetSolidColorBrush(UccSkinManager.GetColor(UccColors.NETWORKCONNECTICONCONNECTING)), p);
							graphicsMouseOver.DrawString(monitorNumberString, font, UccSkinManager.GetSolidColorBrush(UccSkinManager.GetColor(UccColors.CAMERASELECTIONMOUSEOVER)), p);
							using (Pen pen = new Pen(UccSkinManager.GetSolidColorBrush(UccSkinManager.GetColor(UccColors.CAMERASELECTIONBORDER))))
							{
								graphicsRegular.DrawPath(pen, gp);
								graphicsMouseOver.DrawPath(pen, gp);
							}
						}
					}
				}

				// The snapshot is the background and the overlays swap on hover; Tag carries the
				// device back to the click handler.
				PictBoxButton pb = new PictBoxButton
				{
					BackgroundImage = bmBase,
					BackgroundImageLayout = ImageLayout.Zoom,
					Width = targetBitmapSize.Width,
					Height = targetBitmapSize.Height,
					RegularImage = bmRegular,
					MouseOverImage = bmMouseOver,
					Tag = uccSipVideoDevice,
					Margin = new Padding(0, 0, 5, 5)
				};
				pb.Click += PictBoxButton_Click;
				flowLayoutPanelScreens.Controls.Add(pb);
				++monitorNumber;
			}
			catch (Exception)
			{
			}
			finally
			{
				if (hdc != IntPtr.Zero)
				{
					try
					{
						InteropUtils.DeleteDC(hdc);
					}
					catch (Exception)
					{
					}
				}
				hdc = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Buttons are collected first and the collection is cleared before disposing, because
		/// controls cannot be removed or disposed while the collection is being enumerated. Only
		/// direct PictBoxButton children are matched. A failure on one button is swallowed so the
		/// rest are still disposed.
		/// </summary>
		private void FormSelectMonitor_FormClosing(object sender, FormClosingEventArgs e)
		{
			List<PictBoxButton> disposeList = new List<PictBoxButton>();
			foreach (object ctrl in flowLayoutPanelScreens.Controls)
			{
				PictBoxButton c = ctrl as PictBoxButton;
				if (c != null)
				{
					disposeList.Add(c);
				}
			}
			flowLayoutPanelScreens.Controls.Clear();
			foreach (PictBoxButton pb in disposeList)
			{
				try
				{
					pb.Click -= PictBoxButton_Click;
					pb.BackgroundImage.Dispose();
					pb.RegularImage.Dispose();
					pb.MouseOverImage.Dispose();
					pb.Tag = null;
					pb.Dispose();
				}
				catch (Exception)
				{
				}
			}
		}
	
		/// <summary>
		/// Builds a camera button: a rendered camera icon on a canvas twice its width, with the
		/// number drawn at the right. The button and a name label are stacked in a panel.
		/// Exceptions drop this device and leave the counter unchanged.
		/// </summary>
		private void AddCameraSelectionButton(UccSipVideoDevice uccSipVideoDevice, ref int monitorNumber)
		{
			try
			{
				Bitmap bmBase = UccSkinManager.RenderSvg("Screensharing", "icon_cameraselection.svg", UccSkinManager.UpScaleSize(170, 170, true), false);
				Size originalScreenSize = new Size(bmBase.Width, bmBase.Height);
				int targetBitmapHeight = bmBase.Height;
				// Doubling the width leaves room right of the centred icon for the number.
				int targetBitmapWidth = bmBase.Width * 2;
				Size targetBitmapSize = new Size(targetBitmapWidth, targetBitmapHeight);

				Bitmap bmRegular = new Bitmap(targetBitmapSize.Width, targetBitmapSize.Height);
				Bitmap bmMouseOver = new Bitmap(targetBitmapSize.Width, targetBitmapSize.Height);
				string monitorNumberString = monitorNumber.ToString();
				using (Font font = new Font(m_overlayFormat.Font, targetBitmapSize.Height * 0.8f, m_overlayFormat.Style, GraphicsUnit.Pixel))
				{
					using (Graphics graphicsRegular = Graphics.FromImage(bmRegular))
					{
						using (Graphics graphicsMouseOver = Graphics.FromImage(bmMouseOver))
						{
							graphicsRegular.InterpolationMode = InterpolationMode.High;
							graphicsRegular.SmoothingMode = SmoothingMode.HighQuality;
							graphicsRegular.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
							graphicsRegular.CompositingQuality = CompositingQuality.HighQuality;
							graphicsMouseOver.InterpolationMode = InterpolationMode.High;
							graphicsMouseOver.SmoothingMode = SmoothingMode.HighQuality;
							graphicsMouseOver.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
							graphicsMouseOver.CompositingQuality = CompositingQuality.HighQuality;
							SizeF textSize = graphicsRegular.MeasureString(monitorNumberString, font);
							// Right-aligns the number 10 pixels from the right edge, vertically
							// centred.
							PointF p = new PointF(targetBitmapSize.Width - textSize.Width - 10, (targetBitmapSize.Height - textSize.Height) / 2);
							GraphicsPath gp = new GraphicsPath();
							gp.AddString(monitorNumberString, font.FontFamily, (int)font.Style, font.Size, p, new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near });
							graphicsRegular.DrawString(monitorNumberString, font, UccSkinManager.GetSolidColorBrush(UccSkinManager.GetColor(UccColors.NETWORKCONNECTICONCONNECTING)), p);
							graphicsMouseOver.DrawString(monitorNumberString, font, UccSkinManager.GetSolidColorBrush(UccSkinManager.GetColor(UccColors.CAMERASELECTIONMOUSEOVER)), p);
							using (Pen pen = new Pen(UccSkinManager.GetSolidColorBrush(UccSkinManager.GetColor(UccColors.CAMERASELECTIONBORDER))))
							{
								graphicsRegular.DrawPath(pen, gp);
								graphicsMouseOver.DrawPath(pen, gp);
							}
						}
					}
				}

				PictBoxButton pb = new PictBoxButton
				{
					BackgroundImage = bmBase,
					BackgroundImageLayout = ImageLayout.Center,
					Width = targetBitmapSize.Width,
					Height = targetBitmapSize.Height,
					RegularImage = bmRegular,
					MouseOverImage = bmMouseOver,
					Tag = uccSipVideoDevice,
					Location = new Point(0, 0),
					Margin = new Padding(0, 0, 5, 5)
				};
				pb.Click += PictBoxButton_Click;
				// The label takes the Cancel button's height so the row matches the dialog's
				// button size.
				LabelControl lc = new LabelControl
				{
					Height = simpleButtonCancel.Height,
					Text = uccSipVideoDevice.Name
				};

				// The panel is sized to hold the button with the label directly underneath.
				Panel panel = new Panel
				{
					Height = pb.Height + lc.Height,
					Width = Math.Max(pb.Width, lc.Width)
				};
				panel.Controls.Add(pb);
				panel.Controls.Add(lc);
				flowLayoutPanelScreens.Controls.Add(panel);

				// The label is positioned after being added, centred under the button.
				lc.Location = new Point((panel.Width - lc.Width) / 2, pb.Height);
				++monitorNumber;
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Ignores senders without a device in Tag; otherwise records the device and sets
		/// DialogResult, which closes a modal dialog with OK.
		/// </summary>
		private void PictBoxButton_Click(object sender, EventArgs e)
		{
			UccSipVideoDevice vd = (sender as Control)?.Tag as UccSipVideoDevice;
			if (vd == null)
			{
				return;
			}
			SelectedSipVideoDevice = vd;
			DialogResult = DialogResult.OK;
		}
	}
}
