/*
 * Adds to the base dialog a label and combo box for the number of points. They stay hidden until a
 * subclass calls EnableNoPoints. Choosing a count resizes the method's "Points" collection by
 * adding or removing points at its end, then stores the count in its "NumPoints" parameter and
 * rebuilds the list. A method lacking either parameter is left unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using rdd = DRAVEVIO.Robotics.Dcl;
using rdor = DRAVEVIO.Robotics.Dcl.Rapid;
using rdnccrd = DRAVEVIO.Robotics.Controllers.RapidDomain;
using rdntw = DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	/// <summary>
	/// The calibration dialog whose number of points can be chosen.
	/// </summary>
	public abstract class TpsCtrlMasterMethodPoints_Dif : TpsCtrlMasterMethodPoints
	{
		protected rdntw.ComboBox _cbPoints = new rdntw.ComboBox();
		private Label _lbPoints = new Label();

		protected TpsCtrlMasterMethodPoints_Dif()
		{
			_lbPoints.Bounds = new Rectangle(312, 112, 140, 24);
			_lbPoints.TextAlign = ContentAlignment.TopRight;
			_lbPoints.Text = _calibTpsRM.GetString("VIEWCAL_TXT_NOPOINTS");
			_cbPoints.Bounds = new Rectangle(456, 112, 80, 28);
			_lbPoints.Visible = false;
			_cbPoints.Visible = false;
			InfoPanel.Controls.AddRange(new Control[] { _lbPoints, _cbPoints });
			_cbPoints.Name = "Points";
			_cbPoints.SelectedIndexChanged += _cbPoints_SelectedIndexChanged;
		}

		/// <summary>Offers min to max points and selects the given index.</summary>
		protected void EnableNoPoints(int min, int max, int selectedIndex)
		{
			_cbPoints.Items.Clear();
			// Offers min to max inclusive. Example: min 4 and max 10 give seven entries, and
			// selectedIndex 0 means 4 points.
			for (int i = min; i <= max; i++)
			{
				_cbPoints.Items.Add(i);
			}
			_lbPoints.Visible = true;
			_cbPoints.Visible = true;
			// Changing the selection runs the handler, which reads _method, so a method must
			// already be chosen.
			_cbPoints.SelectedIndex = selectedIndex;
		}

		protected virtual void _cbPoints_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (_cbPoints.SelectedIndex == -1)
				{
					return;
				}
				int newNoPoints = Convert.ToInt32(_cbPoints.Items[_cbPoints.SelectedIndex].ToString());
				rdor.MethodParameter parameter = _method.Parameters.GetParamItem("NumPoints");
				rdor.MethodParameter pointsParam = _method.Parameters.GetParamItem("Points");
				if ((parameter == null) || (pointsParam == null))
				{
					return;
				}
				// The old count is read from NumPoints, which must hold a boxed int, before the
				// new count overwrites it; the resize needs both counts.
				AdjustRobTargetCollection((rdor.MethodParameterCollection)pointsParam.Value, (int)parameter.Value, newNoPoints, "Point");
				parameter.Value = newNoPoints;
				InitListView();
			}
			catch (Exception exc)
			{
				rdd.ExceptionHelp.HandleException(this, "_cbPoints_SelectedIndexChanged", exc);
			}
		}

		/// <summary>Adds points prefix+n at the end, or removes them from the end.</summary>
		protected void AdjustRobTargetCollection(rdor.MethodParameterCollection coll, int oldCount, int newCount, string prefix)
		{
			// Example: going from 4 to 6 adds Point5 and Point6; going from 6 to 4 removes the
			// last two entries, whatever their names; equal counts change nothing.
			for (int i = oldCount + 1; i <= newCount; i++)
			{
				coll.Add(new rdor.MethodParameter(prefix + i, new rdnccrd.RobTarget()));
			}
			for (int i = oldCount; i > newCount; i--)
			{
				coll.RemoveAt(coll.Count - 1);
			}
		}
	}
}
