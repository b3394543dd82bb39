using System;
using System.Windows.Forms;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.HardwareServiceInterface;

namespace Torrimex.Obdatra.AlarmUserInterface
{
	// General Description
	//	- AlarmBeeper encapsulates beeping functionality
	//	- it has a SoundOn and SoundOff event which is fired when the sound is turned ON and OFF.
	//	- For continuous alarms, the beeping will repeat continuously until this object's <see cref="StopContinuousAudibleAlarm"/>is called.
	//	- For non-continuous alarms, the beeping will last as long as the <see cref="NonContinuousAlarmDuration"/>

	public class AlarmBeeper : IDisposable
	{

		public delegate void BeeperOn(object sender, EventArgs e);
		public delegate void BeeperOff(object sender, EventArgs e);
		public event BeeperOn SoundOn;
        public event BeeperOff SoundOff;

		private Timer _NonContinuousAlarmTimer;
        private ushort _NonContinuousAlarmFrequency;
        private byte _NonContinuousAlarmDuration;
        private ushort _ContinuousAlarmFrequency; 
		/// <summary>
		/// A public delegate field, not an event. It is raised only when the flag actually changes
		/// value.
		/// </summary>
		public EventHandler ContinuousAudibleAlarmOnChanged;
		private bool _ContinuousAudibleAlarmOn;
		

		public AlarmBeeper(ushort nonContinuousAlarmFrequency, byte nonContinuousAlarmDuration, ushort continuousAlarmFrequency)
		{
			this._NonContinuousAlarmFrequency = nonContinuousAlarmFrequency;
			this._NonContinuousAlarmDuration = nonContinuousAlarmDuration;
			this._ContinuousAlarmFrequency = continuousAlarmFrequency;

			_NonContinuousAlarmTimer = new Timer();
			_NonContinuousAlarmTimer.Tick += new EventHandler(this._NonContinuousAlarmTimer_Tick);
		}

		
		/// <summary>
		/// One-shot timer: it stops itself on the first tick. The external alarm and SoundOff are
		/// only stopped when no continuous alarm is running, so a short beep never silences a
		/// continuous one.
		/// </summary>
		private void _NonContinuousAlarmTimer_Tick(object sender, EventArgs e)
		{
			_NonContinuousAlarmTimer.Stop();

			if (!ContinuousAudibleAlarmOn)
			{
                StopExternalAlarm();
				if (this.SoundOff != null)
				{
					this.SoundOff(this, EventArgs.Empty);
				}
			}
		}
		
		public ushort NonContinuousAlarmFrequency
		{
			get { return _NonContinuousAlarmFrequency; }
		}

        public byte NonContinuousAlarmDuration
		{
			get { return _NonContinuousAlarmDuration; }
		}

        public ushort ContinuousAlarmFrequency
		{
			get { return _ContinuousAlarmFrequency; }
		}
		
