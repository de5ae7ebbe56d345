using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using UccAPI;

namespace UcClient
{
	/// <summary>
	/// What a drop does; the cursor shown while dragging is the one added for the effect.
	/// </summary>
	public enum UccDragDropEffect
	{
		DragDropNone,
		DragDropPlaceCall,
		DragDropTransfer,
		DragDropConsultation,
		DragDropConference,
		DragDropChat,
		DragDropGroupchat
	}

	/// <summary>
	/// Where a drag started.
	/// </summary>
	public enum UccDragDropSource
	{
		DragDropSourceNone,
		DragDropSourceBusyLampField,
		DragDropSourceCall
	}

	/// <summary>
	/// What is dragged: a busy lamp field (its numbers, chat address, group) or a call.
	/// </summary>
	public class UccDragDropData
	{
		public UccDragDropData(UccDragDropSource dragDropSource, Control sourceControl)
		{
			DragDropSource = dragDropSource;
			SourceControl = sourceControl;
		}

		public UccDragDropSource DragDropSource { get; }

		/// <summary>The control the drag started on; it takes no drop of its own data.</summary>
		public Control SourceControl { get; }

		public string PhoneNumber { get; set; }
		public string FunctionKeyId { get; set; }
		public string JabberId { get; set; }
		public bool IsSelfBlf { get; set; }
		public bool IsGroupBlf { get; set; }
		public string GroupName { get; set; }
		public string UciCallId { get; set; }
		public UccCallState CallStateSource { get; set; }
	}

	/// <summary>
	/// A user control that starts drags and takes drops of UccDragDropData through WinForms'
	/// DoDragDrop. A subclass says where a drag may start (CanStartDragDropHere), what it drags
	/// (OnInitDragDropData), whether and how a drop is taken (CanDropHere) and what the drop does
	/// (DropHere). A drop this control refuses goes to the nearest enclosing UccDragDropControl.
	/// </summary>
	public class UccDragDropControl : DevExpress.XtraEditors.XtraUserControl
	{
		static readonly Dictionary<UccDragDropEffect, Cursor> m_cursors = new Dictionary<UccDragDropEffect, Cursor>();
		static UccDragDropEffect m_currentEffect = UccDragDropEffect.DragDropNone;

		bool m_includeChildControls;
		Point m_mouseDownPoint = Point.Empty;

