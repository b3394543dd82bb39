/*
 * Shows the alarm event log in a paged grid and opens a secondary grid dialog where alarm
 * configuration rows can be switched on or off and have their limits, delay, no-data and audible
 * settings edited. The constructor builds the menu, then checks the master status. When online it
 * sets up the grid and calls LoadGrid, which reads the AlarmLog dataset from DataCache and draws a
 * window of rows starting at _currentRowIndex. After each load a one-second timer blocks further
 * loads until it elapses; scrolling, filter changes and acknowledge-all clear that block first.
 * The setup dialog is created once by PopulateAlarmSetupDialog using _FilterString. Selecting one
 * of its rows sets _CurrentlySelectedAlarmID and _DataRowIndex, which every setting handler reads,
 * and every edit is written through UpdateAlarmConfigurationDataSet, which rebuilds the view with
 * RefreshData. Limits are stored in invariant units and converted to and from display units around
 * each edit.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.UI;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.ClientChannelHandling;
using Torrimex.Obdatra.ClientChannels;
using Torrimex.Obdatra.SharedLocalModules;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.OfflineHandling;
using Torrimex.Obdatra.ServerStatusTracking;
using Torrimex.Obdatra.Alarm.Common;
using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;

namespace Torrimex.Obdatra.AlarmUserInterface
{
	/// <summary>
	/// Dialog showing the alarm log and giving access to the alarm setup.
	/// </summary>
	public class AlarmLogForm : Torrimex.Obdatra.Common.UI.NavDialog
	{
		#region declarations
		
		private System.ComponentModel.Container components;
		
		/// <summary>
		/// Step size for PageUp and PageDown, and the span LoadGrid adds to _currentRowIndex. The
		/// loop there is inclusive, so a full window shows up to nine rows, e.g. indexes 8 through
		/// 16.
		/// </summary>
		private const int NUM_ROWS_IN_PAGE			= 8;
		/// <summary>
		/// Index in the sorted log view of the first row drawn. The value -1 means jump to the end,
		/// and LoadGrid clamps -1 or any value past the last row to the last index.
		/// </summary>
		private int _currentRowIndex				= 0;
		
		private Torrimex.Obdatra.Common.UI.NavGrid							        _grid					= new NavGrid();
		private Torrimex.Obdatra.Common.UI.NavScrollButtons					_gridScrollButtons		= new NavScrollButtons();
		/// <summary>
		/// Stays null until the first PopulateAlarmSetupDialog call creates it; later calls reuse
		/// the same instance.
		/// </summary>
		private Torrimex.Obdatra.Common.UI.NavScrollingGridDialog            _AlarmSetupDialog       = null;
		/// <summary>
		/// Closed and disposed in Dispose when it has been set.
		/// </summary>
		private Torrimex.Obdatra.Common.UI.NavTextboxEditDialog		        _AlarmKeyPad			= null;

		/// <summary>
		/// Built from the theme in the constructor and reused to build the setup dialog's menu.
		/// </summary>
		MenuController                                                      _DialogMenuController   = null;
	
		/// <summary>
		/// New restricts LoadGrid to rows whose AlarmState is 'Triggered'. DoShow replaces it with
		/// Enum.Parse of the Show button's domain data.
		/// </summary>
		private AlarmLogFilter	_currentFilter							= AlarmLogFilter.New;
		
		/// <summary>
		/// Both are rebuilt together by PopulateAlarmSetupDialog and RefreshData.
		/// </summary>
		private AlarmConfiguration		  _AlarmConfiguration			= null;
		/// <summary>
		/// Alarm configuration rows filtered by _FilterString and sorted by AlarmName.
		/// _DataRowIndex is a position in this view, so any rebuild must use the same filter and
		/// sort to keep that index pointing at the same row.
		/// </summary>
		private DataView                  _UserSettableAlarms           = null;

		/// <summary>
		/// Whole-number limits in display units, parsed by AlarmSetUpper/AlarmSetLower just before
		/// conversion to invariant units.
		/// </summary>
		private int                       _CurrentTempAlarmUpperLimit	= 0;			
		private int                       _CurrentTempAlarmLowerLimit	= 0;

		/// <summary>
		/// RowFilter expression for the configuration view. DoSetAnchorAlarm and DoEditAlarms set
		/// it before PopulateAlarmSetupDialog runs, and it is compared literally there to decide
		/// whether to auto-select the anchor row.
		/// </summary>
		private string _FilterString						            = string.Empty;
		/// <summary>
		/// Set together with _DataRowIndex by FindSelectedAlarmsRowIndex. An empty string and -1
		/// mean nothing is selected. The ID is also the key for every row update.
		/// </summary>
		private string _CurrentlySelectedAlarmID			            = string.Empty;
		private int				_DataRowIndex				            = -1;

		/// <summary>
		/// Working values in display units while the upper/lower popups are open. They are seeded
		/// by InitLowerUpper, stepped by the Changed handlers and committed by the OK handlers.
		/// </summary>
		private int _upper;
		private int _lower;

		/// <summary>
		/// Fires once a second after each LoadGrid; its Elapsed handler only clears disallowReload.
		/// No SynchronizingObject is set, so Elapsed runs on a thread-pool thread.
		/// </summary>
		private System.Timers.Timer _reloadTimer		            = new System.Timers.Timer(1000); 
		/// <summary>
		/// Set true at the end of every LoadGrid. While it is true LoadGrid returns at once, until
		/// the timer elapses or a caller clears it.
		/// </summary>
		bool			            disallowReload				        = false;

		private string _UpperOrLowerLimit						= string.Empty;

		/// <summary>
		/// When true, RefreshTheme returns without applying anything.
		/// </summary>
		public bool Invalid;

		#endregion

		#region Events
		
		/// <summary>
		/// Raised by DoReturn with null event args.
		/// </summary>
		public event EventHandler ReturnClicked				= null;
		public event EventHandler AlarmsAcknowledgeAll		= null;
		/// <summary>
		/// Raised once per selected log row, carrying the ID part of that row's code.
		/// </summary>
		public event AlarmAcknowledgeEventHandler AlarmAcknowledged	= null;

		/// <summary>
		/// EditAlarmStarted and EditAlarmEnded bracket the delay and audible popups in the setup
		/// dialog.
		/// </summary>
		public event EventHandler EditAlarmStarted			= null;
		public event EventHandler EditAlarmEnded			= null;


		#endregion
		

		#region AlarmLogForm - construtor method


		/// <summary>
		/// The menu must exist before the GetButton calls below. In the offline branch the grid is
		/// never initialised, the timer is never hooked and no load runs; theme assignment and
		/// mediator subscription happen in both branches.
		/// </summary>
		public AlarmLogForm( Theme currentTheme ) : base( "AlarmLog" )
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Double buffering with all painting done in WM_PAINT reduces flicker when the grid
			// redraws every second.
			SetStyle( ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true );

			this._backPanel.Controls.Add( _grid );
			this._backPanel.Controls.Add( _gridScrollButtons );

			_DialogMenuController   = new MenuController( currentTheme );

			// Handlers are handed to GetMenu as a list in the order GetMenuDelegates builds it.
			base.DialogMenu			= _DialogMenuController.GetMenu( SystemMenu.AlarmLog, GetMenuDelegates() );
			
			MultiButton showMultiButton			= base.DialogMenu.GetButton( "btnShow" );
			showMultiButton.AdditionalButtonText = LT.Get("New");
			// Child index 1 and the "New" text match the initial _currentFilter of New.
			showMultiButton.CurrentSelectedChildIndex = 1;
			
			// Disable acknowledge button
			base.DialogMenu.GetButton("btnAcknowledge").State = ButtonState.Unavailable;
					
			base.DialogTitle = LT.Get("Alarm Log");

			MasterStatusChangedEventArgs args =
				NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs;

			// With the master offline only a single header message is shown, and every action
			// button is made unavailable so none of the data paths can run.
			if (!MasterStatusHelper.IsOnline(args.MasterStatusFlags))
			{
				// Deal with master status offline - display a message and disable buttons

				_grid.AddHeaderRow("header", new string[]{ LT.Get("Master Not Available") });
				_grid.TruncateText = false;

				SoftKeyMenu menu = base.DialogMenu;

				menu.GetButton("btnAcknowledge").State		= ButtonState.Unavailable;
				menu.GetButton("btnAcknowledgeAll").State   = ButtonState.Unavailable;
				menu.GetButton("btnShow").State				= ButtonState.Unavailable;
				menu.GetButton("btnSetAnchorAlarm").State   = ButtonState.Unavailable;
				menu.GetButton("btnGotoEditAlarmsPanel").State = ButtonState.Unavailable;

			}
			else
			{
				// Fractions of the grid width for date/time, category and message, summing to 1.0.
				float[] gridColumnWidths		= new float[]{0.25F, 0.15F, 0.60F};

				_grid.CellBackColorNonSelectable=Color.SeaShell;
				_grid.CellForeColorNonSelectable=Color.Black;

				_grid.Initialise(3, currentTheme.GetDimension(ThemeDimension.ListBoxItemHeight), gridColumnWidths);

				_gridScrollButtons.ButtonClicked += new NavScrollButtonClickedDelegate(_gridScrollButtons_ButtonClicked);
				_grid.RowSelected   += new GridRowClickedEventHandler(_grid_RowSelected);

				string[] gridHeaders = new string[] {LT.Get("Date and Time").ToUpper(), LT.Get("Category").ToUpper(),  LT.Get("Alarm Message").ToUpper() };
				_grid.AddHeaderRow("header", gridHeaders );
				_grid.TruncateText=false;

				// Hooked only when online, so the reload block set by LoadGrid is only ever
				// cleared by this timer in that case.
				_reloadTimer.Elapsed +=new System.Timers.ElapsedEventHandler(_reloadTimer_Elapsed);
				// This first load runs before CurrentTheme is assigned below.
				LoadGrid();
			}
			
			// The setter calls RefreshTheme, which sizes the dialog and so triggers OnResize to
			// lay out the grid.
			CurrentTheme			= currentTheme;

			// Registers this instance with the event mediator. OnAnchorEvent and
			// OnCachedDataSetUpdatedEventArgs carry the mediator's EventHandler attribute, and
			// Dispose removes the registration.
			EventMediatorFacade.Subscribe(this);
		}
		
		#endregion



		#region AlarmLogForm Clean up method

		protected override void Dispose( bool disposing )
		{
			// Runs on both the dispose and finalizer paths, before base.Dispose.
			EventMediatorFacade.Unsubscribe(this);

			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

				// Stops any pending Elapsed callback from touching disallowReload after disposal.
				_reloadTimer.Dispose();

				if(_AlarmKeyPad != null)
				{
				    _AlarmKeyPad.Close();
				    _AlarmKeyPad.Dispose();
				    _AlarmKeyPad		    = null;
				}
			}
			base.Dispose( disposing );
		}

		#endregion


		#region UI Form Components

		private void InitializeComponent()
		{
			this.BackColor = Color.Black;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "AlarmLogForm";
			this.Text = "AlarmLogForm";
			
		}

		#endregion
		
		
		
		
		#region RefreshTheme(), Resize() [MANDATORY]

		/// <summary>
		/// Sets the theme and refreshes the dialog with it
		/// </summary>
		public Torrimex.Obdatra.UI.Theme CurrentTheme
		{
			get
			{
				return this._currentTheme;
			}
			set
			{
				// Every assignment reapplies the theme at once through RefreshTheme.
				this._currentTheme = value;
				this.RefreshTheme();
			}
		}
		protected override void RefreshTheme()
		{
			// Returns before touching the base layout, so nothing is resized while Invalid is set.
			if (Invalid)
			{
				return;
			}

			if( this._currentTheme == null )
				return;

			// Suspend and resume bracket the size changes so they land in one layout pass.
			base.SuspendLayout();
			base.RefreshTheme();
			
			// Setting the dialog size raises OnResize, which places the grid and scroll buttons.
			base.Size				    = this._currentTheme.GetSize( ThemeSize.Dialog );
			base.DialogMenu.Size		= this._currentTheme.GetSize( ThemeSize.Button );
			
			this._grid.CurrentTheme		= this._currentTheme;
			this._gridScrollButtons.CurrentTheme = this._currentTheme;

			base.ResumeLayout();
		}
		#endregion



		#region OnResize() [MANDATORY]
		/// <summary>
		/// Splits the available region into the grid and a strip on its right for the scroll
		/// buttons. For example, with a region 600 wide and a scrollbar size of 40, the grid gets
		/// 560 and the buttons sit at x = grid.Right with width 40.
		/// </summary>
		protected override void OnResize( System.EventArgs e )
		{
			base.OnResize( e );
	
			// Resize events before a theme is assigned are ignored, because the scrollbar width
			// comes from the theme.
			if (this._currentTheme == null)
				return;

			base.SuspendLayout();
			
			//update the grid
			_grid.Location				= this._availableRegion.Location;
			_grid.Size				= new Size(this._availableRegion.Width - this._currentTheme.GetDimension(ThemeDimension.DefaultScrollbarSize), this._availableRegion.Height );
			
			_gridScrollButtons.Location = new Point(_grid.Right, _grid.Top);
			_gridScrollButtons.Size		= new Size(this._currentTheme.GetDimension(ThemeDimension.DefaultScrollbarSize), this._availableRegion.Height );
			
			base.ResumeLayout();
		}
		#endregion	
		



		#region _gridScrollButtons_ScrollButtonClicked [Mandatory]
		/// <summary>
		/// Handler to manage the scroll and paging buttons the NavGrid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _gridScrollButtons_ButtonClicked(object sender, NavScrollButtonClickedEventArgs e)
		{
			// Only moves _currentRowIndex; LoadGrid does all range checking. ScrollDown and
			// PageDown have no upper bound here and are clamped at load time.
			bool refreshGrid = false;

			switch (e.Button)
			{
				case NavScrollButton.First	:
					_currentRowIndex = 0;
					refreshGrid = true;
					break;
				
				case NavScrollButton.PageUp	:
					// From 20 PageUp gives 12. From 8 or less it resets to 0, because the test is
					// strictly greater than the page size.
					if (_currentRowIndex > NUM_ROWS_IN_PAGE) 
					{
						_currentRowIndex = _currentRowIndex - NUM_ROWS_IN_PAGE;
					}
					else 
					{
						_currentRowIndex = 0;
					}
					refreshGrid = true;
					break;
				case NavScrollButton.ScrollUp : 
					// At 0 ScrollUp does nothing and no reload happens.
					if (_currentRowIndex > 0) 
					{
						_currentRowIndex --;
						refreshGrid = true;
					}
					break;
				case NavScrollButton.ScrollDown : 
					_currentRowIndex++;
					refreshGrid = true;
					break;
				case NavScrollButton.PageDown : 
					_currentRowIndex = _currentRowIndex + NUM_ROWS_IN_PAGE;
					refreshGrid = true;
					break;
				case NavScrollButton.Last: 
					// LoadGrid turns -1 into the last index, so Last shows only the final, oldest
					// row at the top.
					_currentRowIndex = -1;
					refreshGrid = true;
					break;
			}
			if (refreshGrid) 
			{
				// DoReloadGrid clears the one-second block, so scrolling always redraws at once.
				DoReloadGrid();
			}
		}
		#endregion




		#region GetMenuDelegates() [MANDATORY]
		private ArrayList GetMenuDelegates() 
		{
			ArrayList mainPanelClickDelegates = new ArrayList();

            // Acknowledge, acknowledge-all, anchor setup and edit are each wrapped in an
            // OfflineHandlingMultiChangedEventHandler, and the wrapper's EventHandler is what the
            // menu receives.
            mainPanelClickDelegates.Add(new OfflineHandlingMultiChangedEventHandler(this.DoAcknowledge).EventHandler);
            mainPanelClickDelegates.Add(new OfflineHandlingMultiChangedEventHandler(this.DoAcknowledgeAll).EventHandler);
            // Show and Return are registered directly, without the wrapper.
            mainPanelClickDelegates.Add(new MultiChangedEventHandler(this.DoShow));
            mainPanelClickDelegates.Add(new OfflineHandlingMultiChangedEventHandler(this.DoSetAnchorAlarm).EventHandler);
            mainPanelClickDelegates.Add(new OfflineHandlingMultiChangedEventHandler(this.DoEditAlarms).EventHandler);
            mainPanelClickDelegates.Add(new MultiChangedEventHandler(this.DoReturn));
			
			return mainPanelClickDelegates;
		}
		#endregion




		#region DoTemporaryMute()

		private void DoTemporaryMute(object sender, MultiChangedEventArgs e)
		{
		}

		#endregion DoTemporaryMute()



		#region DoReturn()

		private void DoReturn(object sender, MultiChangedEventArgs e)
		{
			DoReturn();
		}


		public void DoReturn() 
		{
			// Stopping the timer leaves disallowReload as it was; the next DoReloadGrid or
			// cached-data event clears it.
			_reloadTimer.Stop();
			if (ReturnClicked != null)
				ReturnClicked(this, null);
		}

		#endregion DoReturn()
		




		#region DoReloadGrid()

		public void DoReloadGrid() 
		{
			// Clears the block before LoadGrid so the reload cannot be skipped; LoadGrid restarts
			// the timer itself.
			_reloadTimer.Stop();
			disallowReload = false;
			LoadGrid();
		} 
		
		#endregion DoReloadGrid()




		#region DoAcknowledge()
		private void DoAcknowledge(object sender, MultiChangedEventArgs e)
		{
			// With no subscriber nothing is raised and focus is not moved.
			if (AlarmAcknowledged == null)
				return;

			string[] SelectedRowCodes = _grid.SelectedRowCodes();

			foreach (string SelectedRowCode in SelectedRowCodes) 
			{
				// Row codes are built by LoadGrid as "<id>_<eventID>", so the text before the
				// first underscore is the alarm ID, e.g. "Anchor_17" gives "Anchor".
				string[] idParts = SelectedRowCode.Split(new char[] {'_'});

				AlarmAcknowledged(this, new AlarmUIEventArgs(idParts[0]));
			}

			if (FocusManagerProvider != null) 
				FocusManagerProvider.GetFocusManager().GoFocus(Torrimex.Obdatra.Common.UI.FocusRequest.Up);
		}

		#endregion DoAcknowledge()
		




		#region DoAcknowledgeAll()
		private void DoAcknowledgeAll(object sender, MultiChangedEventArgs e)
		{
			if (AlarmsAcknowledgeAll != null)
				AlarmsAcknowledgeAll(this, null);

			// The reload runs whether or not anyone handled acknowledge-all.
			DoReloadGrid();
		}

		#endregion DoAcknowledgeAll()




		#region DoShow()
		private void DoShow(object sender, MultiChangedEventArgs e)
		{
			MultiButton showButton = (MultiButton) sender;
			// The button's domain data is an AlarmLogFilter member name. Enum.Parse throws if it
			// is not one.
			string newState= e.EventTemplate.DomainData;
			
			// Selecting the already active filter causes no reload.
			if (newState != _currentFilter.ToString()) 
			{
				showButton.AdditionalButtonText = LT.Get(newState);
				_currentFilter = (AlarmLogFilter)Enum.Parse(typeof(AlarmLogFilter), newState);
				_reloadTimer.Stop();
				disallowReload = false;
				// _currentRowIndex is kept; if the new view is shorter, LoadGrid clamps it to the
				// last row.
				LoadGrid();
			}
		}

		#endregion DoShow()
	


		#region DoSetAnchorAlarm
		private void DoSetAnchorAlarm(object sender, MultiChangedEventArgs e)
		{
			// This filter yields at most the single anchor row, which PopulateAlarmSetupDialog
			// then selects automatically.
			_FilterString = "AlarmID = 'Anchor'";
			PopulateAlarmSetupDialog(LT.Get("AnchorSetup DialogTitle"));
			// The dialog is registered on every open; the same instance is reused after the first
			// call.
			DialogManager.RegisterDialog(_AlarmSetupDialog);
			DialogManager.SetDialogMenuPanel("AlarmSetupPanel");
			DialogManager.OpenDialog(_AlarmSetupDialog.Key);

		}
		#endregion DoSetAnchorAlarm


		#region DoEditAlarms
		private void DoEditAlarms(object sender, MultiChangedEventArgs e)
		{
			// Shows every configuration row flagged as user settable, apart from AIS rows when AIS
			// is off.
			_FilterString = "UserSettable = 'Y'";
			PopulateAlarmSetupDialog(LT.Get("AlarmSetup DialogTitle"));
			DialogManager.RegisterDialog(_AlarmSetupDialog);
			DialogManager.SetDialogMenuPanel("AlarmSetupPanel");
			DialogManager.OpenDialog(_AlarmSetupDialog.Key);

		}
		#endregion DoEditAlarms


		#region InitialiseAlarmSetupDialog
		private void InitialiseAlarmSetupDialog(string filterString )
		{
			float[] gridColumnWidths		= new float[]{0.40F, 0.30F, 0.30F};

			// Three columns for name, unit and on/off state, with a fixed row height of 45.
			_AlarmSetupDialog.GridInitialise(3, 45, gridColumnWidths);
			// Runs after PopulateAlarmSetupDialog sets the theme's dialog location, so the dialog
			// ends up at this form's location.
			_AlarmSetupDialog.Location = this.Location;
		}


		// Menu delegates for the alarm setup dialog, used by PopulateAlarmSetupDialog()
		public ArrayList GetAlarmSetupMenuDelegates() 
		{
			// Handler list for the setup dialog menu, passed in this order. DoSetDelay is added
			// twice, so two slider slots share one handler.
			ArrayList mainPanelClickDelegates = new ArrayList();

			// AlarmSetupPanel buttons
			mainPanelClickDelegates.Add(new MultiChangedEventHandler(this.DoAlarmOffOrOn));
			mainPanelClickDelegates.Add(new MultiClickedEventHandler(this.DoSetUpper));
			mainPanelClickDelegates.Add(new MultiClickedEventHandler(this.DoSetLower));
			mainPanelClickDelegates.Add(new MultiChangedEventHandler(this.DoSetDelaySave));
			mainPanelClickDelegates.Add(new MultiClickedEventHandler(this.DoSetDelayButtonClick));
			mainPanelClickDelegates.Add(new ValueChangedEventHandler(this.DoSetDelay));
			mainPanelClickDelegates.Add(new ValueChangedEventHandler(this.DoSetDelay));
			mainPanelClickDelegates.Add(new EventHandler(this.DoSetDelayCancel));
			mainPanelClickDelegates.Add(new EventHandler(this.DoSetDelaySaveAutoPopupClose));
			mainPanelClickDelegates.Add(new MultiChangedEventHandler(this.DoSetNoData));
			mainPanelClickDelegates.Add(new MultiChangedEventHandler(this.DoSetAudible));
			mainPanelClickDelegates.Add(new MultiClickedEventHandler(this.DoSetAudibleButtonClick));
			mainPanelClickDelegates.Add(new MultiClickedEventHandler(this.DoSetAudibleCancelButtonClick));
			mainPanelClickDelegates.Add(new MultiChangedEventHandler(this.DoAlarmSettingsReturn));

			mainPanelClickDelegates.Add(new MultiChangedEventHandler(this.DoLowerboundChanged));
			mainPanelClickDelegates.Add(new EventHandler(this.DoLowerboundCancel));
			mainPanelClickDelegates.Add(new EventHandler(this.DoLowerboundOK));
			
			mainPanelClickDelegates.Add(new MultiChangedEventHandler(this.DoUpperboundChanged));
			mainPanelClickDelegates.Add(new EventHandler(this.DoUpperboundCancel));
			mainPanelClickDelegates.Add(new EventHandler(this.DoUpperboundOK));
			
			return mainPanelClickDelegates;
		}


		/// <summary>
		/// Menu, location and theme are applied only when the dialog is first created. Every call
		/// retitles it, clears and refills the rows from a fresh configuration dataset, resets the
		/// menu buttons and clears any selection state on the buttons.
		/// </summary>
		private void PopulateAlarmSetupDialog(string translatedTitle)
		{
			// Main Dialog

			if( _AlarmSetupDialog == null)
			{
				// Main Dialog

				_AlarmSetupDialog = new Torrimex.Obdatra.Common.UI.NavScrollingGridDialog("AlarmSetupDialog");
				
				_AlarmSetupDialog.Location		= _currentTheme.GetLocation( ThemeLocation.DialogArea );
				_AlarmSetupDialog.DialogMenu   = _DialogMenuController.GetMenu( SystemMenu.AlarmSetup, GetAlarmSetupMenuDelegates() );
				InitialiseAlarmSetupDialog(_FilterString);
				_AlarmSetupDialog.CurrentTheme		= _currentTheme;
			}
			_AlarmSetupDialog.DialogTitle	= translatedTitle;

			// Clear the dialog ready to drop in the new settings

			_AlarmSetupDialog.GridDeleteAllRows();
			_AlarmConfiguration = DataCache.Instance.GetDataSet(typeof(AlarmConfiguration), true) as AlarmConfiguration;
			// Grid rows are added in this view's order but may skip AIS rows, so grid row
			// positions can differ from view positions. That is why GetIndexOfAlarmID searches by
			// ID instead of using the grid index.
			_UserSettableAlarms = new DataView(_AlarmConfiguration.Alarm,_FilterString, "AlarmName ASC", DataViewRowState.CurrentRows);
			if( _UserSettableAlarms != null)
			{
				ClientChannelHandler channelHandler = ClientChannelHandler.Instance;


				foreach(DataRowView alarm in _UserSettableAlarms)
				{

					string alarmID = (string)alarm["AlarmID"];

					// With AIS disabled in the application settings, any alarm whose ID starts
					// with "AIS." is left out of the grid.
					if (!AppSettingsHelper.UseAIS && alarmID.StartsWith("AIS.")) continue;
                    
					string[] alarmSettings = new string[3];
					
					alarmSettings[0] = LT.Get("_alarmName_"+alarmID);

					// Get the measurement units for this channel
					string channelID = alarm["ChannelID"].ToString();
					string unit = string.Empty;	

					// "NA" marks an alarm with no channel. An ID that is missing from the client
					// channels also leaves the unit column blank.
					if (channelID != "NA" && channelHandler.ClientChannels[channelID] != null)
						unit = channelHandler.ClientChannels[channelID].ChannelUnitInfo.CurrentDisplayUnit;

					// workout a measurement type for the extra settings
					if (alarmID == "Anchor" || alarmID == "Nav.Waypoint.Next.XTE")
						unit =  NauticalFormatProvider.Instance.GetUnitInfo("DistanceSmall").CurrentDisplayUnit;


					alarmSettings[1] = unit;

					// "Y" shows On, "N" shows Off, and any other stored value leaves the cell
					// blank.
					string on = (string)alarm["AlarmOn"] == "Y" ? LT.Get("On") : (string)alarm["AlarmOn"] == "N" ? LT.Get("Off") : string.Empty;
					alarmSettings[2] = on;
					_AlarmSetupDialog.GridAddRow(alarmID, alarmSettings);

				}
				_AlarmSetupDialog.GridScrollToTop();
				// Removing before adding keeps a single subscription across repeated calls;
				// removing a handler that is not attached does nothing.
				_AlarmSetupDialog.GridRowSelected -= new Torrimex.Obdatra.Common.UI.GridRowClickedEventHandler(_AlarmSetupDialog_GridRowSelected);
				_AlarmSetupDialog.GridRowSelected += new Torrimex.Obdatra.Common.UI.GridRowClickedEventHandler(_AlarmSetupDialog_GridRowSelected);	
			}
	
			// Every population starts with no row selected, so the buttons are reset to their
			// disabled state.
			InitialiseAlarmSetupDialogMenuButtons();

			
			// Special Case for the anchor - select the anchor row as soon as the dialog displays so the user can go straight to the settings
			//  without trawling through all the other alarms
			if (_FilterString == "AlarmID = 'Anchor'")
			{
				// Row 0 is the anchor because the anchor filter leaves only that row, letting the
				// user go straight to its settings.
				_AlarmSetupDialog.SetRowSelected(0, true, true);
			}
		}

		private void InitialiseAlarmSetupDialogMenuButtons()
		{
			MultiButton offOnBtn = _AlarmSetupDialog.DialogMenu.GetButton("btnOffOn");
			// Child index 2 is the same state SetButtonState chooses for a value that is neither Y
			// nor N.
			offOnBtn.CurrentSelectedChildIndex = 2; //unavailable

			SetButtonImages(offOnBtn);

			MultiButton upperBtn = _AlarmSetupDialog.DialogMenu.GetButton("btnSetUpper");
			upperBtn.AdditionalButtonText = string.Empty;

			SetButtonImages(upperBtn);

			MultiButton lowerBtn = _AlarmSetupDialog.DialogMenu.GetButton("btnSetLower");
			lowerBtn.AdditionalButtonText = string.Empty;

			SetButtonImages(lowerBtn);

			MultiButton sliderBtn = _AlarmSetupDialog.DialogMenu.GetButton("sldSetDelay");
			sliderBtn.AdditionalButtonText = string.Empty;

			SetButtonImages(sliderBtn);

			MultiButton noDataBtn = _AlarmSetupDialog.DialogMenu.GetButton("btnNoData");
			noDataBtn.AdditionalButtonText = string.Empty;

			SetButtonImages(noDataBtn);

			// disable upper, lower, delay, noData until alarm selected
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnSetUpper", false);
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnSetLower", false);
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "sldSetDelay", false);
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnNoData", false);
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnAudible", false);
		}

		/// <summary>
		/// Gives every setting button the value-style background images for normal, hover, pressed
		/// and inactive states.
		/// </summary>
		private void SetButtonImages(MultiButton button)
		{
			// Set toggle colours
			button.KeyNormalBackgroundImage				= "RightMenuBtnValueActiveUp";
			button.KeyMouseHoverBackgroundImage			= "RightMenuBtnValueSelected";
			button.KeyMouseDownBackgroundImage			= "RightMenuBtnValueActiveDown";
			button.KeyInactiveBackgroundImage			= "RightMenuBtnValueInactive";
		}

		#endregion

		#region _AlarmSetupDialog
		/// <summary>
		/// Reloads every button in the setup menu from the newly selected configuration row, or
		/// clears and disables them when no single row is selected.
		/// </summary>
		private void _AlarmSetupDialog_GridRowSelected(object sender, Torrimex.Obdatra.Common.UI.GridRowSelectedEventArgs e)
		{

			FindSelectedAlarmsRowIndex();	

			string setting = string.Empty;
			string setNoData = string.Empty;
			string AudibleSetting = string.Empty;

			if (_DataRowIndex != -1)
			{
				setting				= (string)GetCurrentAlarmSetting("AlarmOn");
				setNoData			= (string)GetCurrentAlarmSetting("AlarmIfNoData");
				// A null or blank AudibleSetting is mapped by SetButtonState to child index 2.
				AudibleSetting		= (string)GetCurrentAlarmSetting("AudibleSetting");

				// get upper and lower chosen settings - converted to user's unit type
				InitialiseUpperAndLowerButtons();

				// get delay - true if settable
				string delaySettable		= (string)GetCurrentAlarmSetting("DelaySettable");
				bool settableDelay				= delaySettable == "Y";

				MultiButton sldDelayBtn	= _AlarmSetupDialog.DialogMenu.GetButton("sldSetDelay");
				if (settableDelay)
				{
					sldDelayBtn.AdditionalButtonText = GetCurrentAlarmSetting("Delay").ToString();
				}
				else
				{
					sldDelayBtn.AdditionalButtonText = string.Empty;
				}

				// get noData - true if settable
				string noDataSettable	= (string)GetCurrentAlarmSetting("AlarmIfNoDataSettable");

				bool setNoDataSettable		= noDataSettable == "Y";

				MultiButton noDataBtn	= _AlarmSetupDialog.DialogMenu.GetButton("btnNoData");
				if (setNoDataSettable)
				{
					noDataBtn.AdditionalButtonText = GetCurrentAlarmSetting("AlarmIfNoData").ToString();
				}
				else
				{
					noDataBtn.AdditionalButtonText = string.Empty;
					// Blanking the no-data value here makes the later SetButtonState call choose
					// child index 2 for an alarm whose no-data flag cannot be set.
					setNoData = string.Empty;
				}


				// enable or disable delay and noData buttons
				SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "sldSetDelay",	settableDelay);
				SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnNoData",		setNoDataSettable);

				SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnAudible",		true);
	
			}
			else
			{
				// no alarm selected - clear the settings
				setting				= string.Empty;
				setNoData			= string.Empty;

				// clear upper and lower settings
				_AlarmSetupDialog.DialogMenu.GetButton("btnSetUpper").AdditionalButtonText = string.Empty;
				_AlarmSetupDialog.DialogMenu.GetButton("btnSetLower").AdditionalButtonText = string.Empty;

				// get delay
				_AlarmSetupDialog.DialogMenu.GetButton("sldSetDelay").AdditionalButtonText = string.Empty;

				//get audible
				_AlarmSetupDialog.DialogMenu.GetButton("btnAudible").AdditionalButtonText = string.Empty;

				// disable upper, lower, delay, noData
				SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnSetUpper", false);
				SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnSetLower", false);
				SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "sldSetDelay",	false);
				SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnNoData",		false);

				SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnAudible", false);

			}

			// The child index is set from the stored value first; the button is then enabled only
			// when that value is exactly Y or N.
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnOffOn",		setting);

			bool enableBtnOffOn	= 	setting == "Y" || setting == "N";
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnOffOn",		enableBtnOffOn);
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnNoData",		setNoData);
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnAudible",		AudibleSetting);
			
			// Clear the dialog's sub-nav on grid selection change
			if (_AlarmSetupDialog.DialogMenu.HasSubpanel)
				_AlarmSetupDialog.DialogMenu.RemoveSubpanel();

		}

		private void FindSelectedAlarmsRowIndex()
		{
			string[] selRowCodes = _AlarmSetupDialog.GridSelectedRowCodes();

			// Only a single selected row counts; a multi-row selection is treated the same as
			// none.
			if (selRowCodes!=null && selRowCodes.Length == 1)
			{
				_CurrentlySelectedAlarmID	= selRowCodes[0];				
				_DataRowIndex			    = GetIndexOfAlarmID(_CurrentlySelectedAlarmID);
			}
			else
			{
				// nothing selected
				_CurrentlySelectedAlarmID	= string.Empty;
				_DataRowIndex			    = -1;
			}

		}

 
		/// <summary>
		/// Compares the first column of each row in the filtered, sorted view with the ID, so
		/// AlarmID must be column 0. The result is a position in that view, which is what
		/// GetCurrentAlarmSetting indexes.
		/// </summary>
		private int  GetIndexOfAlarmID(string id) 
		{
			if (_UserSettableAlarms == null)
				return -1;

			for (int i=0; i < _UserSettableAlarms.Count; i++) 
			{
				if (_UserSettableAlarms[i].Row[0].Equals(id)) 
				{
					return i;
				}
			}
			return -1;
		}
		#endregion



		#region Menu Button Helper methods 

		private int GetButtonState(NavDialog dialog, string panel, string buttonName)
		{
			MultiButton  btn = dialog.DialogMenu.GetButton(buttonName); 
			return btn.CurrentSelectedChildIndex;
		}

		private void SetDialogButtonState(NavDialog dialog, string panel, string button, string selection)
		{			
			// The string overload picks the button's visible child; the bool overload sets whether
			// the button is available.
			SetButtonState(dialog.DialogMenu.GetButton(panel, button), selection);
		}

		private void SetDialogButtonState(NavDialog dialog, string panel, string button, bool enable)
		{
			SetButtonState(dialog.DialogMenu.GetButton(panel, button), enable);
		}

		/// <summary>
		/// "Y" or "None" gives child 0, "N" or "Once" gives child 1, and anything else, including
		/// empty or null, gives child 2. For example, "Once" selects child 1.
		/// </summary>
		private void SetButtonState(MultiButton button, string domainData)
		{
			int childIndex;

			// This assumed that the correct button 
			//  has been previously identified

			if( domainData == "Y" || domainData == "None" )
			{
				// Set first child button of the set invisible
				childIndex	= 0;
			}
			else if( domainData == "N"||domainData == "Once")
			{
				// Set second child button of the set invisible
				childIndex	= 1;
			}
			else
			{
				// Set the third button child of the set to
				// invisible e.g. in the case of +/- button
				childIndex	= 2;
			}

			// Pass the new value for the child button to hide
			button.CurrentSelectedChildIndex = childIndex;

		}

		private void SetButtonState(MultiButton button, bool enable)
		{

			// This assumed that the correct button 
			//  has been previously identified

			if (enable)
			{
				button.State = ButtonState.Valid;
			}
			else
			{
				button.State = ButtonState.Unavailable;
			}

		}

		/// <summary>
		/// Toggles the stored AlarmOn value, ignoring the event data. GetSelectionString turns "Y"
		/// into "N" and anything else, including blank, into "Y".
		/// </summary>
		private void DoAlarmOffOrOn(object sender, MultiChangedEventArgs  e)
		{

			if (_CurrentlySelectedAlarmID.Length > 0 )
			{
				

				string offOn = GetCurrentAlarmSetting("AlarmOn").ToString();
				string selection = GetSelectionString(offOn);
				// Radar guard zone switches take a 1 or 0 value rather than Y or N.
				int radarGZOnOffValue = (selection == "Y") ? 1: 0;

                bool alarmOn = radarGZOnOffValue == 1;

				// The button is redrawn only if the cache write succeeds. The radar, AIS and
				// anchor updates and the grid cell text below run either way.
				if (UpdateAlarmConfigurationDataSet("AlarmOn", selection))
 				{	
					SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnOffOn", selection);

				} 

				// For the Radar Guard Zone 1 and 2 Alarms we need to ensure the radar 
				// system is also updated with the new settings


				if (_CurrentlySelectedAlarmID.Contains("Radar.GuardZone"))
                {
					// Any guard-zone ID other than exactly "Radar.GuardZone1" is sent to zone 2.
					int guardZoneNumber = (_CurrentlySelectedAlarmID == "Radar.GuardZone1") ? 0: 1;
					if (guardZoneNumber == 0)
					{
						SharedModuleManager.RadarHandler.GZ1On = Convert.ToByte(radarGZOnOffValue);
					}
					else
					{
						SharedModuleManager.RadarHandler.GZ2On = Convert.ToByte(radarGZOnOffValue);
					}

				}


				// change in status of ais proximity or lost ship causes those settings to change in the ais settings
				if (_CurrentlySelectedAlarmID.Contains("AIS.LostAISObject"))
                {
					SharedModuleManager.AISHandler.LostShipAlarmOn = alarmOn;
				}
				if (_CurrentlySelectedAlarmID.Contains("AIS.Proximity"))
                {
					SharedModuleManager.AISHandler.ProximityAlarmOn = alarmOn;
				}
                if (_CurrentlySelectedAlarmID.Contains("AIS.DangerousAISObject"))
                {
                    SharedModuleManager.AISHandler.DangerousShipAlarmOn = alarmOn;
                }

				

				
				// change in status of anchor alarm on page causes zone to be created
				else if (_CurrentlySelectedAlarmID == "Anchor")
                {
					if (selection == "Y")
					{
						// create anchor zone - use last position with the current distance  for anchor alarm?
						double? distance = GetCurrentAlarmLowerOrUpperLimitSetting("InvariantUpperLimit");
						if (distance.HasValue)
						{
							SharedModuleManager.AnchorHandler.AnchorPointCreate(distance.Value);
						}
					}
					else
					{
						SharedModuleManager.AnchorHandler.AnchorPointDelete();
					}
				}

				string onOff = (selection == "Y") ? LT.Get("On") : LT.Get("Off");		
								
				// Uses the grid's selected row, not _DataRowIndex, because the two orders can
				// differ when AIS rows are skipped.
				_AlarmSetupDialog.GridSetCellText(_AlarmSetupDialog.GridCurrentSelectedRowIndex, 2, onOff );

			}

		}

		
		[EventHandler(typeof(AnchorEventArgs), true)]
		public void OnAnchorEvent(Guid userObjectID, Torrimex.Obdatra.VoyageControl.AnchorEventEnum type)
		{
			string selection = null;
			switch (type)
			{
					
				case Torrimex.Obdatra.VoyageControl.AnchorEventEnum.AnchorDropped : 
					// Anchor dropped 
					// Anchor Alarm was switched on by VoyageInterface


					selection = "Y";
					break;

				case Torrimex.Obdatra.VoyageControl.AnchorEventEnum.AnchorHome : 
					// Anchor Heaved Home									
					// Anchor Alarm was switched off by VoyageInterface
					selection = "N";
					break;

                default:
				break;
			}
    
            if (selection != null && _AlarmSetupDialog != null && _CurrentlySelectedAlarmID == "Anchor")
            {    
				SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnOffOn", selection);
									
				string onOff = (selection == "Y") ? LT.Get("On") : LT.Get("Off");		
								
				_AlarmSetupDialog.GridSetCellText(_AlarmSetupDialog.GridCurrentSelectedRowIndex, 2, onOff );
            }
		}




		
		/// <summary>
		/// Parses the committed value, converts it to invariant units with the conversion that
		/// matches the alarm type, stores it, and redraws both limit buttons from the refreshed
		/// view.
		/// </summary>
		private void UpdateUpperbound(string val)
		{
			double? upper = default(double?);			
			AlarmSetUpper(val);


			if (_CurrentlySelectedAlarmID == "Anchor")
			{
				// convert to nm for anchor or XTE
				upper = GetInvariantValueDistanceSmall(this._CurrentTempAlarmUpperLimit);
				if (upper.HasValue)
				{
					// update settings
					AnchorHandler anchorHandler = SharedModuleManager.AnchorHandler;
					UpdateAlarmConfigurationDataSet("InvariantUpperLimit", upper);
				
					// if it is actively in use, update the setting..
					if (anchorHandler.AnchorID != Guid.Empty)
					{
						anchorHandler.SetAnchorZone(anchorHandler.AnchorID, upper.Value);
					}
				}
			}
			
			else
			{
				if (_CurrentlySelectedAlarmID == "Nav.Waypoint.Next.XTE")
					upper = GetInvariantValueDistanceSmall(this._CurrentTempAlarmUpperLimit);
				else
					upper  = GetInvariantValue(this._CurrentTempAlarmUpperLimit);

				if (upper.HasValue)
				{
					UpdateAlarmConfigurationDataSet("InvariantUpperLimit", upper);
				}
			}

			InitialiseUpperAndLowerButtons();
		}

		/// <summary>
		/// Always converts through the selected alarm's channel measurement type; when that
		/// conversion has no value, nothing is stored.
		/// </summary>
		private void UpdateLowerbound(string val)
		{			
			AlarmSetLower(val);			
			double? lower	= GetInvariantValue(this._CurrentTempAlarmLowerLimit);
			if(lower.HasValue)
			{
				UpdateAlarmConfigurationDataSet("InvariantLowerLimit", lower);
			}
			
			InitialiseUpperAndLowerButtons();
		}



		private void AlarmSetUpper(string upperLimit)
		{
			// Callers pass an int's ToString, so the parse always succeeds; any other text would
			// make Convert throw.
			this._CurrentTempAlarmUpperLimit =  Convert.ToInt32(upperLimit);
		}


		private void AlarmSetLower(string lowerLimit)
		{
			this._CurrentTempAlarmLowerLimit =  Convert.ToInt32(lowerLimit);
		}

		/// <summary>
		/// Returns null when nothing is selected. Otherwise it returns the raw column value, which
		/// is DBNull for an empty column.
		/// </summary>
		private object GetCurrentAlarmSetting(string settingName)
		{
			object val = null;
			if (_DataRowIndex != -1)
				val= _UserSettableAlarms[_DataRowIndex][settingName];

			return val;
		}


		private double? GetCurrentAlarmLowerOrUpperLimitSetting(string settingName)
		{
			object val = null;
			double? userVal = null;
			
			if (_DataRowIndex != -1) 
			{ 
				// convert distance small for xte and anchor only

				if (_CurrentlySelectedAlarmID == "Anchor")
				{
					val= _UserSettableAlarms[_DataRowIndex][settingName];
					userVal = GetValueInCurrentDistanceSmallUnits(Convert.ToDouble(val));
				}
				else
				{

					val= _UserSettableAlarms[_DataRowIndex][settingName];
					if (_CurrentlySelectedAlarmID == "Nav.Waypoint.Next.XTE" )
						userVal = GetValueInCurrentDistanceSmallUnits(Convert.ToDouble(val));
					else
						userVal = GetValueInCurrentUnits(Convert.ToDouble(val));
				}
			}
			return userVal;
		}


		private void InitLowerUpper()
		{
			// Both limits are read even when only one is settable. Value throws if the conversion
			// returned null, and Convert.ToInt32 rounds halves to even, e.g. 12.5 gives 12 and
			// 13.5 gives 14.
			_lower	= Convert.ToInt32(GetCurrentAlarmLowerOrUpperLimitSetting("InvariantLowerLimit").Value);
			_upper	= Convert.ToInt32(GetCurrentAlarmLowerOrUpperLimitSetting("InvariantUpperLimit").Value);
		}



		#region DoSetLower

		/// <summary>
		/// An Adaptaion of Multibutton displays a slider box with the current value set and many values to increment/decrement
		/// The values shown are rotated about the nav lines to give an equal number to go up/down.
		/// Clicking OK calls DoLowerboundOK which sets the value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private			void		DoSetLower			(object sender, EventArgs e)
		{
			InitLowerUpper();
			MultiButton        setMultiButton       = (MultiButton)sender;
			// Seeds the popup with the stored lower limit in display units.
			setMultiButton.UpDownValue					= _lower.ToString();
			
		}

		private void DoLowerboundChanged(object sender, MultiChangedEventArgs e)
		{
			// Get the specific data for the step buttons on the lowerbound screen
			// work out if the user wants to step up or down and then determine the new value	


			MultiButton  setMultiButton			= (MultiButton)sender;
			// Domain data is a direction prefix, a '|' and a step, e.g. "UP|5". Any prefix other
			// than "UP|" steps down, and the text after the first '|' must parse as an int.
			string stepData						= e.EventTemplate.DomainData;
			bool up								= stepData.StartsWith("UP|");
			stepData							= stepData.Substring(stepData.IndexOf('|') + 1);
			int upDown							= int.Parse(stepData);

			if(IsAngle())
			{
				// angle, go round about the nav lines
				if(!up)
				{
					_lower = _lower - upDown;
					// Headings wrap once around 0-359. For example, 5 stepped down by 10 gives -5
					// and then 355, and 350 stepped up by 20 gives 370 and then 10.
					if (_lower < 0)
					{
						_lower = 360 + _lower;
					}
					
				}
				else
				{
					_lower = _lower + upDown;
					if (_lower > 359)
					{
						_lower = _lower - 360;
					}
				}
			}
			else
			{
				// distance, don't go past nav lines

				if(!up)
				{
					// Distances have no floor when stepping down.
					_lower = _lower - upDown;
				}
				else
				{
					// The test is made before the step is added. For example, lower 9, upper 10
					// and step 5 give 14.
					if (_lower < _upper)
					{
						_lower = _lower + upDown;
					}
				}
			}
			setMultiButton.UpDownValue					= _lower.ToString();
			
		}

		/// <summary>
		/// manage the cancel button, not required for this dialog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private			void DoLowerboundCancel			(object sender, EventArgs e)
		{

		}

		
		/// <summary>
		/// Manage the ok button, storing the chosen lower bound
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private			void DoLowerboundOK				(object sender, EventArgs e)
		{
			// Commits the working value. Cancel leaves the stored limit alone, and the next popup
			// reseeds from storage.
			UpdateLowerbound(_lower.ToString());
		}

		#endregion


		#region DoSetUpper

		/// <summary>
		/// An Adaptaion of Multibutton displays a slider box with the current value set and many values to increment/decrement
		/// The values shown are rotated about the nav lines to give an equal number to go up/down.
		/// Clicking OK calls DoUpperboundOK which sets the value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private			void		DoSetUpper			(object sender, EventArgs e)
		{
			InitLowerUpper();
			MultiButton setMultiButton				= (MultiButton)sender;
			// Seeds the popup with the stored upper limit in display units.
			setMultiButton.UpDownValue				= _upper.ToString();
		}

		/// <summary>
		/// Manage the +/- buttons to change the upper bound
		/// Angles are wrapped around the "nav lines", distances are kept above the lower bound
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private	void DoUpperboundChanged(object sender, MultiChangedEventArgs e)
		{

			// Get the specific data for the step buttons on the upperbound screen
			// work out if the user wants to step up or down and then determine the new value	


			MultiButton  setMultiButton			= (MultiButton)sender;
			string stepData						= e.EventTemplate.DomainData;
			bool up								= stepData.StartsWith("UP|");
			stepData							= stepData.Substring(stepData.IndexOf('|') + 1);
			int upDown							= int.Parse(stepData);

			if(IsAngle())
			{
				// angle, go round about the nav lines
				if(up)
				{
					_upper = _upper + upDown;
					// Same single wrap as the lower bound, e.g. 355 stepped up by 10 gives 365 and
					// then 5.
					if (_upper > 359)
					{
						_upper = _upper - 360;
					}
				}
				else
				{
					_upper = _upper - upDown;
					if (_upper < 0)
					{
						_upper = 360 + _upper;
					}
					
				}
			}
			else
			{
				// distance, don't go past nav lines

				if(up)
				{
					_upper = _upper + upDown;
				}
				else
				{
					// Checked before subtracting, so the result can fall below _lower by up to one
					// step.
					if (_upper > _lower)
					{
						_upper = _upper - upDown;
					}
				}
			}
			setMultiButton.UpDownValue					= _upper.ToString();
		}

		/// <summary>
		/// managing the cancel button.  Not required for this dialog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private	void DoUpperboundCancel(object sender, EventArgs e)
		{

		}
		
		/// <summary>
		/// Manage the ok button, storing the chosen upper bound
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private	void DoUpperboundOK				(object sender, EventArgs e)
		{
			// Commits the working upper value. For anchor alarms this also resizes an active
			// anchor zone.
			UpdateUpperbound(_upper.ToString());
		}
		#endregion DoSetUpper


		private bool IsAngle()
		{
			// Heading alarms are stepped as degrees that wrap at 360; every other alarm is treated
			// as a distance.
			return(_CurrentlySelectedAlarmID.StartsWith("Vessel.Heading."));
		}



		#region Delay Slider Dialog 

		// Time after which slider value changes are ignored
		private DateTime _SliderCancelTime;
		

		/// <summary>
		/// Back up time of when this slider should be dead.
		/// </summary>
		private void StartSlider() 
		{
			// One year ahead stands in for no end while the popup is open.
			_SliderCancelTime = DateTime.Now.AddYears(1);
		}

		/// <summary>
		/// Marks the slider as dead from now on.
		/// </summary>
		private void CancelSlider() 
		{
			// Value changes stamped after this moment are ignored, so late events from a closed
			// slider do not overwrite the restored text.
			_SliderCancelTime = DateTime.Now;
		}

		private bool SliderStillActive(ValueChangedEventArgs e)
        {
            return e.TimeStamp < _SliderCancelTime;
        }

		private void DoSetDelaySave(object sender, MultiChangedEventArgs e)
		{
			
			MultiButton multiButton =  _AlarmSetupDialog.DialogMenu.GetButton("sldSetDelay");

			// The slider value is cast to int and saved; the button text changes only if the cache
			// write succeeds.
			int delayvalue	= (int)multiButton.SliderValue;

			if (UpdateAlarmConfigurationDataSet("Delay", delayvalue))
			{
				multiButton.AdditionalButtonText = delayvalue.ToString();

			}
		}

		private void DoSetDelayButtonClick(object sender, EventArgs e)
		{
			// started
			StartSlider();

			if (this.EditAlarmStarted != null)
				EditAlarmStarted(this, null);

			object value = GetCurrentAlarmSetting("Delay");

			// delay uses the multi button slider
			MultiButton currentDelayButton =  _AlarmSetupDialog.DialogMenu.GetButton("sldSetDelay");
						
			// Loads the stored delay into the slider and its text. The cast to int needs the
			// column to hold a boxed Int32.
			currentDelayButton.AdditionalButtonText = value.ToString();
			currentDelayButton.SliderValue = (int)value;

		}

		/// <summary>
		/// Only previews the slider value in the button text; saving happens in DoSetDelaySave or
		/// DoSetDelaySaveAutoPopupClose.
		/// </summary>
		private void DoSetDelay(object sender, ValueChangedEventArgs e)
		{
			// if slider has closed, ignore
			if (SliderStillActive(e))
			{					
				MultiButton multiButton =  _AlarmSetupDialog.DialogMenu.GetButton("sldSetDelay");
				int delayvalue = (int)multiButton.SliderValue;
				
				multiButton.AdditionalButtonText = delayvalue.ToString();
				
			}
		}
		
		private void DoSetDelayCancel(object sender, EventArgs e)
		{
			CancelSlider();
			// Marks the slider dead first, then restores the text from the stored delay.
			ResetDelaySlider();
		}

		private void DoSetDelaySaveAutoPopupClose(object sender, EventArgs e)
		{
			// save the delay, then close the popup and go back to the main dialog

			MultiButton multiButton =  _AlarmSetupDialog.DialogMenu.GetButton("sldSetDelay");

			int delayvalue	= (int)multiButton.SliderValue;

			// Saves like DoSetDelaySave, then always raises EditAlarmEnded so the popup closes
			// even if the save failed.
			if (UpdateAlarmConfigurationDataSet("Delay", delayvalue))
			{
				multiButton.AdditionalButtonText = delayvalue.ToString();
			}

			// automatically popup close
			if (this.EditAlarmEnded != null)
				EditAlarmEnded(this, null);
		}
		private void DoSetNoData(object sender, MultiChangedEventArgs  e)
		{
			if (_CurrentlySelectedAlarmID.Length > 0 )
			{
				
				string setNoData = GetCurrentAlarmSetting("AlarmIfNoData").ToString();
				// Toggles the stored no-data flag the same way as DoAlarmOffOrOn: "Y" becomes "N"
				// and anything else becomes "Y".
				string selection = GetSelectionString(setNoData);
				if (UpdateAlarmConfigurationDataSet("AlarmIfNoData", selection))
				{	
					SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnNoData", selection);
				}
				
				

			}
		}

		private void DoSetAudible(object sender, MultiChangedEventArgs  e)
		{

			if (_CurrentlySelectedAlarmID.Length > 0 )
			{
				// get unsaved current setting
				string selection = e.EventTemplate.DomainData;

				// try to update the dataset, if it fails restore the gui from the saved setting
				if (!UpdateAlarmConfigurationDataSet("AudibleSetting", selection))
				{	
					// get saved current setting
					string AudibleSetting			= (string)GetCurrentAlarmSetting("AudibleSetting");

					// update gui with saved value
					SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnAudible",		AudibleSetting);
				}
			}

			// Raised even when no alarm is selected, so the popup always closes.
			if (this.EditAlarmEnded != null)
				EditAlarmEnded(this, null);

		}

		private void DoSetAudibleButtonClick(object sender, EventArgs e)
		{
			// alarms has multiple "onBackUp" methods - if you leave the "new" "ok" button quick
			// then you could activate more than one event at once if you have one for each.  Just 
			// use one - seems the simplest way out!
			if (this.EditAlarmStarted != null)
			EditAlarmStarted(this, null);
		}

		private void DoSetAudibleCancelButtonClick(object sender, EventArgs e)
		{
			if (this.EditAlarmEnded != null)
				EditAlarmEnded(this, null);
		}
		

		/// <summary>
		/// This method is for the cancel button on the Delay Dialog Popup (aka new alarm delay slider).
		/// </summary>
		private void ResetDelaySlider()
		{
			// Reads the still-stored delay from the view, since cancelling writes nothing.
			object value =  GetCurrentAlarmSetting("Delay");
 
			MultiButton multiButton =  _AlarmSetupDialog.DialogMenu.GetButton("sldSetDelay");
			multiButton.AdditionalButtonText = value.ToString(); 

			
		}





		private string GetSelectionString(string selection)
		{
			if (selection == "Y")
				return "N";
			else
				return "Y";
		}

		private void DoAlarmSettingsReturn(object sender, MultiChangedEventArgs e)
		{
			DoAlarmSettingsReturn();
		}

		/// <summary>
		/// For the cross key menu navigation module
		/// </summary>
		public override void HandleCrossKey()
		{
			// The cross key leaves the alarm log itself through the same path as the Return
			// button.
			DoReturn();
		}

		private void DoAlarmSettingsReturn()
		{
			// Closes whichever dialog the dialog manager currently has open, which is the setup
			// dialog while it is shown.
			DialogManager.CloseDialog();
		}
		/// <summary>
		/// Converts from the user's small-distance unit to invariant, for the anchor and
		/// cross-track limits.
		/// </summary>
		private double? GetInvariantValueDistanceSmall(double valueToConvert)
		{
			IUnitConversionInformation unitInfo = NauticalFormatProvider.Instance.GetUnitInfo("DistanceSmall");
		
			return unitInfo.ConvertToInvariant(valueToConvert);
		}

		private double? GetInvariantValue(double valueToConvert)
		{

			if (ClientChannelHandler.Instance.ClientChannels != null) 
			{
			
				// The channel is looked up by the alarm ID, so the selected alarm ID must also
				// name a channel. If ClientChannels is null the result is null and the caller
				// stores nothing.
				IClientChannel channel = ClientChannelHandler.Instance.ClientChannels.GetChannelID(this._CurrentlySelectedAlarmID);
			
				IUnitConversionInformation unitInfo = NauticalFormatProvider.Instance.GetUnitInfo(channel.MeasurementType);
			
				return unitInfo.ConvertToInvariant(valueToConvert);
			}
			return new double?();
		}

		private double? GetValueInCurrentDistanceSmallUnits(double valueToConvert)
		{
			// Inverse of GetInvariantValueDistanceSmall, used when displaying anchor and
			// cross-track limits.
			IUnitConversionInformation unitInfo = NauticalFormatProvider.Instance.GetUnitInfo("DistanceSmall");
			return unitInfo.ConvertFromInvariant(valueToConvert);
		}

		private double? GetValueInCurrentUnits(double valueToConvert)
		{
			if (ClientChannelHandler.Instance.ClientChannels != null) 
			{
				// Inverse of GetInvariantValue, from the channel's invariant unit to its current
				// display unit.
				IClientChannel channel = ClientChannelHandler.Instance.ClientChannels.GetChannelID(this._CurrentlySelectedAlarmID);
				IUnitConversionInformation unitInfo = NauticalFormatProvider.Instance.GetUnitInfo(channel.MeasurementType);				
				return unitInfo.ConvertFromInvariant(valueToConvert);
			}
			return new double?();
		}

		/// <summary>
		/// Shows each settable limit rounded to a whole number and blanks the text of non-settable
		/// ones. When conversion yields no value, the previous text stays.
		/// </summary>
		private void InitialiseUpperAndLowerButtons()
		{
			MultiButton btn = null;

			// get upper chosen settings - converted to user's unit type

			string upperSettable		= (string)GetCurrentAlarmSetting("UpperSettable");
			bool settableUpper				= upperSettable == "Y";

			btn							= _AlarmSetupDialog.DialogMenu.GetButton("btnSetUpper");
			
			if (settableUpper)
			{
				double? upper				= GetCurrentAlarmLowerOrUpperLimitSetting("InvariantUpperLimit");

				if (upper.HasValue)
				{
					// Math.Round rounds halves to even, e.g. 2.5 shows as 2 and 3.5 as 4.
					btn.AdditionalButtonText	= Convert.ToString(Math.Round(upper.Value));
				}
			}
			else
			{
				btn.AdditionalButtonText	= string.Empty;
			}

			// get lower chosen settings - converted to user's unit type
			
			string lowerSettable		= (string)GetCurrentAlarmSetting("LowerSettable");
			bool settableLower				= lowerSettable == "Y";

			btn							= _AlarmSetupDialog.DialogMenu.GetButton("btnSetLower");
			
			if (settableLower)
			{
				double? lower				= GetCurrentAlarmLowerOrUpperLimitSetting("InvariantLowerLimit");

				if (lower.HasValue)
				{
					btn.AdditionalButtonText	= Convert.ToString(Math.Round(lower.Value));
				}
			}
			else
			{
				btn.AdditionalButtonText	= string.Empty;
			}
			
			// enable or disable upper and lower buttons
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnSetUpper",	settableUpper);
			SetDialogButtonState(_AlarmSetupDialog, "AlarmSetupPanel", "btnSetLower",	settableLower);
		}


		private bool UpdateRadarGuardZone1OnOffSettings()
		{

			IDictionary updates  = new ListDictionary();
			// Copies the radar handler's zone 1 state into the configuration row with the fixed
			// ID, independent of the current selection; a value of 1 means on.
			string onOff = SharedModuleManager.RadarHandler.GZ1On == 1 ? "Y" : "N";

			updates.Add("AlarmOn", onOff); 
            
			try
			{
				DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[]{"Radar.GuardZone1"}, updates));
			} 
			catch (Exception cacheUpdateException)
			{
				ExceptionManager.Publish(cacheUpdateException);
				return false;
			}
            
			// The view is rebuilt after the write, as for any other configuration update.
			RefreshData();
			return true;
		}

		private bool UpdateRadarGuardZone2OnOffSettings()
		{

			IDictionary updates  = new ListDictionary();
			// Same as zone 1, but reads zone 2 and writes the "Radar.GuardZone2" row.
			string onOff = SharedModuleManager.RadarHandler.GZ2On == 1 ? "Y" : "N";
            
			updates.Add("AlarmOn", onOff); 
            
			try
			{
				DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[]{"Radar.GuardZone2"}, updates));
			} 
			catch (Exception cacheUpdateException)
			{
				ExceptionManager.Publish(cacheUpdateException);
				return false;
			}
            
			RefreshData();
			return true;
		}


		/// <summary>
		/// Writes one column of the selected alarm's configuration row, keyed by
		/// _CurrentlySelectedAlarmID, through the data cache. A cache error is published and
		/// returns false without touching the view; on success the view is rebuilt so later reads
		/// see the new value.
		/// </summary>
		private bool UpdateAlarmConfigurationDataSet(string columnName, object columnValue)
		{
			IDictionary updates  = new ListDictionary();
            
			updates.Add(columnName, columnValue); 
            
			try
			{
				DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[]{this._CurrentlySelectedAlarmID}, updates));
			} 
			catch (Exception cacheUpdateException)
			{
				ExceptionManager.Publish(cacheUpdateException);
				return false;
			}
            
			RefreshData();
			return true;
		}


		/// <summary>
		/// Fetches a fresh configuration dataset and rebuilds the view with the same filter and
		/// sort, so _DataRowIndex stays valid unless the written column changes which rows pass the
		/// filter.
		/// </summary>
		public void RefreshData()
		{
                          
			_AlarmConfiguration = DataCache.Instance.GetDataSet(typeof(AlarmConfiguration), true) as AlarmConfiguration;
			_UserSettableAlarms = new DataView(_AlarmConfiguration.Alarm,_FilterString, "AlarmName ASC", DataViewRowState.CurrentRows);
		}
		#endregion
		



		#endregion

		#region Load alarm log load and event handlers

		private void UpdateRadarGuardZoneAlarmRecords()
		{
			// Each sync already catches cache errors; this catch also swallows any other exception
			// from either one.
			try
			{
				UpdateRadarGuardZone1OnOffSettings();
				UpdateRadarGuardZone2OnOffSettings();
			}
			catch
			{}
		}


		#region LoadGrid()
		/// <summary>
		/// Rebuilds the log grid, at most once per second unless a caller first clears
		/// disallowReload. Each call clamps _currentRowIndex into range, draws up to nine rows from
		/// it and disables Acknowledge because the rows are recreated.
		/// </summary>
		public void LoadGrid()
		{

			// Does not reload if within the 1 second window.
			if (disallowReload)
				return;

			try 
			{
				string[] gridData = new string[5];

				// Keep a reference to the dataset - this prevents the dataset from being removed
				// from the internal cache while we are using it
		
				AlarmLog alarmLog	= (AlarmLog) DataCache.Instance.GetDataSet(typeof(AlarmLog), true);

				// The New filter shows only triggered alarms; any other filter shows the whole
				// log.
				string filterstring = (_currentFilter == AlarmLogFilter.New) ? "AlarmState = 'Triggered'" : string.Empty; 

				// Newest first, so index 0 is the most recent event.
				DataView dataview	= new DataView(alarmLog.Tables["AlarmEventLog"], filterstring, "AlarmTriggeredDateTime DESC", DataViewRowState.CurrentRows);
				
				int alarmLogCount	= dataview.Count;
			
				_grid.SuspendLayout();
				_grid.DeleteAllRows();

				Color foreColor = Color.Empty;

				if (alarmLogCount > 0)
				{
					DateTime alarmTriggeredDateTime;

					// current index is the last element in the list that we need to display
					int currentIndex			= -1;

					// index at the bottom ~= this.currentpage * NUM_ROWS_IN_PAGE
					int indexAtBottom			= alarmLogCount - 1;


					// if -1, set current index to the size of the grid
					if (_currentRowIndex == -1 || _currentRowIndex > indexAtBottom ) 
					{
						_currentRowIndex	= indexAtBottom;
					}

					// With eight rows or fewer, rows run from _currentRowIndex to the end; with 5
					// rows and _currentRowIndex 2 that is indexes 2 through 4.
					if (alarmLogCount <= NUM_ROWS_IN_PAGE) 
					{
						// Start at first row, fill the grid
						currentIndex = indexAtBottom;
					}
					else 
					{
						// For example, with 20 rows: start 8 gives last index 16, so rows 8
						// through 16 are shown; start 15 gives 23, clamped to 19.
						currentIndex = _currentRowIndex + NUM_ROWS_IN_PAGE;
						if (currentIndex > indexAtBottom) 
						{
							currentIndex = indexAtBottom;
						}
					}

					if (currentIndex == -1) 
					{
						currentIndex = _currentRowIndex + NUM_ROWS_IN_PAGE;
					}

					for(int index = _currentRowIndex; index <= currentIndex; index++)
					{
											
						// Convert the AlarmEvent DateTime value to local format for display
						alarmTriggeredDateTime	= (DateTime)dataview[index]["AlarmTriggeredDateTime"];
						// A current TimeLocal unit of "12L" selects the 12-hour clock with AM/PM;
						// anything else selects 24-hour time.
						string currentTimeFormat = NauticalFormatProvider.Instance.GetUnitInfo("TimeLocal").CurrentUnit == "12L" ? "hh:mm tt" : "HH:mm";
						// Formatting goes through NauticalFormatProvider, which handles the date
						// part's custom specifier.
						gridData[0]				= String.Format(NauticalFormatProvider.Instance, "{0:ns.DateLocal} {1:" + currentTimeFormat + "}", alarmTriggeredDateTime, alarmTriggeredDateTime);
						
						// alarm Priority (aka alarm level)
						string alarmPriority	= dataview[index]["AlarmLevel"].ToString();
						
						// The level text is translated for the Category column and also names the
						// colour for active rows below.
						gridData[1]				= LT.Get(alarmPriority);


						// The translated message ID is a composite format string, and the
						// '|'-separated AlarmValues fill its placeholders. For example, "{0} {1}"
						// with "3|m" gives "3 m". A template needing more values than are present
						// throws, and the catch below shows an error row.
						gridData[2]				= string.Format(LT.Get(dataview[index]["AlarmMessageID"].ToString()), dataview[index]["AlarmValues"].ToString().Split('|')).Replace("|", " ");

						gridData[3]				= dataview[index]["AlarmChannelName"].ToString();
					
						gridData[4]				= dataview[index]["AlarmAction"].ToString();


					

						bool alarmActive		= (dataview[index]["AlarmState"].ToString() == "Triggered");


						// Only triggered rows are coloured; the rest keep the grid's default
						// colour.
						foreColor				= alarmActive ? Color.FromName(alarmPriority)	: Color.Empty; 


						string idCombination	= dataview[index]["AlarmID"].ToString();

						string[] alarmValues	= dataview[index]["AlarmValues"].ToString().Split('|');
						// Dynamic alarms get their first value appended to the ID, so the ID part
						// DoAcknowledge raises names that specific instance, e.g. ID "X" with
						// values "5|..." gives "X5".
						if (Torrimex.Obdatra.Alarm.Common.AlarmDynamicList.IsDynamic(idCombination) && alarmValues.Length > 0)
						{
							idCombination	+= alarmValues[0];
						}
						string rowCode		    = idCombination + "_" + dataview[index]["AlarmEventID"].ToString();

						_grid.AddRow(rowCode, gridData, alarmActive, foreColor, Color.Empty);
					} 
				}

				_grid.ResumeLayout();
				
				dataview              = null;
				alarmLog              = null;
				
				// Recreating the rows clears any selection, so Acknowledge is disabled until a row
				// is picked again.
				if(DialogMenu != null)
					DialogMenu.GetButton("btnAcknowledge").State = ButtonState.Unavailable;

			} 
			catch(Exception dataEx) 
			{
				// Something has gone wrong
				_grid.ResumeLayout();
				// The error row goes in at the top and holds the time, a fixed label and the
				// exception message.
				string[] gridErrRow = new string[] {DateTime.Now.ToString(),"Log load error", dataEx.Message, "", "" };
				_grid.AddRowAt("error",gridErrRow,0);
			}

			_grid.ScrollToTop();
		
			// The one-second block is set even after a failed load.
			disallowReload = true;
			_reloadTimer.Start();

		}
		#endregion
		
		
		#region _grid_RowSelected
		private void _grid_RowSelected(object sender, Torrimex.Obdatra.Common.UI.GridRowSelectedEventArgs e)
		{
			// Acknowledge is available only while at least one row is selected.
			if (_grid.SelectedRowCodes().Length == 0)
			{
				DialogMenu.GetButton("btnAcknowledge").State = ButtonState.Unavailable;
				return;
			}

			DialogMenu.GetButton("btnAcknowledge").State = ButtonState.Valid;
		}
		#endregion


		#region _reloadTimer_Elapsed( ... )
		
		private void _reloadTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) 
		{
			// Stopped at once so the one-second block is lifted a single time per load.
			_reloadTimer.Stop();
			disallowReload = false;
		}
		#endregion
		#endregion


		#region key down (General Keys) [Mandatory]
		/// <summary>
		/// base.OnKeyDown is not called, so KeyDown subscribers see none of these keys. F2 to F8
		/// all leave the log, and the arrow keys do nothing here.
		/// </summary>
		protected override void OnKeyDown( KeyEventArgs e )
		{
			switch( e.KeyCode )
			{
				//Function Key Functions

				// cancel function is not as per guideline.
				case Keys.F2 : 
				case Keys.F3 : 
				case Keys.F4 : 
				case Keys.F5 : 
				case Keys.F6 : 
				case Keys.F7 : 
				case Keys.F8 : 
					DoReturn();
					break;
			
				// Cross Key Functions
				case Keys.Left : 
					break;
				case Keys.Up : 
					break;
				case Keys.Right : 
					break;
				case Keys.Down : 
					break;
			}
		}
		#endregion

		

		#region cached data set changed helpers
        [EventHandler(typeof(CachedDataSetUpdatedEventArgs), true)]
        public void OnCachedDataSetUpdatedEventArgs(string datasetName)
        {
			

			// Only an AlarmLog dataset update reloads the grid. The block is cleared first so the
			// new data appears at once.
			if (datasetName==typeof(AlarmLog).FullName)
			{
				disallowReload = false;
				LoadGrid();
			}
		}

		#endregion
	}
}
