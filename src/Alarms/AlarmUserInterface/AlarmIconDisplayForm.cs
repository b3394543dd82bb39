/*
 * Shows the icons of triggered alarms one at a time, blinking through them as an outside caller
 * invokes DoTick. DoAlarmStateChange adds a resized bitmap keyed by alarm id when an alarm
 * triggers. It removes and disposes that bitmap when the alarm is acknowledged. Icons that fail to
 * load fall back to one shared default bitmap. Adding, removing, counting and snapshotting the
 * icon dictionary take _lock.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.UI;
using Torrimex.Obdatra.Alarm.Common;

namespace Torrimex.Obdatra.AlarmUserInterface
{
	public class AlarmIconDisplayForm : UserControl
	{
		private System.ComponentModel.Container components;
		private System.Collections.Specialized.HybridDictionary _icons = new System.Collections.Specialized.HybridDictionary();
		private readonly object _lock = new object();
		private Bitmap _defaultIcon;
		private int _tickCounter;
		private int _currentIconIndex;
		private string _iconPathBase;
		private Theme _currentTheme;

		public Theme CurrentTheme
		{
			get
			{
				return _currentTheme;
			}

			set
			{
				_currentTheme = value;

				RefreshTheme();
			}
		}
		
		/// <summary>
		/// If there are 1 or more alarm icons active then HasAlarms will return true
		/// </summary>
		public bool HasAlarms
		{
			get
			{
				bool result;

				lock (this._lock)
				{
					result = this._icons.Count > 0;
				}
				
				return result;
			}
		}

		public AlarmIconDisplayForm()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Setup the custom painting styles for this control
			SetStyle(ControlStyles.UserPaint
				| ControlStyles.SupportsTransparentBackColor
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.DoubleBuffer, true);

			// the base path for the image resources
			_iconPathBase = AppSettingsHelper.ImageResourceBasePath;

			this._defaultIcon = new Bitmap(Torrimex.Obdatra.Common.ImageLoader.IL.GetBitmap(_iconPathBase + AlarmUserInterfaceConstants.IMAGE_PATH_BASE + "UnknownAlarm" + AlarmUserInterfaceConstants.IMAGE_FILE_EXTENSION), this.Size);
		}

		private string GetIconId(string alarmID)
		{
			// If the dynamic list has a key for this alarm, that key names the image file;
			// otherwise the alarm id itself is used.
			string iconId = AlarmDynamicList.GetDynamicKey(alarmID);
			
			if(!string.IsNullOrEmpty(iconId))
			{
				return iconId; 
			}

			return alarmID;
		}

		public void DoAlarmStateChange(string alarmID, State state)
		{
			if (state == State.Triggered)
			{
				// A repeated Triggered state for an alarm already shown is ignored, so each alarm
				// id holds at most one icon.
				if (!this._icons.Contains(alarmID))
				{
					string iconId = GetIconId(alarmID);

					Bitmap alarmIcon = null;

					try
					{
						// The loaded bitmap is copied at the control's current size and the loaded
						// original is then disposed; any load failure leaves alarmIcon null.
						using (Bitmap loadedIcon = Torrimex.Obdatra.Common.ImageLoader.IL.GetBitmap(_iconPathBase + AlarmUserInterfaceConstants.IMAGE_PATH_BASE + iconId + AlarmUserInterfaceConstants.IMAGE_FILE_EXTENSION))
						{
							alarmIcon = new Bitmap(loadedIcon, this.Size);
						}
					}
					catch
					{
					}
					finally
					{
						if (alarmIcon == null)
						{
							// The default icon is shared by every alarm whose image failed to
							// load, so removal and disposal skip it.
							alarmIcon = this._defaultIcon;
						}
					}
					
					this.AddIcon(alarmID, alarmIcon);


				}
			}
			else if(state == State.Acknowledged && this._icons.Contains(alarmID))
			{
				this.RemoveIcon(alarmID);

			}
			
		}

		public void DoTick()
		{
			this._tickCounter = this._tickCounter + 1;

			// Ticks run in a three-tick cycle: tick 1 shows the current icon, tick 2 changes
			// nothing, and tick 3 hides it and advances the index. For example, with two icons,
			// ticks 1–3 show and then hide icon 0, ticks 4–6 do the same for icon 1, and the index
			// 2 then wraps to 0.
			switch (this._tickCounter)
			{
				case 1:
				{
					int iconsCount = 0;

					// The entries are copied under the lock, so the drawing below works on a
					// snapshot while alarms may be added or removed.
					System.Collections.DictionaryEntry[] entries;

					lock (this._lock)
					{
						iconsCount = this._icons.Count;

						entries = new System.Collections.DictionaryEntry[this._icons.Count];
						this._icons.CopyTo(entries, 0);
					}

					// Removals can shrink the list below the saved index, so the index wraps back
					// to the first icon.
					if (_currentIconIndex >= iconsCount)
					{
						_currentIconIndex = 0;
					}

					if (iconsCount > 0)
					{
                        this.BringToFront();

                        this.BackgroundImage = (Image)entries[_currentIconIndex].Value;
                        
                        this.Show();

					}

                    

					break;
				}

				case 3:
				{
					this.Hide();

					_currentIconIndex = _currentIconIndex + 1;
					this._tickCounter = 0;
					break;
				}
			}

		}

		private void RefreshTheme()
		{
            if(_currentTheme == null) return;

			this.SuspendLayout();

			// Only the control's size changes; icons already stored keep the size they had when
			// they were created.
			this.Size = _currentTheme.GetSize(ThemeSize.AlarmIcons);

			this.ResumeLayout();
		}

		private void AddIcon(string alarmID, Bitmap alarmIcon)
		{
			lock (this._lock)
			{
				this._icons.Add(alarmID, alarmIcon);
			}

		}

		private void RemoveIcon(string alarmID)
		{
			lock (this._lock)
			{
				Bitmap alarmIcon = (Bitmap)this._icons[alarmID];
				this._icons.Remove(alarmID);
				if (alarmIcon != this._defaultIcon)
				{
					// The background is cleared before the bitmap is disposed, so painting does
					// not draw a disposed image.
					if (this.BackgroundImage == alarmIcon)
					{
						this.BackgroundImage = null;
					}
					alarmIcon.Dispose();
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				foreach (Bitmap alarmIcon in this._icons.Values)
				{
					if (alarmIcon != this._defaultIcon)
					{
						alarmIcon.Dispose();
					}
				}
				// The shared default icon, skipped in the loop above, is disposed here once.
				this._defaultIcon.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(48, 32);
			this.Name = "AlarmIconDisplayForm";
            
			this.Text = "AlarmIconDisplayForm";
		}
		#endregion

    }
}
