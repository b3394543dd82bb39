/*
 * A soft-key button that paints its own face and carries a table of named handlers instead of
 * ordinary events. SoftKeyMenu reads Kind and Children to decide what a click does, and calls
 * Raise with an event name such as "Changed" or "Clicked"; MenuController fills Handlers under
 * those names. The properties that change the face call Invalidate, so the next paint shows the
 * new text or choice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.UI;

namespace Torrimex.Obdatra.Common.UI
{
	public enum ButtonType
	{
		Repeat
	}

	public enum ButtonState
	{
		Valid,
		Unavailable
	}

	/// <summary>
	/// A choice of a menu button: its text and the DomainData that its MultiChanged handler gets.
	/// </summary>
	public class ButtonTemplate
	{
		public ButtonTemplate(string text, string domainData)
		{
			Text = text;
			DomainData = domainData;
		}

		public string Text { get; private set; }

		public string DomainData { get; private set; }
	}

	public class MultiChangedEventArgs : EventArgs
	{
		public MultiChangedEventArgs(ButtonTemplate eventTemplate)
		{
			EventTemplate = eventTemplate;
		}

		public ButtonTemplate EventTemplate { get; private set; }
	}

	public class ValueChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Stamped with the local time when the arguments are created, which SoftKeyMenu does on
		/// each slider move.
		/// </summary>
		public DateTime TimeStamp { get; } = DateTime.Now;
	}

	/// <summary>A choice was made on the button.</summary>
	public delegate void MultiChangedEventHandler(object sender, MultiChangedEventArgs e);

	/// <summary>The button was opened.</summary>
	public delegate void MultiClickedEventHandler(object sender, EventArgs e);

	/// <summary>The slider of the button moved.</summary>
	public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

	/// <summary>
	/// Picked from the third field of a menu definition; SoftKeyMenu's click handling branches on
	/// it.
	/// </summary>
	internal enum ButtonKind
	{
		Plain,
		Toggle,
		Choice,
		Stepper,
		Slider
	}

	/// <summary>
	/// A soft key: its text, a second line (the current choice or AdditionalButtonText), and the handlers its menu binds.
	/// </summary>
	public class MultiButton : Button
	{
		/// <summary>
		/// Keyed by event name; each value may be a combined delegate of several handlers, which
		/// all run in binding order.
		/// </summary>
		internal readonly Dictionary<string, Delegate> Handlers = new Dictionary<string, Delegate>();
		internal ButtonKind Kind;
		/// <summary>
		/// The choices of a Toggle or Choice button; stays null for the other kinds.
		/// </summary>
		internal ButtonTemplate[] Children;

		private string _additionalButtonText = string.Empty;
		private int _currentSelectedChildIndex;
		private Theme _currentTheme;

		public Theme CurrentTheme
		{
			get { return _currentTheme; }
			set
			{
				_currentTheme = value;
				Invalidate();
			}
		}

		public ButtonType Type { get; set; }

		public Color ButtonTextEnabledColor { get; set; } = Color.Black;

		public bool IsDirectOK { get; set; }

		public bool IsReturn { get; set; }

		public string KeyNormalBackgroundImage { get; set; }

		public string KeyMouseDownBackgroundImage { get; set; }

		public string KeyMouseHoverBackgroundImage { get; set; }

		public string KeyInactiveBackgroundImage { get; set; }

		public string KeyTextColorEnabled { get; set; }

		public string KeyTextColorDisabled { get; set; }

		public string KeyFontMain { get; set; }

		public ButtonState State
		{
			get { return Enabled ? ButtonState.Valid : ButtonState.Unavailable; }
			// Unavailable disables the button, which also greys its face in OnPaint.
			set { Enabled = value == ButtonState.Valid; }
		}

		public string AdditionalButtonText
		{
			get { return _additionalButtonText; }
			set
			{
				// Null becomes empty so that OnPaint can test the second line's length.
				_additionalButtonText = value ?? string.Empty;
				Invalidate();
			}
		}

		public int CurrentSelectedChildIndex
		{
			get { return _currentSelectedChildIndex; }
			set
			{
				_currentSelectedChildIndex = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The value that the open up/down stepper shows.
		/// </summary>
		public string UpDownValue { get; set; }

		/// <summary>
		/// The value of the slider.
		/// </summary>
		public float SliderValue { get; set; }

		internal void Raise(string eventName, EventArgs e)
		{
			Delegate handler;
			if (Handlers.TryGetValue(eventName, out handler))
			{
				// A name with no handler does nothing; each bound handler must take arguments
				// matching (this, e), since DynamicInvoke checks them only at run time.
				handler.DynamicInvoke(this, e);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(Enabled ? BackColor : Color.DimGray);
			// The theme image is skipped when no theme is set or it has no image for the key.
			Image image = _currentTheme == null ? null : _currentTheme.GetImage(Enabled ? KeyNormalBackgroundImage : KeyInactiveBackgroundImage);
			if (image != null)
			{
				e.Graphics.DrawImage(image, ClientRectangle);
			}
			// The second line is the selected child's text when Children exists and the index is
			// within it, otherwise AdditionalButtonText; children On, Off, -- with index 1 give
			// "Off".
			string second = Children != null && _currentSelectedChildIndex < Children.Length ? Children[_currentSelectedChildIndex].Text : _additionalButtonText;
			// With an empty second line only Text is drawn, centred; otherwise the two lines are
			// joined by a newline.
			TextRenderer.DrawText(e.Graphics, second.Length == 0 ? Text : Text + Environment.NewLine + second, Font, ClientRectangle,
				Enabled ? ButtonTextEnabledColor : Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
			ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Gray, ButtonBorderStyle.Solid);
		}
	}
}
