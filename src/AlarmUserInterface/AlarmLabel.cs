namespace Torrimex.Obdatra.AlarmUserInterface
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;
    using Torrimex.Obdatra.Alarm.Common;
    using Torrimex.Obdatra.Common;
    using Torrimex.Obdatra.UI;


    /// <summary>
    /// Contains icon and text
    /// </summary>
    public class AlarmLabel : UserControl
    {
        #region Initialization

        // alarm id
        private string _alarmID;
        // Main display componets
        private Label lblMessage;
        private PictureBox pbIcon;
        private AttributeSetting _UserSettable;

        private string _iconPathBase;
        private Torrimex.Obdatra.UI.Theme _currentTheme;
        private AlarmLevel _alarmLevel;
        private DateTime _TimeRaised;



        public string AlarmID
        {
            get {return this._alarmID;}
            set {_alarmID = value;}
        }

        public string AlarmMessage
        {
            get { return this.lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        /// <summary>
        /// Alarm theme
        /// </summary>
        public Torrimex.Obdatra.UI.Theme CurrentTheme
        {
            get { return _currentTheme; }
            set 
            {
                _currentTheme = value;
                RefreshTheme();
            }
        }
        #endregion

        #region User Interface classes
        /// <summary>
        /// Initialize Interface componets
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.pbIcon = new PictureBox();
           
            this.SuspendLayout();
            // lblMessage
            this.lblMessage.BackColor = Color.Black;
            this.lblMessage.Dock = DockStyle.Bottom;
            this.lblMessage.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = Color.White;
            this.lblMessage.Location = new Point(0, 88);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(150, 336);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter; 
            
            // this.pbIcon
            this.pbIcon.BackColor = Color.Black;
            this.pbIcon.Location = new Point(0, 0);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new Size(150, 80);
            this.pbIcon.TabIndex = 1;
            this.pbIcon.TabStop = false;
    		// AlarmLabel
            this.BackColor = Color.Black;
            this.Controls.Add(this.pbIcon);
            this.Controls.Add(this.lblMessage);
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "AlarmLabel";
            this.Size = new System.Drawing.Size(150, 424);
            this.ResumeLayout(false);
        }

        public AlarmLevel AlarmLevel
        {
            get { return _alarmLevel; }
        }


        public AttributeSetting UserSettable
        {
            get { return _UserSettable; }            
        }
        
        ///<summary>
        /// Gets the time the alarm was raised
        /// Intended to sort view.
        /// DateTime.Now is used.
        /// </summary>
        public DateTime TimeRaised
        {
            get { return _TimeRaised; }            
        }


        /// <summary>
        /// Creates alarm label
        /// </summary>
        public AlarmLabel(string alarmID, AlarmLevel alarmLevel, AttributeSetting userSettable, Torrimex.Obdatra.UI.Theme currentTheme)
        {
            // Setting Size inside InitializeComponent raises OnResize while the theme and id are
            // still null, so its guards skip that call.
            InitializeComponent();
            //icon base path
            _iconPathBase = AppSettingsHelper.ImageResourceBasePath;
         
            //alarm level (dictates icon to display)
            _alarmID = alarmID;
            _alarmLevel = alarmLevel;
            _UserSettable = userSettable;
            // Sets the field directly, so RefreshTheme is not run during construction.
            _currentTheme = currentTheme;
            _TimeRaised = DateTime.Now;
        }

        private string GetIconId() 
        {
            //If a dynamic alarm, then get the linked alarm
            string iconId = AlarmDynamicList.GetDynamicKey(_alarmID);
            // A dynamic alarm shows its linked alarm's icon. A null or empty key falls back to
            // this alarm's own id.
            if (!String.IsNullOrEmpty(iconId)) 
            {
                return iconId;
            }
            else
            {
                return _alarmID;
            }        
        }


        /// <summary>
        /// Called when we the control is resized.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            
            //resize icon and center
            if (_currentTheme != null)
            {
                this.pbIcon.Size = _currentTheme.GetSize(ThemeSize.Icon);
                // The same margin is used as both left and top offset. Example: width 150, icon 80
                // gives 35, so the label height is 424 - (80 + 70) = 274.
                Int32 centerWidth = (Int32)((this.Width - this.pbIcon.Width) * 0.5f);
                this.pbIcon.Location = new Point(centerWidth, centerWidth);

                //resize label
                this.lblMessage.Height = this.Height - (this.pbIcon.Height + (centerWidth*2));
            }

            //load icon for current alarm level
            if (_alarmID != null)
            {
                // The icon is reloaded and rescaled on every resize.
                string iconId = GetIconId();
                using (Bitmap icon = ImageLoader.IL.GetBitmap(_iconPathBase + AlarmUserInterfaceConstants.IMAGE_PATH_BASE + iconId + AlarmUserInterfaceConstants.IMAGE_FILE_EXTENSION))
                {
                    // A null result keeps whatever icon was shown before.
                    if (icon != null)
                    {
                        Image oldImage = this.pbIcon.Image;
                        // Scaled copy, so the loaded bitmap can be released by the using block.
                        // The old image is disposed only after the swap, so the picture box never
                        // shows a disposed image.
                        this.pbIcon.Image = new Bitmap(icon, this.pbIcon.Size);
                        if (oldImage != null)
                        {
                            oldImage.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Release the icon image with the label
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The image is read before base.Dispose tears down the child controls. PictureBox does
            // not dispose the Image it shows, so the label releases it here, and only on the
            // disposing path.
            Image icon = this.pbIcon.Image;
            base.Dispose(disposing);
            if (disposing && icon != null)
            {
                icon.Dispose();
            }
        }

        /// <summary>
        /// Apply the current theme
        /// </summary>
        private void RefreshTheme()
        {
            if (_currentTheme == null)
            {
                return;
            }
        }
        #endregion
    }


}