		static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The cursor shown while a drag over a control offers the effect; the image's hot spot
		/// is the point that aims.
		/// </summary>
		public static void AddDragDropCursor(UccDragDropEffect effect, Bitmap image, Point hotSpot)
		{
			if (image == null)
			{
				return;
			}

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					WriteCursorFile(stream, image, hotSpot);
					stream.Position = 0;
					m_cursors[effect] = new Cursor(stream);
				}
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("Cursor for " + effect, ex);
			}
		}

		/// <summary>
		/// A .cur file of one 32-bit image: icon directory with the hot spot, bitmap header,
		/// rows bottom up, and an AND mask that hides nothing (the alpha channel does).
		/// </summary>
		static void WriteCursorFile(Stream stream, Bitmap image, Point hotSpot)
		{
			int width = Math.Min(image.Width, 256);
			int height = Math.Min(image.Height, 256);
			int maskStride = ((width + 31) / 32) * 4;
			int imageSize = 40 + width * height * 4 + maskStride * height;

			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write((short)0);
			writer.Write((short)2);
			writer.Write((short)1);
			writer.Write((byte)(width == 256 ? 0 : width));
			writer.Write((byte)(height == 256 ? 0 : height));
			writer.Write((byte)0);
			writer.Write((byte)0);
			writer.Write((short)hotSpot.X);
			writer.Write((short)hotSpot.Y);
			writer.Write(imageSize);
			writer.Write(22);

			writer.Write(40);
			writer.Write(width);
			writer.Write(height * 2);
			writer.Write((short)1);
			writer.Write((short)32);
			writer.Write(0);
			writer.Write(width * height * 4 + maskStride * height);
			writer.Write(0);
			writer.Write(0);
			writer.Write(0);
			writer.Write(0);

			for (int y = height - 1; y >= 0; y--)
			{
				for (int x = 0; x < width; x++)
				{
					writer.Write(image.GetPixel(x, y).ToArgb());
				}
			}
			writer.Write(new byte[maskStride * height]);
			writer.Flush();
		}

		/// <summary>
		/// Starts taking drags and drops. With includeChildControls the child controls (also those
		/// added later) pass their mouse and drag events on to this control.
		/// </summary>
		protected void InitializeDragDrop(bool includeChildControls)
		{
			m_includeChildControls = includeChildControls;
			AllowDrop = true;
			HookControl(this, true);
		}

		protected void UnInitializeDragDrop(bool includeChildControls)
		{
			m_includeChildControls = includeChildControls;
			AllowDrop = false;
			HookControl(this, false);
		}

		void HookControl(Control control, bool hook)
		{
			if (control != this)
			{
				if (control is UccDragDropControl)
				{
					// It handles its own drags and hands refused drops up to here.
					return;
				}
				control.AllowDrop = hook;
			}

			control.MouseDown -= Control_MouseDown;
			control.MouseMove -= Control_MouseMove;
			control.DragOver -= Control_DragOver;
			control.DragEnter -= Control_DragOver;
			control.DragDrop -= Control_DragDrop;
			control.GiveFeedback -= Control_GiveFeedback;
			if (hook)
			{
				control.MouseDown += Control_MouseDown;
				control.MouseMove += Control_MouseMove;
				control.DragOver += Control_DragOver;
				control.DragEnter += Control_DragOver;
				control.DragDrop += Control_DragDrop;
				control.GiveFeedback += Control_GiveFeedback;
			}

			if (!m_includeChildControls)
			{
				return;
			}

			control.ControlAdded -= Control_ControlAdded;
			if (hook)
			{
				control.ControlAdded += Control_ControlAdded;
			}
			foreach (Control child in control.Controls)
			{
				HookControl(child, hook);
			}
		}

		void Control_ControlAdded(object sender, ControlEventArgs e)
		{
			HookControl(e.Control, true);
		}

		/// <summary>True where a drag may start, in client coordinates.</summary>
		protected virtual bool CanStartDragDropHere(Point mousePosClientCoordinates)
		{
			return false;
		}

		/// <summary>The data of a drag about to start; null starts none.</summary>
		protected virtual void OnInitDragDropData(out UccDragDropData uccDragDropData)
		{
			uccDragDropData = null;
		}

		/// <summary>True when the data may be dropped here; sets the effect of that drop.</summary>
		protected virtual bool CanDropHere(UccDragDropData uccDragDropData, Point mousePosClientCoordinates, ref UccDragDropEffect uccDragDropEffect)
		{
			return false;
		}

		protected virtual void DropHere(UccDragDropData dragDropData, Point mousePosClientCoordinates, UccDragDropEffect uccDragDropEffect)
		{
		}

		void Control_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			m_mouseDownPoint = PointToClient(((Control)sender).PointToScreen(e.Location));
		}

		void Control_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || m_mouseDownPoint.IsEmpty)
			{
				return;
			}

			Point pt = PointToClient(((Control)sender).PointToScreen(e.Location));
			Size dragSize = SystemInformation.DragSize;
			if (Math.Abs(pt.X - m_mouseDownPoint.X) < dragSize.Width && Math.Abs(pt.Y - m_mouseDownPoint.Y) < dragSize.Height)
			{
				return;
			}

			Point startPoint = m_mouseDownPoint;
			m_mouseDownPoint = Point.Empty;
			if (!CanStartDragDropHere(startPoint))
			{
				return;
			}

			OnInitDragDropData(out UccDragDropData data);
			if (data == null)
			{
				return;
			}

			try
			{
				DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
			finally
			{
				m_currentEffect = UccDragDropEffect.DragDropNone;
			}
		}

		/// <summary>This control or the nearest enclosing one that takes the drop at the screen point.</summary>
		UccDragDropControl FindDropTarget(UccDragDropData data, Point screenPoint, out UccDragDropEffect effect)
		{
			for (Control control = this; control != null; control = control.Parent)
			{
				UccDragDropControl target = control as UccDragDropControl;
				if (target == null || !target.AllowDrop || target == data.SourceControl)
				{
					continue;
				}

				effect = UccDragDropEffect.DragDropNone;
				if (target.CanDropHere(data, target.PointToClient(screenPoint), ref effect))
				{
					return target;
				}
			}

			effect = UccDragDropEffect.DragDropNone;
			return null;
		}

		/// <summary>True when files from the file manager may be dropped here.</summary>
		protected virtual bool CanDropFiles()
		{
			return false;
		}

		protected virtual void DropFiles(string[] filePaths)
		{
		}

		/// <summary>This control or the nearest enclosing one that takes dropped files.</summary>
		UccDragDropControl FindFileDropTarget()
		{
			for (Control control = this; control != null; control = control.Parent)
			{
				if (control is UccDragDropControl target && target.AllowDrop && target.CanDropFiles())
				{
					return target;
				}
			}
			return null;
		}

		void Control_DragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
			m_currentEffect = UccDragDropEffect.DragDropNone;

			UccDragDropData data = e.Data.GetData(typeof(UccDragDropData)) as UccDragDropData;
			if (data == null)
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop) && FindFileDropTarget() != null)
				{
					e.Effect = DragDropEffects.Copy & e.AllowedEffect;
				}
				return;
			}

			if (FindDropTarget(data, new Point(e.X, e.Y), out UccDragDropEffect effect) == null)
			{
				return;
			}

			m_currentEffect = effect;
			e.Effect = ToDragDropEffects(effect) & e.AllowedEffect;
		}

		void Control_DragDrop(object sender, DragEventArgs e)
		{
			UccDragDropData data = e.Data.GetData(typeof(UccDragDropData)) as UccDragDropData;
			if (data == null)
			{
				string[] filePaths = e.Data.GetData(DataFormats.FileDrop) as string[];
				if (filePaths != null)
				{
					FindFileDropTarget()?.DropFiles(filePaths);
				}
				return;
			}

			Point screenPoint = new Point(e.X, e.Y);
			UccDragDropControl target = FindDropTarget(data, screenPoint, out UccDragDropEffect effect);
			if (target == null)
			{
				return;
			}

			try
			{
				target.DropHere(data, target.PointToClient(screenPoint), effect);
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}

		void Control_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			if (!m_cursors.TryGetValue(m_currentEffect, out Cursor cursor))
			{
				return;
			}

			e.UseDefaultCursors = false;
			Cursor.Current = cursor;
		}

		static DragDropEffects ToDragDropEffects(UccDragDropEffect effect)
		{
			switch (effect)
			{
				case UccDragDropEffect.DragDropTransfer:
					return DragDropEffects.Move;
				case UccDragDropEffect.DragDropConsultation:
				case UccDragDropEffect.DragDropConference:
					return DragDropEffects.Link;
				case UccDragDropEffect.DragDropNone:
					return DragDropEffects.None;
				default:
					return DragDropEffects.Copy;
			}
		}
	}
}
