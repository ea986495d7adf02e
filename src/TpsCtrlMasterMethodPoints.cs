/*
 * Provides the shared workflow of the calibration dialogs. A subclass calls Init with the data and
 * its methods, and choosing a method fills the list with one row per RobTarget parameter. Modify
 * Position writes the active unit's current tool0 position into the selected row, and OK runs the
 * method's calculation. The MethodReady event delivers the result, which the subclass formats into
 * a result window while this dialog stays disabled. Each row's Tag holds its MethodParameter, and
 * that is the state the list, the button enabling, Reset All, Save and Load all work on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using rdd = DRAVEVIO.Robotics.Dcl;
using rdor = DRAVEVIO.Robotics.Dcl.Rapid;
using rdj = DRAVEVIO.Robotics.Dcl.Motion;
using rdnccrd = DRAVEVIO.Robotics.Controllers.RapidDomain;
using rdndi = DRAVEVIO.Robotics.Dcl.Data;
using rdntw = DRAVEVIO.Robotics.Tps.Windows.Forms;
using rdntr = DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	/// <summary>
	/// Base of the calibration dialogs: a method chosen in a combo box, its points listed and taught
	/// with Modify Position, the calculation and its result, and saving and loading of the points.
	/// </summary>
	public abstract class TpsCtrlMasterMethodPoints : rdntw.TpsForm
	{
		/// <summary>A method in a combo box, shown by its name.</summary>
		public class ComboBoxItem
		{
			public ComboBoxItem(rdor.Method method) { Method = method; }

			public rdor.Method Method { get; private set; }

			/// <summary>
			/// The combo box shows each item through ToString, so the user sees the method's Name.
			/// </summary>
			public override string ToString() { return Method.Name; }
		}

		/// <summary>One saved entry: a "robtarget" or a "pose".</summary>
		public class DataEx
		{
			/// <summary>
			/// Type becomes the RAPID type word of the saved declaration; LoadPositions parses
			/// "pose" as a Pose and any other type as a RobTarget.
			/// </summary>
			public DataEx(string name, string type, object value) { Name = name; Type = type; Value = value; }

			public string Name { get; private set; }
			public string Type { get; private set; }
			public object Value { get; private set; }
		}

		/// <summary>
		/// Every caption and message in these dialogs is looked up by key here; field initializers
		/// run before the constructor body, so the constructor can already use it.
		/// </summary>
		protected rdntr.TpsResourceManager _calibTpsRM = new rdntr.TpsResourceManager("DRAVEVIO.Robotics.Tps.Calibration.CalibTexts", typeof(TpsCtrlMasterMethodPoints).Assembly);
		protected rdntw.ListView _lvItems = new rdntw.ListView();
		protected ColumnHeader _chHeader1 = new ColumnHeader();
		protected ColumnHeader _chHeader2 = new ColumnHeader();
		protected rdntw.ComboBox _cbMethods = new rdntw.ComboBox();
		protected Label _lbMethod = new Label();
		/// <summary>
		/// The method chosen in the combo box; it is null until a selection, so InitListView,
		/// ResetRobTargets and the OK button all depend on a method being chosen first.
		/// </summary>
		protected rdor.Method _method;
		protected rdor.DataCalib _dataCalib;
		/// <summary>
		/// The arguments of the last MethodReady, stored in OnMethodReady and never cleared in this
		/// class.
		/// </summary>
		protected rdor.MethodReadyEventArgs _methodReadyEventArgs;
		/// <summary>
		/// Created in Init; OnModPos asks it for the active unit's name, so Modify Position needs
		/// Init to have run.
		/// </summary>
		protected rdj.Motion _motionServer;
		protected rdj.MechUnit _mechUnit;
		protected Label LabelDescription = new Label();
		protected Label LabelItemType = new Label();
		protected Label LabelItem = new Label();
		protected Label LabelAction = new Label();
		protected Panel InfoPanel = new Panel();
		/// <summary>
		/// Kept as fields because EnableMenus switches them on and off.
		/// </summary>
		private Button _btModPos;
		private Button _btCalculate;

		protected TpsCtrlMasterMethodPoints()
		{
			ClientSize = new Size(640, 480);
			LabelDescription.Bounds = new Rectangle(16, 4, 608, 26);
			LabelItemType.Bounds = new Rectangle(16, 32, 112, 24);
			LabelItem.Bounds = new Rectangle(128, 32, 224, 24);
			LabelAction.Bounds = new Rectangle(16, 60, 608, 48);
			_lbMethod.Bounds = new Rectangle(16, 112, 112, 24);
			_cbMethods.Bounds = new Rectangle(128, 112, 176, 28);
			InfoPanel.Dock = DockStyle.Top;
			InfoPanel.Height = 148;
			InfoPanel.Controls.AddRange(new Control[] { LabelDescription, LabelItemType, LabelItem, LabelAction, _lbMethod, _cbMethods });
			_chHeader1.Width = 300;
			_chHeader2.Width = 300;
			_lvItems.Columns.AddRange(new[] { _chHeader1, _chHeader2 });
			_lvItems.Dock = DockStyle.Fill;
			// Any selection change re-evaluates which buttons are usable.
			_lvItems.SelectedIndexChanged += (s, e) => EnableMenus();
			FlowLayoutPanel menu = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40 };
			_btModPos = AddMenuItem(menu, "ModPos", "VIEWCAL_TXT_MODPOS", OnModPos_Click);
			// The OK button starts the calculation, which is why its field is named for
			// calculating.
			_btCalculate = AddMenuItem(menu, "OK", "COMMON_TXT_OK", ActionItem_Click);
			AddMenuItem(menu, "ResetAll", "VIEWCAL_TXT_RESETALL", OnResetAll_Click);
			AddMenuItem(menu, "Save", "VIEWCAL_TXT_SAVE", OnSave_Click);
			AddMenuItem(menu, "Load", "VIEWCAL_TXT_LOAD", OnLoad_Click);
			// The list comes first, so it is docked last: the menu takes the bottom, InfoPanel the
			// top, and the list fills what is left between them.
			Controls.AddRange(new Control[] { _lvItems, InfoPanel, menu });
			_cbMethods.Name = "Methods";
			_cbMethods.SelectedIndexChanged += _cbMethods_SelectedIndexChanged;
			_chHeader1.Text = _calibTpsRM.GetString("VIEWCAL_TXT_POINT");
			_chHeader2.Text = _calibTpsRM.GetString("VIEWCAL_TXT_STATUS");
			_lbMethod.Text = _calibTpsRM.GetString("VIEWCAL_TXT_METHOD");
			LabelAction.Text = _calibTpsRM.GetString("VIEWCAL_TXT_ACTION");
			// Called here with an empty list, so Modify Position starts disabled.
			EnableMenus();
		}

		/// <summary>
		/// Creates a button with the localised text of textKey, wires its click handler and appends
		/// it to the panel, so the buttons appear in the order they are added.
		/// </summary>
		private Button AddMenuItem(Control menu, string name, string textKey, EventHandler click)
		{
			Button button = new Button { Name = name, Text = _calibTpsRM.GetString(textKey), AutoSize = true };
			button.Click += click;
			menu.Controls.Add(button);
			return button;
		}

		/// <summary>Keeps the data and offers its methods.</summary>
		protected void Init(rdor.DataCalib dataCalib, rdor.Method[] methods)
		{
			_dataCalib = dataCalib;
			// Clearing the items drops the selection; if that raises SelectedIndexChanged with
			// index -1, the handler ignores it and _method keeps its old value.
			_cbMethods.Items.Clear();
			foreach (rdor.Method method in methods)
			{
				// Adding items selects nothing, so the list stays empty until a method is
				// selected.
				_cbMethods.Items.Add(new ComboBoxItem(method));
			}
			LabelItem.Text = dataCalib.Name;
			_motionServer = new rdj.Motion();
		}

		/// <summary>
		/// Stores the chosen method and rebuilds the list; index -1 is ignored. Errors are shown to
		/// the user instead of leaving the event handler.
		/// </summary>
		protected virtual void _cbMethods_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (_cbMethods.SelectedIndex != -1)
				{
					_method = ((ComboBoxItem)_cbMethods.SelectedItem).Method;
					InitListView();
				}
			}
			catch (Exception exc)
			{
				rdd.ExceptionHelp.HandleException(this, "_cbMethods_SelectedIndexChanged", exc);
			}
		}

		/// <summary>A point is modified once its quaternion is not all zero.</summary>
		private static bool IsModified(rdor.MethodParameter param)
		{
			// The cast assumes a RobTarget; rows only come from AddRobTargetsToListView, which
			// adds RobTarget parameters only.
			rdnccrd.RobTarget target = (rdnccrd.RobTarget)param.Value;
			// Example: a point taught at the identity orientation (1,0,0,0) counts as modified
			// because Q1 is 1.
			return (target.Rot.Q1 != 0.0) || (target.Rot.Q2 != 0.0) || (target.Rot.Q3 != 0.0) || (target.Rot.Q4 != 0.0);
		}

		private string StatusText(rdor.MethodParameter param)
		{
			return _calibTpsRM.GetString(IsModified(param) ? "VIEWCAL_TXT_MODIFIED" : "VIEWCAL_TXT_NOT_MODIFIED");
		}

		/// <summary>One row per RobTarget of the collection, tagged with its parameter.</summary>
		protected void AddRobTargetsToListView(rdor.MethodParameterCollection coll)
		{
			foreach (rdor.MethodParameter param in coll)
			{
				if (param.Value is rdnccrd.RobTarget)
				{
					rdntw.ListViewItem item = new rdntw.ListViewItem(GetParamDescription(param));
					item.SubItems.Add(StatusText(param));
					// The tag links the row to its parameter; Modify Position, EnableMenus, save
					// and load all read it back from here.
					item.Tag = param;
					_lvItems.Items.Add(item);
				}
			}
			EnableMenus();
		}

		/// <summary>
		/// Replaces each RobTarget with a fresh one, which IsModified reads as not modified. The
		/// rows are not updated here, so ReStartDialog rebuilds them afterwards.
		/// </summary>
		protected void ResetRobTargetsFromCollection(rdor.MethodParameterCollection coll)
		{
			foreach (rdor.MethodParameter param in coll)
			{
				if (param.Value is rdnccrd.RobTarget)
				{
					param.Value = new rdnccrd.RobTarget();
				}
			}
		}

		/// <summary>
		/// The row label; the parameter name it returns by default is also the key that save and
		/// load match on.
		/// </summary>
		protected virtual string GetParamDescription(rdor.MethodParameter param)
		{
			return param.Name;
		}

		protected virtual void InitListView()
		{
			_lvItems.Items.Clear();
			AddRobTargetsToListView(_method.Parameters);
		}

		protected virtual void ResetRobTargets()
		{
			ResetRobTargetsFromCollection(_method.Parameters);
		}

		/// <summary>
		/// Called from OnMethodReady with the method's result, before the result window is shown;
		/// the subclass adds the rows to show.
		/// </summary>
		protected abstract void FormatResultString(object result, rdntw.ListView.ListViewItemCollection resultItems);

		/// <summary>Modify Position needs a selected row; OK needs every row modified.</summary>
		protected void EnableMenus()
		{
			_btModPos.Enabled = _lvItems.SelectedItem != null;
			// All is true for an empty sequence, so OK is enabled when the list has no rows.
			// Example: with three rows of which two are modified, OK stays disabled.
			_btCalculate.Enabled = _lvItems.Items.Cast<System.Windows.Forms.ListViewItem>().All(item => IsModified((rdor.MethodParameter)item.Tag));
		}

		/// <summary>Tells the user when the position could not be read.</summary>
		protected bool CheckGetPos(bool gotPosition)
		{
			if (!gotPosition)
			{
				rdntw.GTPUMessageBox.Show(this, null, _calibTpsRM.GetString("VIEWCAL_TXT_POS_FAILED"), _calibTpsRM.GetString("VIEWCAL_TXT_GTPUERROR"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
			}
			// Returns its argument unchanged, so it can sit inside a condition.
			return gotPosition;
		}

		/// <summary>Stores the active unit's tool0 pose in the selected row's point.</summary>
		protected virtual void OnModPos_Click(object sender, EventArgs e)
		{
			try
			{
				rdntw.ListViewItem item = _lvItems.SelectedItem;
				rdnccrd.RobTarget target = new rdnccrd.RobTarget();
				// The || stops at a missing selection, so no position is read and no message is
				// shown. Otherwise tool0 of the active unit, in World coordinates, is written into
				// target by ref.
				if ((item == null) || !CheckGetPos(rdj.MechUnit.GetPositionTool0(_motionServer.ActiveMechUnitName, ref target, rdj.CoordinateSystemType.World)))
				{
					return;
				}
				rdor.MethodParameter param = (rdor.MethodParameter)item.Tag;
				param.Value = target;
				// Only this row's status is refreshed, not the whole list, so the selection stays
				// where it is.
				item.SubItems[1].Text = StatusText(param);
				EnableMenus();
			}
			catch (Exception exc)
			{
				rdd.ExceptionHelp.HandleException(this, "OnModPos_Click", exc);
			}
		}

		/// <summary>Calculates; a calculation that fails is reported.</summary>
		protected virtual void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				// The handler is attached only while Calculate runs, so this dialog sees
				// MethodReady only if Calculate raises it before returning. The finally detaches
				// it even when Calculate throws, so repeated clicks do not stack handlers.
				_method.MethodReady += OnMethodReady;
				try
				{
					_method.Calculate();
				}
				finally
				{
					_method.MethodReady -= OnMethodReady;
				}
			}
			catch (Exception exc)
			{
				rdd.ExceptionHelp.HandleException(this, "ActionItem_Click", exc);
			}
		}

		private void OnMethodReady(object sender, rdor.MethodReadyEventArgs e)
		{
			_methodReadyEventArgs = e;
			TpsCtrlCalculationResult calcResult = new TpsCtrlCalculationResult(_calibTpsRM);
			FormatResultString(e.Result, calcResult.ResultList.Items);
			// The dialog is disabled while the result window is open, so the points cannot change
			// under the shown result; the Closed handler enables it again.
			this.Enabled = false;
			calcResult.Closed += new EventHandler(OnCalculationResult_Closed);
			calcResult.ShowMe(this);
		}

		/// <summary>
		/// Disposes the result window and enables the dialog again; an override must do the same,
		/// or call this one.
		/// </summary>
		protected virtual void OnCalculationResult_Closed(object sender, EventArgs e)
		{
			((Form)sender).Dispose();
			this.Enabled = true;
		}

		/// <summary>After a commit the points are reset, so the dialog starts over.</summary>
		protected void ReStartDialog()
		{
			// The reset comes first, so the rebuilt rows show every point as not modified.
			ResetRobTargets();
			InitListView();
		}

		private void OnResetAll_Click(object sender, EventArgs e)
		{
			try
			{
				ReStartDialog();
			}
			catch (Exception exc)
			{
				rdd.ExceptionHelp.HandleException(this, "OnResetAll_Click", exc);
			}
		}

		/// <summary>
		/// One robtarget entry per row, named by its parameter; virtual so a subclass can save
		/// other entries too.
		/// </summary>
		protected virtual ArrayList GenerateDataToSave()
		{
			ArrayList list = new ArrayList();
			foreach (System.Windows.Forms.ListViewItem item in _lvItems.Items)
			{
				rdor.MethodParameter param = (rdor.MethodParameter)item.Tag;
				list.Add(new DataEx(param.Name, "robtarget", param.Value));
			}
			return list;
		}

		/// <summary>
		/// Sets the first row whose parameter name matches; a name with no row is ignored. The rows
		/// are not redrawn here.
		/// </summary>
		protected virtual void MatchLoadedValue(string name, object value)
		{
			foreach (System.Windows.Forms.ListViewItem item in _lvItems.Items)
			{
				rdor.MethodParameter param = (rdor.MethodParameter)item.Tag;
				if (param.Name == name)
				{
					param.Value = value;
					break;
				}
			}
		}

		/// <summary>Writes the points as RAPID declarations.</summary>
		public void SavePositions(string path)
		{
			try
			{
				List<string> lines = new List<string>();
				foreach (DataEx data in GenerateDataToSave())
				{
					// Each entry becomes a VAR declaration holding the value's ToString text,
					// which LoadPositions must be able to parse back.
					lines.Add(new rdndi.RapidDeclaration("VAR", data.Type, data.Name, data.Value.ToString()).ToString());
				}
				// Replaces any existing file. Failures are shown to the user and not passed on to
				// the caller.
				File.WriteAllLines(path, lines);
			}
			catch (Exception exc)
			{
				rdd.ExceptionHelp.HandleException(this, "SavePositions", exc);
			}
		}

		/// <summary>Reads points saved by SavePositions back into the rows of the same names.</summary>
		public void LoadPositions(string path)
		{
			try
			{
				foreach (string line in File.ReadAllLines(path))
				{
					rdndi.RapidDeclaration decl = rdndi.RapidDeclaration.Parse(line);
					// Lines for which Parse gives null are skipped.
					if (decl != null)
					{
						MatchLoadedValue(decl.Name, decl.Type == "pose" ? (object)rdnccrd.Pose.Parse(decl.Value) : rdnccrd.RobTarget.Parse(decl.Value));
					}
				}
				// Rebuilt once after all lines are read, so the status column shows the loaded
				// values.
				InitListView();
			}
			catch (Exception exc)
			{
				rdd.ExceptionHelp.HandleException(this, "LoadPositions", exc);
			}
		}

		private void OnSave_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				// Nothing is written unless the user confirms a file; the using block disposes the
				// dialog.
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					SavePositions(dialog.FileName);
				}
			}
		}

		private void OnLoad_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					LoadPositions(dialog.FileName);
				}
			}
		}
	}
}