		public bool ContinuousAudibleAlarmOn
		{
			get
			{
				return _ContinuousAudibleAlarmOn;
			}

			private set
			{
				if (_ContinuousAudibleAlarmOn != value)
				{
					_ContinuousAudibleAlarmOn = value;
					if (ContinuousAudibleAlarmOnChanged != null)
					{
						ContinuousAudibleAlarmOnChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		
		public void StartContinuousAudibleAlarm()
		{
			// The flag is set first, so the change handler runs before the hardware is touched.
			this.ContinuousAudibleAlarmOn = true;
			// 255 is the largest byte value. It is passed as the duration for continuous beeping.
			this.StartBeeper(255, this._ContinuousAlarmFrequency);
			this.StartExternalAlarm();
		}
        
        public void StartExternalAlarm()
        {
            // When audible alarms are disabled, no hardware call is made, but SoundOn and SoundOff
            // are still raised.
            if (AppSettingsHelper.DisableAudibleAlarms)
            {
				return;
			}
			
			// The lock serialises CIP controller calls made by this beeper. A missing controller
			// is a no-op, and any hardware exception is swallowed, never reaching the caller.
			lock (this)
			{
				try
				{
					CipProxy cip = HardwareServiceHelper.CipController;
			
					if (cip == null)
					{
						return;
					}

					cip.ActivateExternalAlarm();
				}
				catch
				{
				}
			}
        }
            
        public void StopExternalAlarm()
        {
            if (AppSettingsHelper.DisableAudibleAlarms)
            {
				return;
			}
			
			lock (this)
			{
				try
				{
					CipProxy cip = HardwareServiceHelper.CipController;

					if (cip == null)
					{
						return;
					}

					cip.ResetExternalAlarm();

					// Because if a continuous alarm, the alarm is starting and then stopping,
					// so need to restart it.
					if (ContinuousAudibleAlarmOn)
					{
						cip.ActivateExternalAlarm();
					}
				}
				catch
				{
				}
			}
        }
		
		public void StartNonContinuousExternalAlarm()
		{
			// Stop, since we have to use it for the nonContinuous

			if (this.ContinuousAudibleAlarmOn)
			{
				this.StopExternalAlarm();
			}

			this.StartExternalAlarm();

			this._NonContinuousAlarmTimer.Interval = 1000; //Beep for 1 sec for external alarm
			this._NonContinuousAlarmTimer.Start();
		}

		
		public void StopContinuousAudibleAlarm()
		{
			if (this.ContinuousAudibleAlarmOn)
			{
				// The flag must be cleared before StopExternalAlarm. Otherwise that call would
				// re-activate the external alarm.
				this.ContinuousAudibleAlarmOn = false;
				this.StopBeeper();
                this.StopExternalAlarm();
			}
		}

		public void StartNonContinuousAlarm()
		{
			//Stop beeper so new beep will take effect
			StopBeeper();
			
			this.StartBeeper(this._NonContinuousAlarmDuration, this._NonContinuousAlarmFrequency);

            this.StartNonContinuousExternalAlarm();

			// With a continuous alarm active, the beeper is set back to the continuous tone right
			// after the short beep is sent. SoundOn fires a second time.
			if (this.ContinuousAudibleAlarmOn)
			{
				//Switch back to continuous alarm
				StartBeeper(255, this._ContinuousAlarmFrequency);
			}
		}
		
		
		// Called when alarm is on
		private void StartBeeper(byte duration, ushort frequency)
		{
			this.SetBeeper(duration, frequency);
            
            if (SoundOn != null)
            {
                this.SoundOn(this, EventArgs.Empty);
            }
		}
        
		// Called when alarm is off
		private void StopBeeper()
		{
			// Duration 0 and frequency 0 is how the beeper is silenced.
			this.SetBeeper(0, 0);
			if (this.SoundOff != null)
			{
				this.SoundOff(this, EventArgs.Empty);
			}
		}

	
		private void SetBeeper(byte duration, ushort frequency)
		{
            if (AppSettingsHelper.DisableAudibleAlarms)
            {
				return;
			}

			lock (this)
			{
				try
				{
					CipProxy cip = HardwareServiceHelper.CipController;

					if (cip == null)
					{
						return;
					}

					cip.SetBeeper(duration, frequency);
				}
				catch
				{
				}
			}
			
		}

		#region IDisposable Members

		public void Dispose()
		{
			// The flag is cleared first so StopExternalAlarm does not re-activate the alarm. A
			// second Dispose call skips the timer block because the field is null.
			this.ContinuousAudibleAlarmOn = false;
			this.StopBeeper();
			this.StopExternalAlarm();

			if (_NonContinuousAlarmTimer != null)
			{
				_NonContinuousAlarmTimer.Tick -= this._NonContinuousAlarmTimer_Tick;
				_NonContinuousAlarmTimer.Stop();
				_NonContinuousAlarmTimer.Dispose();
				_NonContinuousAlarmTimer = null;

			}
		}

		#endregion
	}
}
