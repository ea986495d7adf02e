/*
 * Provides the calibration panel for pose RAPID data, built on the shared multi-point calibration
 * base class and fed by a PoseDataCalib object created from the selected RAPID data. Init attaches
 * that object and its calibration methods to the base class and limits the point count.
 * Point-count changes resize the "Points" and "MovedPoints" collections together and rebuild the
 * list through InitListView. After a calculation, FormatResultString turns the result parameters
 * into label/value rows. OnCalculationResult_Closed then either commits and restarts the method
 * or, if that throws a GeneralException, opens a write dialog holding the computed "newValue".
 */
using System;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using rdn = DRAVEVIO.Robotics;
using rdntt = DRAVEVIO.Robotics.Tps;
using rdd = DRAVEVIO.Robotics.Dcl;
using rdor = DRAVEVIO.Robotics.Dcl.Rapid;
using rdj = DRAVEVIO.Robotics.Dcl.Motion;
using rdncc = DRAVEVIO.Robotics.Controllers;
using rdncca = DRAVEVIO.Robotics.Controllers.Arithmetics;
using rdnccrd = DRAVEVIO.Robotics.Controllers.RapidDomain;
using rdndi = DRAVEVIO.Robotics.Dcl.Data;
using rdndic = DRAVEVIO.Robotics.Dcl.DataCalibration;
using rdntw = DRAVEVIO.Robotics.Tps.Windows.Forms;
using rdntc = DRAVEVIO.Robotics.Tps.Controls;
using rdntr = DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	public class TpsCtrlPoseCalib : TpsCtrlMasterMethodPoints_Dif, IDisposable
	{
		/// <summary>
		/// Any exception thrown while the controls or their text are set up goes to
		/// ExceptionHelp.GenerateException, tagged with the constructor name.
		/// </summary>
		public TpsCtrlPoseCalib()
		{
			try
			{
				InitializeComponent();
				// Runs after InitializeComponent, so the localized strings replace the resource
				// keys it assigns as placeholder text.
				InitializeText();
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"TpsCtrlPoseCalib",e);
			}
		}

		protected void InitializeText()
		{
			this.LabelDescription.Text = _calibTpsRM.GetString("VIEWCAL_TXT_POSE_DESC");
			this.LabelItemType.Text = _calibTpsRM.GetString("RAPID_TXT_POSE:");
		}

		/// <summary>
		/// Builds the display label for one point parameter: a "PointMoved&lt;n&gt;" name gives the
		/// localized moved-point text plus " &lt;n&gt;", a "Point&lt;n&gt;" name gives the
		/// initial-point text plus " &lt;n&gt;", and any other name is returned unchanged.
		/// </summary>
		protected override string GetParamDescription(rdor.MethodParameter param)
		{
			try
			{
				// Check if parameter belongs to the corresponding RAPID data type (can not be more than one!)
				string idStr = "PointMoved";
				StringBuilder strToken = new StringBuilder();
                // The longer "PointMoved" prefix must be tested first, because those names also
                // start with "Point"; with the order swapped, "PointMoved3" would be shown as an
                // initial point with suffix "Moved3".
                if (param.Name.StartsWith(idStr))
                {
                    strToken.Append(_calibTpsRM.GetString("VIEWCAL_TXT_POINT_MOVED"));
                    strToken.Append(" ");
                    // The suffix is whatever follows the prefix, for example "PointMoved3" yields
                    // "3".
                    strToken.Append(param.Name.Substring(idStr.Length));
                    return strToken.ToString();
                }
                idStr = "Point";
                if (param.Name.StartsWith(idStr))
                {
                    strToken.Append(_calibTpsRM.GetString("VIEWCAL_TXT_POINT_INITIAL"));
                    strToken.Append(" ");
                    strToken.Append(param.Name.Substring(idStr.Length));
                    return strToken.ToString();
                }
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"GetParamDescription",e);
			}
			// Reached for names that match neither prefix, and also after an exception once the
			// handler returns.
			return param.Name;
		}

		/// <summary>
		/// Appends result rows in a fixed order: method name, the max, min and mean errors in
		/// millimetres, then the pose translation and its four quaternion components. The result
		/// must be a MethodParameterCollection, otherwise the cast fails and the exception handler
		/// is called.
		/// </summary>
		protected override void FormatResultString(object result,
			rdntw.ListView.ListViewItemCollection resultItems)
		{
			try
			{
				// Format the result string
				rdor.MethodParameterCollection resultParams = (rdor.MethodParameterCollection) result;
				rdor.MethodParameter param;
				rdntw.ListViewItem newItem;

                string unit = _calibTpsRM.GetString("COMMON_TXT_MM");
                //Methodname
                newItem = new rdntw.ListViewItem(_calibTpsRM.GetString("VIEWCAL_TXT_METHOD"));
                newItem.SubItems.Add(_method.Name);
                resultItems.Add(newItem);

				//Max error
				newItem = new rdntw.ListViewItem(_calibTpsRM.GetString("VIEWCAL_TXT_RESULT_MAXERROR"));
				param = resultParams.GetParamItem("maxError");
				if (param!=null)
				{
					// Each error row is added even when its parameter is missing; in that case it
					// has a label and no value cell.
					newItem.SubItems.Add(string.Format("{0} {1}",param.Value.ToString(),unit));
				}
				resultItems.Add(newItem);

				//Min error
				newItem = new rdntw.ListViewItem(_calibTpsRM.GetString("VIEWCAL_TXT_RESULT_MINERROR"));
                param = resultParams.GetParamItem("minError");
				if (param!=null)
				{
					newItem.SubItems.Add(string.Format("{0} {1}", param.Value.ToString(), unit));
				}
				resultItems.Add(newItem);

				//Mean error
				newItem = new rdntw.ListViewItem(_calibTpsRM.GetString("VIEWCAL_TXT_RESULT_MEANERROR"));
                param = resultParams.GetParamItem("meanError");
				if (param!=null)
				{
					newItem.SubItems.Add(string.Format("{0} {1}", param.Value.ToString(), unit));
				}
				resultItems.Add(newItem);

				//New pose
				param = resultParams.GetParamItem("pose");
				// Translation and rotation rows only appear when the result holds a "pose"
				// parameter, and its value must be castable to Pose.
				if (param != null)
				{
                    rdnccrd.Pose newValue = (rdnccrd.Pose)param.Value;
					newItem = new rdntw.ListViewItem("X:");
                    newItem.SubItems.Add(string.Format("{0} {1}", newValue.Trans.X.ToString(), unit));
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem("Y:");
                    newItem.SubItems.Add(string.Format("{0} {1}", newValue.Trans.Y.ToString(), unit));
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem("Z:");
                    newItem.SubItems.Add(string.Format("{0} {1}", newValue.Trans.Z.ToString(), unit));
					resultItems.Add(newItem);

					//Orient as quaterion
					string strQ = _calibTpsRM.GetString("VIEWCAL_TXT_RESULT_QUATERNION");
					// The component rows are labelled by appending 1 to 4 to the localized
					// quaternion text, for example "<text> 2" for Q2.
					newItem = new rdntw.ListViewItem(string.Format("{0} 1",strQ));
					newItem.SubItems.Add(newValue.Rot.Q1.ToString());
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem(string.Format("{0} 2",strQ));
					newItem.SubItems.Add(newValue.Rot.Q2.ToString());
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem(string.Format("{0} 3",strQ));
					newItem.SubItems.Add(newValue.Rot.Q3.ToString());
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem(string.Format("{0} 4",strQ));
					newItem.SubItems.Add(newValue.Rot.Q4.ToString());
					resultItems.Add(newItem);
				}
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"FormatResultString",e);
			}
		}

		/// <summary>
		/// Rebuilds the list from scratch: the initial points come first, then the moved points, so
		/// the initial points always lead the rows.
		/// </summary>
		protected override void InitListView()
		{
			try
			{
				// Clear ListView
				this._lvItems.Items.Clear();

				// Fill List with robtargets
				rdor.MethodParameter param = _method.Parameters.GetParamItem("Points");
				if(param != null)
				{
					AddRobTargetsToListView((rdor.MethodParameterCollection) param.Value);
				}

				// Add points moved
				param = _method.Parameters.GetParamItem("MovedPoints");
				if(param != null)
				{
					AddRobTargetsToListView((rdor.MethodParameterCollection) param.Value);
				}
	 
				_lvItems.Invalidate();
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"InitListView",e);
			}
		}

		/// <summary>
		/// Resets the robtargets in the "Points" collection and then in the "MovedPoints"
		/// collection; a collection that is missing from the method parameters is skipped.
		/// </summary>
		protected override void ResetRobTargets()
		{
			try
			{
				// Fill List with robtargets
				rdor.MethodParameter param = _method.Parameters.GetParamItem("Points");
				if(param != null)
				{
					ResetRobTargetsFromCollection((rdor.MethodParameterCollection) param.Value);
				}
				// Add points moved
				param = _method.Parameters.GetParamItem("MovedPoints");
				if(param != null)
				{
					ResetRobTargetsFromCollection((rdor.MethodParameterCollection) param.Value);
				}
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"ResetRobTargets",e);
			}
		}

		/// <summary>
		/// Wraps the RAPID data in a PoseDataCalib, sets the title from the data type, and passes
		/// the calibration object and its methods to the base Init. It then selects the first
		/// method, if there is one.
		/// </summary>
		public void Init(rdor.RapidDataInfo dataInfo) 
		{
			try
			{
				rdor.PoseDataCalib poseDataCalib = new rdor.PoseDataCalib(dataInfo);
				this.Text = string.Format(_calibTpsRM.GetString("VIEWRDA_TXT_DEFINETITLE"),dataInfo.DataType);

				this.Icon = _calibTpsRM.GetImage("tpu-rapidData16.png");
				base.Init(poseDataCalib,poseDataCalib.CalibrationMethods);
				if(_cbMethods.Items.Count > 0)
				{			
					_cbMethods.SelectedIndex = 0;
				}

				if(_cbMethods.Items.Count == 1)
				{
					// Attaches the selection-changed handler only when exactly one method is
					// listed.
					_cbMethods.SelectedIndexChanged += new System.EventHandler(_cbMethods_SelectedIndexChanged);
				}

				// Min 3 points, max 9
				EnableNoPoints(3,9,0);
			}
			catch(rdn.GeneralException rdnGenException)
			{
				// General robotics exceptions are passed to ReThrowException; every other
				// exception goes to GenerateException.
				rdd.ExceptionHelp.ReThrowException(this,"Init",rdnGenException);
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"Init",e);
			}
		}



		/// <summary>
		/// Assigns the resource keys themselves as text; InitializeText overwrites them with the
		/// localized strings.
		/// </summary>
		private void InitializeComponent()
		{
			//Text
			this.LabelDescription.Text = "VIEWCAL_TXT_POSE_DESC";
			this.LabelItemType.Text = "RAPID_TXT_POSE:";
		}

		/// <summary>
		/// Resizes the point collections when the user picks a new point count, then rebuilds the
		/// list so the rows match the new count.
		/// </summary>
		protected override void _cbPoints_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Change in number of points
				//
				if(_cbPoints.SelectedIndex == -1)
				{
					// An index of -1 means nothing is selected, so there is no count to apply.
					return;
				}
                // The combo items hold the counts as text, for example "5" becomes 5.
                int newNoPoints = Convert.ToInt32(_cbPoints.Items[_cbPoints.SelectedIndex].ToString());

				// Get points
				rdor.MethodParameter parameter = _method.Parameters.GetParamItem("NumPoints");
				rdor.MethodParameter pointsParam = _method.Parameters.GetParamItem("Points");
				rdor.MethodParameter movedPointsParam = _method.Parameters.GetParamItem("MovedPoints");

				// No points to remove or add
				if((parameter == null) || (pointsParam == null) || (movedPointsParam == null))
				{
					// All three parameters are required, so the method leaves the collections
					// unchanged if any one of them is missing.
					return;
				}

				// The old count must be read before "NumPoints" is overwritten below, because both
				// adjustments need it.
				int oldNoPoints = (int) parameter.Value;

				// Add or remove points (adds at the end, remove points from the end
				AdjustRobTargetCollection((rdor.MethodParameterCollection) pointsParam.Value,oldNoPoints,newNoPoints,"Point");
				// Both collections get the same old and new counts, which keeps the initial and
				// moved lists the same length. The "Point" and "PointMoved" prefixes match the
				// ones GetParamDescription recognises.
				AdjustRobTargetCollection((rdor.MethodParameterCollection) movedPointsParam.Value,oldNoPoints,newNoPoints,"PointMoved");

				// Set number of points
				parameter.Value = newNoPoints;

				//Update listview
				InitListView();
			}
			catch(Exception exc)
			{
				rdd.ExceptionHelp.HandleException(this,"_cbPoints_SelectedIndexChanged",exc);
			}
		}


		/// <summary>
		/// Event handler if user select write calibration data
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Show_WriteClose(object sender, EventArgs e)
		{
			try
			{
				rdntc.TpsCtrlRapidDataWrite ctrWrite = (rdntc.TpsCtrlRapidDataWrite)sender;
				if (ctrWrite!=null)
				{
					ctrWrite.Dispose();
				}

			}
			catch(Exception exc)
			{
				rdd.ExceptionHelp.HandleException(this,"Show_WriteClose",exc);
			}
		}

        /// <summary>
        /// Runs when the calculation result dialog closes. Only an OK result commits the method and
        /// restarts the dialog.
        /// </summary>
        protected override void OnCalculationResult_Closed(object sender, EventArgs e)
        {
            try
            {

                TpsCtrlCalculationResult calcResult = (TpsCtrlCalculationResult)sender;

                // Save dialog result
                DialogResult dlgResult = calcResult.DialogResult;

                // Dispose calculation result dialog
                calcResult.Dispose();

                // Enable calib dialog
                this.Enabled = true;

                if (dlgResult == DialogResult.OK)
                {
                    // Create in forground if new Rapid data must be written
                    rdntc.TpsCtrlRapidDataWrite ctrlRapidWrite = null;

                    try
                    {
                        // Commit method
                        this._method.Commit();
                        // Start method
                        ReStartDialog();
                    }
                    catch (rdn.GeneralException)
                    {
                        // Write new data
                        rdor.MethodParameter param0 = ((rdor.MethodParameterCollection)_methodReadyEventArgs.Result).GetParamItem("newValue");
                        ctrlRapidWrite = new rdntc.TpsCtrlRapidDataWrite(_dataCalib.RapidDataInfo, param0.Value.ToString(), rdor.RapidData.ValueType.ValXmlString);
                        ctrlRapidWrite.Closed += new EventHandler(this.Show_WriteClose);
                        ctrlRapidWrite.ShowMe(this);
                    }
                }
            }
            catch (Exception ex)
            {
                rdd.ExceptionHelp.HandleException(this, "OnCalculationResult_Closed", ex);
            }
        }
	}
}
