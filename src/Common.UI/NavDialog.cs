using System;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.UI;

namespace Torrimex.Obdatra.Common.UI
{
	public enum FocusRequest
	{
		Up
	}

	public interface IFocusManager
	{
		void GoFocus(FocusRequest request);
	}

	public interface IFocusManagerProvider
	{
		IFocusManager GetFocusManager();
	}

	/// <summary>
	/// The host's pane in which dialogs open, one over the other.
	/// </summary>
	public interface IDialogManager
	{
		/// <summary>Makes the dialog known under its Key and sets its DialogManager.</summary>
		void RegisterDialog(NavDialog dialog);

		/// <summary>Opens the registered dialog over the open ones.</summary>
		void OpenDialog(string key);

		/// <summary>Closes the top dialog.</summary>
		void CloseDialog();

		/// <summary>Closes the dialogs opened over the dialog of that key, disposing them when dispose is true.</summary>
		void CloseSubdialogs(string key, bool dispose);

		/// <summary>Selects the soft-key panel that the dialog opened next shows.</summary>
		void SetDialogMenuPanel(string panelName);
	}

	/// <summary>
	/// A dialog: its title on top, its soft-key menu on the right, its content in _backPanel.
	/// </summary>
	public class NavDialog : UserControl
	{
		protected Theme _currentTheme;
		protected Panel _backPanel = new Panel();
		protected Rectangle _availableRegion;

		private readonly Label _title = new Label();
		private SoftKeyMenu _dialogMenu;

		public NavDialog(string key)
		{
			Key = key;
			BackColor = Color.Black;
			_title.Dock = DockStyle.Top;
			_title.Height = 32;
			_title.ForeColor = Color.White;
			_title.TextAlign = ContentAlignment.MiddleCenter;
			Controls.Add(_backPanel);
			Controls.Add(_title);
		}

		public string Key { get; private set; }

		public string DialogTitle
		{
			get { return _title.Text; }
			set { _title.Text = value; }
		}

		public SoftKeyMenu DialogMenu
		{
			get { return _dialogMenu; }
			set
			{
				if (_dialogMenu != null)
				{
					Controls.Remove(_dialogMenu);
				}
				_dialogMenu = value;
				Controls.Add(value);
				LayoutDialog();
			}
		}

		public Theme CurrentTheme
		{
			get { return _currentTheme; }
			set
			{
				_currentTheme = value;
				RefreshTheme();
			}
		}

		/// <summary>
		/// The dialog manager it was registered with.
		/// </summary>
		public IDialogManager DialogManager { get; set; }

		public IFocusManagerProvider FocusManagerProvider { get; set; }

		protected virtual void RefreshTheme()
		{
			if (_currentTheme != null)
			{
				_dialogMenu.Size = _currentTheme.GetSize(ThemeSize.Button);
				Size = _currentTheme.GetSize(ThemeSize.Dialog);
				LayoutDialog();
			}
		}

		/// <summary>
		/// The cross key closes the dialog.
		/// </summary>
		public virtual void HandleCrossKey()
		{
			DialogManager.CloseDialog();
		}

		protected override void OnResize(EventArgs e)
		{
			LayoutDialog();
			base.OnResize(e);
		}

		private void LayoutDialog()
		{
			int menuWidth = _dialogMenu == null ? 0 : _dialogMenu.Width;
			if (_dialogMenu != null)
			{
				_dialogMenu.Location = new Point(Width - menuWidth, _title.Height);
			}
			_backPanel.SetBounds(0, _title.Height, Width - menuWidth, Height - _title.Height);
			_availableRegion = new Rectangle(Point.Empty, _backPanel.Size);
		}
	}

	/// <summary>
	/// A text editing dialog.
	/// </summary>
	public class NavTextboxEditDialog : Form
	{
	}
}
