/*
 * Lays out MultiButtons as equal-height soft keys and turns their clicks into named events. A
 * Plain button reports itself, a Toggle reports its other choice, and every other kind opens a
 * subpanel that covers the menu until OK, Cancel or a choice closes it. MenuController builds a
 * menu from fixed definition strings, then walks a binding string and combines the handler at the
 * same position in the caller's list onto that button's named event, so the list must follow the
 * binding order exactly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.UI;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Obdatra.Common.UI
{
	public enum SystemMenu
	{
		AlarmLog,
		AlarmSetup
	}

	/// <summary>
	/// The column of soft keys beside a dialog. A toggle raises MultiChanged with its next choice; a choice,
	/// stepper or slider button opens a subpanel over the menu, raising MultiClicked, then its choices,
	/// steps or slider values, then OK or Cancel.
	/// </summary>
	public class SoftKeyMenu : Panel
	{
		private const int SubpanelRowHeight = 44;

		/// <summary>
		/// For example "AlarmLogPanel"; GetButton with another panel name returns null.
		/// </summary>
		private readonly string _panelName;
		private readonly List<MultiButton> _buttons = new List<MultiButton>();
		private Panel _subpanel;

		internal SoftKeyMenu(string panelName)
		{
			_panelName = panelName;
			BackColor = Color.Black;
		}

		public bool HasSubpanel
		{
			get { return _subpanel != null; }
		}

		public MultiButton GetButton(string name)
		{
			// Null when no button has that name.
			return _buttons.Find(button => button.Name == name);
		}

		public MultiButton GetButton(string panel, string name)
		{
			return panel == _panelName ? GetButton(name) : null;
		}

		/// <summary>
		/// Does nothing when no subpanel is open.
		/// </summary>
		public void RemoveSubpanel()
		{
			if (_subpanel != null)
			{
				Controls.Remove(_subpanel);
				_subpanel.Dispose();
				_subpanel = null;
			}
		}

		internal void Add(MultiButton button)
		{
			// Every added button's Click goes through ButtonClicked, which dispatches on its Kind.
			button.Click += ButtonClicked;
			_buttons.Add(button);
			Controls.Add(button);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			for (int index = 0; index < _buttons.Count; index++)
			{
				_buttons[index].SetBounds(0, index * Height / _buttons.Count, Width, Height / _buttons.Count);
			}
		}

		private void ButtonClicked(object sender, EventArgs e)
		{
			MultiButton button = (MultiButton)sender;
			switch (button.Kind)
			{
				case ButtonKind.Plain:
					// A Plain button reports its own text with its Name as DomainData.
					button.Raise("Changed", new MultiChangedEventArgs(new ButtonTemplate(button.Text, button.Name)));
					break;
				case ButtonKind.Toggle:
					// Index 0 sends child 1 and any other index sends child 0: with On, Off, --
					// showing On the handler gets Off (N); showing Off or -- it gets On (Y). The
					// index is not changed here, so the face keeps the old choice until something
					// sets CurrentSelectedChildIndex.
					button.Raise("Changed", new MultiChangedEventArgs(button.Children[button.CurrentSelectedChildIndex == 0 ? 1 : 0]));
					break;
				default:
					OpenSubpanel(button);
					break;
			}
		}

		private void OpenSubpanel(MultiButton button)
		{
			// Only one subpanel exists at a time; a previous one is disposed.
			RemoveSubpanel();
			_subpanel = new Panel();
			_subpanel.Name = button.Name + "Subpanel";
			_subpanel.Dock = DockStyle.Fill;
			Controls.Add(_subpanel);
			_subpanel.BringToFront();
			// Clicked is raised before the subpanel is filled, so a handler can set UpDownValue or
			// SliderValue and have it shown below.
			button.Raise("Clicked", EventArgs.Empty);

			Label value = new Label();
			value.ForeColor = Color.White;
			value.TextAlign = ContentAlignment.MiddleCenter;
			if (button.Kind == ButtonKind.Choice)
			{
				for (int index = 0; index < button.Children.Length; index++)
				{
					// A copy of the loop index, since each choice's handler needs its own value.
					int childIndex = index;
					AddSubButton(button.Children[index].DomainData, button.Children[index].Text, delegate
					{
						// The index is set before Changed is raised, so the button already shows
						// the new choice when the handler runs.
						button.CurrentSelectedChildIndex = childIndex;
						RemoveSubpanel();
						button.Raise("Changed", new MultiChangedEventArgs(button.Children[childIndex]));
					});
				}
			}
			else if (button.Kind == ButtonKind.Stepper)
			{
				value.Text = button.UpDownValue;
				AddToSubpanel(value);
				// Each step is direction|amount and is shown as +1, -1, +10 or -10; Changed
				// carries the whole step string as both text and DomainData, and the label then
				// re-reads UpDownValue, so the shown value changes only if the handler updates it.
				foreach (string step in new string[] { "UP|1", "DOWN|1", "UP|10", "DOWN|10" })
				{
					string domainData = step;
					AddSubButton(step, (step.StartsWith("UP") ? "+" : "-") + step.Substring(step.IndexOf('|') + 1), delegate
					{
						button.Raise("Changed", new MultiChangedEventArgs(new ButtonTemplate(domainData, domainData)));
						value.Text = button.UpDownValue;
					});
				}
				// OK only closes and raises Ok; the stepper raises no Changed here.
				AddSubButton("OK", LT.Get("OK"), delegate
				{
					RemoveSubpanel();
					button.Raise("Ok", EventArgs.Empty);
				});
			}
			else
			{
				TrackBar slider = new TrackBar();
				slider.Name = "Slider";
				slider.Maximum = 120;
				slider.TickFrequency = 10;
				// The slider runs from 0 to 120 and the value is clamped and truncated: 150 gives
				// 120, -5 gives 0 and 42.7 gives 42. It is set before ValueChanged is hooked, so
				// opening raises no Value event.
				slider.Value = Math.Max(slider.Minimum, Math.Min(slider.Maximum, (int)button.SliderValue));
				value.Text = slider.Value.ToString();
				slider.ValueChanged += delegate
				{
					// Each move stores the value on the button before Value is raised.
					button.SliderValue = slider.Value;
					value.Text = slider.Value.ToString();
					button.Raise("Value", new ValueChangedEventArgs());
				};
				AddToSubpanel(value);
				AddToSubpanel(slider);
				AddSubButton("OK", LT.Get("OK"), delegate
				{
					RemoveSubpanel();
					// OK reports the slider value as DomainData under the button's text, then
					// raises Ok.
					button.Raise("Changed", new MultiChangedEventArgs(new ButtonTemplate(button.Text, button.SliderValue.ToString())));
					button.Raise("Ok", EventArgs.Empty);
				});
			}
			// Every subpanel ends with Cancel, which closes it and raises Cancel without changing
			// the button.
			AddSubButton("Cancel", LT.Get("Cancel"), delegate
			{
				RemoveSubpanel();
				button.Raise("Cancel", EventArgs.Empty);
			});
		}

		private void AddSubButton(string name, string text, EventHandler click)
		{
			Button subButton = new Button();
			subButton.Name = name;
			subButton.Text = text;
			subButton.BackColor = Color.White;
			subButton.Click += click;
			AddToSubpanel(subButton);
		}

		private void AddToSubpanel(Control control)
		{
			// Each control goes one 44-pixel row below the last, full menu width, so the order of
			// adding is the top-to-bottom order.
			control.SetBounds(0, _subpanel.Controls.Count * SubpanelRowHeight, Width, SubpanelRowHeight);
			_subpanel.Controls.Add(control);
		}
	}

	/// <summary>
	/// Builds the soft-key menus of the system's dialogs, binding the handlers of a list to the buttons' events in the list's order.
	/// </summary>
	public class MenuController
	{
		// name|text|kind|children as text=DomainData, for each button of a menu
		private static readonly string[] AlarmLogButtons =
		{
			"btnAcknowledge|Acknowledge|Plain", "btnAcknowledgeAll|Acknowledge All|Plain", "btnShow|Show|Choice|All=All,New=New",
			"btnSetAnchorAlarm|Set Anchor Alarm|Plain", "btnGotoEditAlarmsPanel|Edit Alarms|Plain", "btnReturn|Return|Plain"
		};

		private const string AlarmLogBindings = "btnAcknowledge.Changed btnAcknowledgeAll.Changed btnShow.Changed "
			+ "btnSetAnchorAlarm.Changed btnGotoEditAlarmsPanel.Changed btnReturn.Changed";

		/// <summary>
		/// The toggles list three children; the last, "--", has empty DomainData, and a toggle
		/// click only ever sends one of the first two.
		/// </summary>
		private static readonly string[] AlarmSetupButtons =
		{
			"btnOffOn|Alarm|Toggle|On=Y,Off=N,--=", "btnSetUpper|Upper Limit|Stepper", "btnSetLower|Lower Limit|Stepper",
			"sldSetDelay|Delay|Slider", "btnNoData|Alarm If No Data|Toggle|Yes=Y,No=N,--=",
			"btnAudible|Audible|Choice|None=None,Once=Once,Continuous=Continuous", "btnReturn|Return|Plain"
		};

		/// <summary>
		/// Each entry is button.Event, and entry i receives handlers[i]; a name listed twice, such
		/// as sldSetDelay.Value, gets both handlers combined. The caller's list needs at least as
		/// many items as there are bindings, in this order.
		/// </summary>
		private const string AlarmSetupBindings = "btnOffOn.Changed btnSetUpper.Clicked btnSetLower.Clicked sldSetDelay.Changed "
			+ "sldSetDelay.Clicked sldSetDelay.Value sldSetDelay.Value sldSetDelay.Cancel sldSetDelay.Ok btnNoData.Changed "
			+ "btnAudible.Changed btnAudible.Clicked btnAudible.Cancel btnReturn.Changed btnSetLower.Changed btnSetLower.Cancel "
			+ "btnSetLower.Ok btnSetUpper.Changed btnSetUpper.Cancel btnSetUpper.Ok";

		private readonly Theme _theme;

		public MenuController(Theme theme)
		{
			_theme = theme;
		}

		public SoftKeyMenu GetMenu(SystemMenu menu, ArrayList handlers)
		{
			// The panel name is the enum name plus "Panel".
			SoftKeyMenu softKeyMenu = new SoftKeyMenu(menu + "Panel");
			foreach (string definition in menu == SystemMenu.AlarmLog ? AlarmLogButtons : AlarmSetupButtons)
			{
				string[] parts = definition.Split('|');
				MultiButton button = new MultiButton();
				button.Name = parts[0];
				button.Text = LT.Get(parts[1]);
				button.Kind = (ButtonKind)Enum.Parse(typeof(ButtonKind), parts[2]);
				button.BackColor = Color.White;
				button.CurrentTheme = _theme;
				if (parts.Length > 3)
				{
					// "On=Y,Off=N,--=" gives the children On with Y, Off with N and -- with empty
					// DomainData.
					button.Children = Array.ConvertAll(parts[3].Split(','),
						child => new ButtonTemplate(LT.Get(child.Split('=')[0]), child.Split('=')[1]));
				}
				softKeyMenu.Add(button);
			}

			string[] bindings = (menu == SystemMenu.AlarmLog ? AlarmLogBindings : AlarmSetupBindings).Split(' ');
			for (int index = 0; index < bindings.Length; index++)
			{
				string[] binding = bindings[index].Split('.');
				Dictionary<string, Delegate> buttonHandlers = softKeyMenu.GetButton(binding[0]).Handlers;
				Delegate bound;
				// An absent key leaves bound null, and Delegate.Combine with null returns the new
				// handler unchanged.
				buttonHandlers.TryGetValue(binding[1], out bound);
				// The cast throws if the list item is not a delegate.
				buttonHandlers[binding[1]] = Delegate.Combine(bound, (Delegate)handlers[index]);
			}
			return softKeyMenu;
		}
	}
}
