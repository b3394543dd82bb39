/*
 * Shows the active alarms in a borderless, always-on-top panel form and lets the user acknowledge
 * or switch off whichever alarm is on top. Alarm updates come in through DoAlarmStateChange, which
 * moves onto the form's UI thread. A Triggered state adds one AlarmLabel per alarm ID, and an
 * Acknowledged state removes and disposes the label for that ID. After every add or remove,
 * ResetHighestPriorityAlarmLabel picks the top label, brings it to the front and sets up the
 * switch-off button for it. The button and key handlers act on that label and raise events, and
 * the theme setter lays out the controls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;

using Torrimex.Obdatra.UI;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.SetupProperties;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.TraceLoggingFilters;


namespace Torrimex.Obdatra.AlarmUserInterface
{
    #region AlarmUIEventHandler

    /// <summary>
    /// Event data carrying the ID of the alarm that was acknowledged or switched off.
    /// </summary>
    public class AlarmUIEventArgs : EventArgs
    {
        private string _alarmID;

        public string AlarmID
        {
            get { return _alarmID; }
        }

        public AlarmUIEventArgs(string alarmID)
        {
            _alarmID = alarmID;
        }
    }

    public delegate void AlarmAcknowledgeEventHandler(object sender, AlarmUIEventArgs e);

    public delegate void AlarmSwitchOffEventHandler(object sender, AlarmUIEventArgs e);
    #endregion

    /// <summary>
    /// Represents the LogFilter, Which is used to display following set of data.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public enum AlarmLogFilter
    {
        /// <summary>
        /// Represents the All Data.
        /// </summary>
        All,
        /// <summary>
        /// Represents new Data.
        /// </summary>
        New
    }
    public class AlarmControlPanelForm : Form
    {
        #region Win32 function calls and declarations

        //used to ensure non client area gets redrawn during resize operations
        private const int SWP_DRAWFRAME = 0x0020;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOZORDER = 0x0004;

        #endregion

        private System.ComponentModel.Container components = null;
        private MultiButton btnAcknowledge;
        private MultiButton btnSwitchOffAlarm;

        /// <summary>
        /// top alarm Raised
        /// </summary>
        AlarmLabel _topAlarmLabel;

        /// <summary>
        /// Panel for message
        /// </summary>
        private Panel pnlMessageBackground;

        /// <summary>
        /// Label for Title
        /// </summary>
        private Label lblTitle;        

        /// <summary>
        /// event handler AlarmAcknowledge
        /// </summary>
        public event AlarmAcknowledgeEventHandler AlarmAcknowledged;

        /// <summary>
        /// event handler AlarmSwitchedOff
        /// </summary>
        public event AlarmSwitchOffEventHandler AlarmSwitchedOff;
        /// <summary>
        /// Raised with null event data once an acknowledgement leaves the panel with no labels.
        /// </summary>
        public event EventHandler AlarmsAllAcknowledged;

        /// <summary>
        /// For logging the all the message
        /// </summary>
        private static readonly TraceLogFilter TraceLogFilter = TraceLogFilters.Alarm;

        /// <summary>
        /// Theme of the Alarm UI
        /// </summary>
        private Theme _currentTheme = null;
        /// <summary>
        /// Setting the theme applies it at once through RefreshTheme; a null theme keeps the
        /// current layout.
        /// </summary>
        public Theme CurrentTheme
        {
            get { return _currentTheme; }
            set
            {
                _currentTheme = value;
                RefreshTheme();
            }
        }

        #region Public Properties

        public string FormTitleText
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        /// <summary>
        /// Writes a verbose trace listing each label's message and ID, then reports whether the
        /// panel holds any child controls.
        /// </summary>
        public bool HasAlarms
        {
            get 
            {
                StringBuilder outp = new StringBuilder();
                outp.Append("Checking num panel alarms:");
                string comma = "";
                foreach (Control ctrl in pnlMessageBackground.Controls) 
                {
                    AlarmLabel label = ctrl as AlarmLabel;
                    if (ctrl != null)
                    {
                        outp.AppendFormat("{0}{1}({2})", comma, label.AlarmMessage, label.AlarmID);
                    }
                    else
                    {
                        outp.AppendFormat("{0}Not a proper label", comma);
                    }
                    comma = ",";
                }

                TraceLogFilter.WriteLine(TraceLevel.Verbose, outp.ToString());
                    
                // Counts every child control in the panel, not only alarm labels.
                return pnlMessageBackground.Controls.Count > 0; 
            }
        }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public AlarmControlPanelForm()
        {
            InitializeComponent();

            // Double-buffered user painting so the form is redrawn in one pass, without flicker.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            //theme images
            btnAcknowledge.KeyNormalBackgroundImage = "RightMenuBtnDefaultActiveUp";
            btnAcknowledge.KeyMouseDownBackgroundImage = "RightMenuBtnDefaultActiveDown";
            btnAcknowledge.KeyMouseHoverBackgroundImage = "RightMenuBtnDefaultSelected";
            btnAcknowledge.KeyInactiveBackgroundImage = "RightMenuBtnDefaultInactive";
            btnAcknowledge.KeyTextColorEnabled = "BtnTextColorDefaultActive";
            btnAcknowledge.KeyTextColorDisabled = "BtnTextColorDefaultInactive";
            btnAcknowledge.KeyFontMain = "BtnTextFontMainDefault";

            btnSwitchOffAlarm.KeyNormalBackgroundImage = "RightMenuBtnDefaultActiveUp";
            btnSwitchOffAlarm.KeyMouseDownBackgroundImage = "RightMenuBtnDefaultActiveDown";
            btnSwitchOffAlarm.KeyMouseHoverBackgroundImage = "RightMenuBtnDefaultSelected";
            btnSwitchOffAlarm.KeyInactiveBackgroundImage = "RightMenuBtnDefaultInactive";
            btnSwitchOffAlarm.KeyTextColorEnabled = "BtnTextColorDefaultActive";
            btnSwitchOffAlarm.KeyTextColorDisabled = "BtnTextColorDefaultInactive";
            btnSwitchOffAlarm.KeyFontMain = "BtnTextFontMainDefault";

            // Keeps the alarm panel above other windows.
            TopMost = true;
        }

        /// <summary>
        /// Does nothing until a theme is set, so the layout from InitializeComponent stays in
        /// place.
        /// </summary>
        private void RefreshTheme()
        {
            if (_currentTheme == null)
            {
                return;
            }

            btnAcknowledge.CurrentTheme = _currentTheme;
            btnSwitchOffAlarm.CurrentTheme = _currentTheme;

            // Form Size.
            Size = _currentTheme.GetSize(ThemeSize.SmallForm);
            BackgroundImage = _currentTheme.GetImage("RightMenuBkg");

            btnAcknowledge.Size = _currentTheme.GetSize(ThemeSize.SmallButton);
            btnAcknowledge.Location = _currentTheme.GetLocation(ThemeLocation.SmallFormButton1);

            btnSwitchOffAlarm.Size = _currentTheme.GetSize(ThemeSize.SmallButton);
            btnSwitchOffAlarm.Location = _currentTheme.GetLocation(ThemeLocation.SmallFormButton2);

            // The message panel is as wide as one button and four buttons tall; with the
            // designer's 88x48 button this gives 88x192.
            pnlMessageBackground.Size = new Size(btnAcknowledge.Width, btnAcknowledge.Height * 4);

            pnlMessageBackground.Location = _currentTheme.GetLocation(ThemeLocation.SmallFormTabber);
        }

        /// <summary>
        /// Cleanup operation
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Builds the designer layout, which the theme later overrides. The switch-off button
        /// starts hidden and disabled until an alarm's settings allow it, and button and title
        /// texts pass through LT.Get.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnAcknowledge = new Torrimex.Obdatra.Common.UI.MultiButton();
            this.btnSwitchOffAlarm = new Torrimex.Obdatra.Common.UI.MultiButton();
            this.pnlMessageBackground = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.btnAcknowledge.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnAcknowledge.BackColor = System.Drawing.Color.White;
            btnAcknowledge.Type = Torrimex.Obdatra.Common.UI.ButtonType.Repeat;

            this.btnAcknowledge.ButtonTextEnabledColor = System.Drawing.Color.Black;
            this.btnAcknowledge.ForeColor = System.Drawing.Color.Black;
            this.btnAcknowledge.Location = new System.Drawing.Point(8, 406);
            this.btnAcknowledge.Name = "btnAcknowledge";
            this.btnAcknowledge.Size = new System.Drawing.Size(88, 48);
            
            this.btnAcknowledge.TabIndex = 0;
            this.btnAcknowledge.Text = LT.Get("Acknowledge");
            this.btnAcknowledge.Click += new System.EventHandler(btnAcknowledge_Click);
            btnAcknowledge.IsDirectOK = true;
            //
            // btnSwitchOffAlarm
            //
            this.btnSwitchOffAlarm.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnSwitchOffAlarm.BackColor = System.Drawing.Color.White;
            btnSwitchOffAlarm.Type = Torrimex.Obdatra.Common.UI.ButtonType.Repeat;

            this.btnSwitchOffAlarm.ButtonTextEnabledColor = System.Drawing.Color.Black;
            this.btnSwitchOffAlarm.ForeColor = System.Drawing.Color.Black;
            this.btnSwitchOffAlarm.Location = new System.Drawing.Point(8, 462);
            this.btnSwitchOffAlarm.Name = "btnSwitchOff";
            this.btnSwitchOffAlarm.Size = new System.Drawing.Size(88, 48);
            
            this.btnSwitchOffAlarm.TabIndex = 0;
            this.btnSwitchOffAlarm.Text = LT.Get("Set Alarm Off");
            this.btnSwitchOffAlarm.Click += new System.EventHandler(btnSwitchOffAlarm_Click);
            btnSwitchOffAlarm.CurrentTheme = _currentTheme;

            this.btnSwitchOffAlarm.Enabled = false;
            this.btnSwitchOffAlarm.Visible = false;
            btnSwitchOffAlarm.IsReturn = true;
            //
            // pnlMessageBackground
            //
            this.pnlMessageBackground.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pnlMessageBackground.BackColor = System.Drawing.Color.Black;
            this.pnlMessageBackground.DockPadding.Right = 4;
            this.pnlMessageBackground.DockPadding.Top = 4;
            this.pnlMessageBackground.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.pnlMessageBackground.Location = new System.Drawing.Point(8, 64);
            this.pnlMessageBackground.Name = "pnlMessageBackground";
            this.pnlMessageBackground.Size = new System.Drawing.Size(88, 320);
            this.pnlMessageBackground.TabIndex = 1;
            //
            // lblTitle
            //
            this.lblTitle.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblTitle.BackColor = System.Drawing.Color.Black;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(8, 8);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(88, 48);
            this.lblTitle.TabIndex = 2;
            this.lblTitle.Text = LT.Get("ALARM NOTIFICATION");
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(104, 523);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pnlMessageBackground);
            this.Controls.Add(this.btnAcknowledge);
            this.Controls.Add(this.btnSwitchOffAlarm);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "AlarmControlPanelForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "AlarmControlPanelForm";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Method for Alarm state change.
        /// </summary>
        private void CallDoAlarmStateChange(string alarmID, State state, AlarmLevel alarmLevel, string message, string[] alarmValues, string alarmUnits, AttributeSetting userSettable)
        {
            // Only Triggered and Acknowledged change the panel; any other state is ignored.
            if (state == State.Triggered)
            {
                // Check that an alarm label does not already exist with the same ID
                if (GetAlarmLabel(alarmID) == null)
                {
                    // Create a label to use
                    AlarmLabel alarmLabel = new AlarmLabel(alarmID, alarmLevel, userSettable, _currentTheme);

                    // Setup Alarm string
                    string layout = string.IsNullOrEmpty(alarmValues[0]) ? "{0}" : (alarmUnits == string.Empty ? "{0}{1}" : "{0} ({1})");
                    // The translated message is formatted with alarmValues, and each '|' becomes a
                    // line break. Units are then added: for message "Depth {0}", values ["12.5"]
                    // and units "m", the text is "Depth 12.5 (m)". Empty units give "Depth 12.5",
                    // and an empty first value leaves the message without units. alarmValues needs
                    // at least one element, since element 0 is read.
                    alarmLabel.AlarmMessage = string.Format(layout, string.Format(LT.Get(message), alarmValues).Replace("|", Environment.NewLine), alarmUnits);

                    // Every label fills the whole panel at the same spot, so labels stack and only
                    // the front one can be seen; this is why BringToFront and the top-label reset
                    // follow.
                    alarmLabel.Location = new Point(0, 0);
                    alarmLabel.Size = pnlMessageBackground.Size;
                    // If the panel's handle belongs to another thread, the add, button update and
                    // reselection run there through Invoke.
                    if (pnlMessageBackground.InvokeRequired)
                    {
                        AddRemoveControll add = delegate (Control ctl)
                        {
                            pnlMessageBackground.Controls.Add(ctl);
                            // The new label is first put in front and sets the button for its own
                            // settings, but ResetHighestPriorityAlarmLabel then puts the chosen
                            // top label in front, so a less urgent new alarm does not hide a more
                            // urgent one.
                            ToggleSwitchAlarmOffButton(userSettable, alarmID);
                            ctl.BringToFront();
                            ResetHighestPriorityAlarmLabel();
                        };
                        Invoke(add, alarmLabel);
                    }
                    else
                    {
                       pnlMessageBackground.Controls.Add(alarmLabel);
                       ToggleSwitchAlarmOffButton(userSettable, alarmID);
                       alarmLabel.BringToFront();
                       ResetHighestPriorityAlarmLabel();
                    }
                }
            }
            else if (state == State.Acknowledged)
            {
                if (pnlMessageBackground.InvokeRequired)
                {
                    AddRemoveControll remove = delegate (Control ctl)
                    {
                        pnlMessageBackground.Controls.Remove(ctl);
                        DisposeAlarmLabel(ctl);
                        ResetHighestPriorityAlarmLabel();
                    };
                    // The label is looked up on the calling thread before Invoke. If no label has
                    // this ID, null is passed and DisposeAlarmLabel skips it.
                    Invoke(remove, GetAlarmLabel(alarmID));
                }
                else
                {
                    // An Acknowledged state for an unknown ID still runs the reselection, with
                    // nothing to dispose.
                    Control alarmLabel = GetAlarmLabel(alarmID);
                    pnlMessageBackground.Controls.Remove(alarmLabel);
                    DisposeAlarmLabel(alarmLabel);
                    ResetHighestPriorityAlarmLabel();
                }
            }
        }

        /// <summary>
        /// Signature of the anonymous add and remove actions that are marshalled onto the panel's
        /// thread.
        /// </summary>
        private delegate void AddRemoveControll(Control ctl);

        private delegate void DoAlarmStateChangeDel(string alarmID, State state, AlarmLevel alarmLevel, string message, string[] alarmValues, string alarmUnits, AttributeSetting userSettable);
        
        /// <summary>
        /// Public entry point that any thread may call; it forwards the same arguments to
        /// CallDoAlarmStateChange on the form's UI thread, through a blocking Invoke when needed.
        /// </summary>
        public void DoAlarmStateChange(string alarmID, State state, AlarmLevel alarmLevel, string message, string[] alarmValues, string alarmUnits, AttributeSetting userSettable)
        {
            if (this.InvokeRequired)
            {
                Invoke(new DoAlarmStateChangeDel(CallDoAlarmStateChange), alarmID, state, alarmLevel, message, alarmValues, alarmUnits, userSettable);
                return;
            }
            CallDoAlarmStateChange(alarmID, state, alarmLevel, message, alarmValues, alarmUnits, userSettable);
        }

        // Finds a label with a certain alarm ID. Returns null if nothing found 
        private Control GetAlarmLabel(string alarmID)
        {
            // Linear scan by alarm ID; the Triggered path uses it so that one ID never gets a
            // second label.
            for (int labelIndex = 0; labelIndex < pnlMessageBackground.Controls.Count; labelIndex++)
            {
                AlarmLabel alarmLabel = pnlMessageBackground.Controls[labelIndex] as AlarmLabel;

                if (alarmLabel.AlarmID == alarmID)
                {
                    return alarmLabel;
                }
            }
            return null;
        }

        /// <summary>
        /// This Method gets the highest priority alarm label
        /// </summary>

        private delegate void ResetHighestPriorityAlarm();
        /// <summary>
        /// Chooses the label to show and act on: the lowest AlarmLevel value wins, and among equal
        /// levels the one raised earliest wins. With levels 2, 1, 1 raised at times 3, 5, 4, the
        /// first pass picks the second label and the second pass moves to the third, which was
        /// raised earlier.
        /// </summary>
        private void ResetHighestPriorityAlarmLabel()
        {
            // An empty panel clears the top label, so acknowledge has nothing to act on.
            if (pnlMessageBackground.Controls.Count == 0)
            {
                // No alarm controls to find
                _topAlarmLabel = null;
                return;
            }
            _topAlarmLabel = pnlMessageBackground.Controls[0] as AlarmLabel;
            
            // Find Highest priority alarm
            for (int alarmIndex = 1; alarmIndex < pnlMessageBackground.Controls.Count; alarmIndex++)
            {
                AlarmLabel alarmLabel = pnlMessageBackground.Controls[alarmIndex] as AlarmLabel;
                
                // A strict less-than keeps the first label found at the best level; the next loop
                // settles ties by age.
                if (alarmLabel.AlarmLevel < _topAlarmLabel.AlarmLevel)
                {
                    _topAlarmLabel = alarmLabel;
                }
            }

            // Find oldest alarm with same priority
            AlarmLevel topAlarmLevel = _topAlarmLabel.AlarmLevel;

            // This loop compares against the current choice, so it ends on the earliest TimeRaised
            // among the labels at the top level.
            for (int alarmIndex = 0; alarmIndex < pnlMessageBackground.Controls.Count; alarmIndex++)
            {
                AlarmLabel alarmLabel = pnlMessageBackground.Controls[alarmIndex] as AlarmLabel;

                if ((alarmLabel.AlarmLevel == topAlarmLevel) &&
                     alarmLabel.TimeRaised < _topAlarmLabel.TimeRaised)
                {
                    _topAlarmLabel = alarmLabel;
                }
            }

            // The switch-off button always follows the alarm in front, so its visibility and text
            // match that alarm's settings and ID.
            ToggleSwitchAlarmOffButton(_topAlarmLabel.UserSettable, _topAlarmLabel.AlarmID);
            _topAlarmLabel.BringToFront();
        }

        /// <summary>
        /// Switch off alarm
        /// </summary>
        private void btnSwitchOffAlarm_Click(object sender, System.EventArgs e)
        {
            SwitchOffAlarm();
        }

        /// <summary>
        /// Turns off radar guard zone 1 or 2 by clearing the matching flag on the radar handler;
        /// any other ID changes nothing.
        /// </summary>
        private void SwitchOffRadarGuardZoneAlarm(string alarmID)
        {
            if (alarmID == "Radar.GuardZone1")
            {
                SharedModuleManager.RadarHandler.GZ1On = 0;
            }
            else if (alarmID == "Radar.GuardZone2")
            {
                SharedModuleManager.RadarHandler.GZ2On = 0;
            }
        }

        /// <summary>
        /// Switch off alarm handling 
        /// </summary>
        private void SwitchOffAlarm()
        {
            // The ID is read before AcknowledgeAlarm, because acknowledging removes this label and
            // replaces _topAlarmLabel.
            string alarmID = _topAlarmLabel.AlarmID;
            AcknowledgeAlarm();

            // IDs are matched by substring. Guard-zone and AIS alarms are turned off by clearing
            // their own setting and do not raise AlarmSwitchedOff. All other IDs raise it, and the
            // "Anchor" alarm also deletes the anchor point first.
            if (alarmID.Contains("Radar.GuardZone"))
            {
                SwitchOffRadarGuardZoneAlarm(alarmID);
            }
            else if (alarmID.Contains("AIS.Proximity"))
            {
                GlobalProperties.Instance.AISProximityAlarmOn = false;
            }
            else if (alarmID.Contains("AIS.DangerousAISObject"))
            {
                GlobalProperties.Instance.AISDangerousShipAlarm = false;
            }
            else if (alarmID.Contains("AIS.LostAISObject"))
            {
                GlobalProperties.Instance.AISLostShipAlarmOn = false;
            }
            else
            {
                if (alarmID == "Anchor")
                {
                    SharedModuleManager.AnchorHandler.AnchorPointDelete();
                }
                if (AlarmSwitchedOff != null)
                {
                    AlarmSwitchedOff(this, new AlarmUIEventArgs(alarmID));
                }
            }
        }

        /// <summary>
        /// Acknowledge alarm
        /// </summary>
        private void btnAcknowledge_Click(object sender, System.EventArgs e)
        {
            AcknowledgeAlarm();
        }

        /// <summary>
        /// acknowledged alarm
        /// </summary>
        private void AcknowledgeAlarm()
        {
            // Acknowledging also runs from the tick key, where there may be no alarm on screen.
            if (_topAlarmLabel == null)
            {
                // No alarm shown to acknowledge
                return;
            }
            // The ID is captured before the label is disposed so that subscribers still get it.
            string alarmId = _topAlarmLabel.AlarmID;
            RemoveAlarmLabel();
            // Reselecting right after removal brings the next alarm forward and updates the
            // switch-off button before subscribers are told.
            ResetHighestPriorityAlarmLabel();

            if (AlarmAcknowledged != null)
            {
                AlarmAcknowledged(this, new AlarmUIEventArgs(alarmId));                                    
            }
            
            // Checked after AlarmAcknowledged, so handlers of that event that add labels can stop
            // the all-acknowledged signal.
            if (pnlMessageBackground.Controls.Count == 0 && 
                AlarmsAllAcknowledged != null)
            {
                AlarmsAllAcknowledged(this, null);                
            }
        }
        
        /// <summary>
        /// Remove alarm label
        /// </summary>
        private void RemoveAlarmLabel()
        {
            // Removes the label from the panel before disposing it, so the panel never holds a
            // disposed control.
            pnlMessageBackground.Controls.Remove(_topAlarmLabel);
            DisposeAlarmLabel(_topAlarmLabel);
        }

        /// <summary>
        /// Dispose a removed alarm label, if there was one
        /// </summary>
        private void DisposeAlarmLabel(Control alarmLabel)
        {
            if (alarmLabel != null)
            {
                alarmLabel.Dispose();
            }
        }

        /// <summary>
        /// Toggle the behaviour of the alarm off button
        /// </summary>
        /// <param name="userSettable">Whether the user can toggle the alarm or not</param>
        /// <param name="alarmId">The id of the associated alarm</param>
        private void ToggleSwitchAlarmOffButton(AttributeSetting userSettable, string alarmId)
        {
            // Alarms the user may not toggle hide and disable the button. For all others it is
            // shown, and guard zones 1 and 2 get their own translated text.
            if (userSettable == AttributeSetting.DeviceUserCanNotToggle)
            {
                btnSwitchOffAlarm.Enabled = false;
                btnSwitchOffAlarm.Visible = false;                
            }
            else
            {
                btnSwitchOffAlarm.Enabled = true;
                btnSwitchOffAlarm.Visible = true;
                if (alarmId == "Radar.GuardZone1")
                {
                    btnSwitchOffAlarm.Text = LT.Get("Turn Off Guard Zone 1");
                }
                else if (alarmId == "Radar.GuardZone2")
                {
                    btnSwitchOffAlarm.Text = LT.Get("Turn Off Guard Zone 2");
                }
                else
                {
                    btnSwitchOffAlarm.Text = LT.Get("Set Alarm Off");
                }
            }
        }

        /// <summary>
        /// Redoes the theme layout after each resize, with the title across the full width at 5% of
        /// the height; a 523-pixel-tall form gives a 26-pixel title.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            if (_currentTheme == null)
            {
                return;
            }
            lblTitle.Size = new Size(Width, (int)(Height * 0.05f));
            lblTitle.Location = new Point(0, 0);

            if (_currentTheme != null)
            {
                btnAcknowledge.Size = _currentTheme.GetSize(ThemeSize.SmallButton);
                btnAcknowledge.Location = _currentTheme.GetLocation(ThemeLocation.SmallFormButton1);

                btnSwitchOffAlarm.Size = _currentTheme.GetSize(ThemeSize.SmallButton); 
                btnSwitchOffAlarm.Location = _currentTheme.GetLocation(ThemeLocation.SmallFormButton2);

                pnlMessageBackground.Size = new Size(btnAcknowledge.Width, btnAcknowledge.Height * 4);

                pnlMessageBackground.Location = _currentTheme.GetLocation(ThemeLocation.SmallFormTabber);
            }
        }

        /// <summary>
        /// This method performs action that invoked when user press the X button(keyboard will be <-- Return)
        /// </summary>
        public void HandleCrossKey()
        {
            // The cross key switches off only when the button is visible, matching what the user
            // can do with the mouse.
            if (btnSwitchOffAlarm.Visible)
            {
                SwitchOffAlarm();
            }
        }

        /// <summary>
        /// This method performs action that invoked when user press the tick button(keyboard will be Enter Key)
        /// </summary>
        public void HandleTickKey()
        {
            // The tick key does the same as the Acknowledge button.
            AcknowledgeAlarm();
        }

        /// <summary>
        /// Losing focus triggers a new choice of the top alarm, so the label in front and the
        /// button state are brought back into step.
        /// </summary>
        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            // Re-evaluate the highest priority alarm on the application's UI thread
            SingletonApplicationContext.Invoke(new ResetHighestPriorityAlarm(ResetHighestPriorityAlarmLabel), false, null);
        }
    }
}
