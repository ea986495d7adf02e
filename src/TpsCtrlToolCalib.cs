/*
 * Provides the calibration panel for tool RAPID data, built on the shared multi-point calibration
 * base class and fed by a ToolDataCalib object created from the selected RAPID data. Init picks
 * the description text depending on whether the tool is stationary, attaches the calibration
 * methods and limits the point count. The point list shows the "Points" collection first, then any
 * robtargets held directly in the method parameters. The calculation result is shown as error rows
 * plus an optional TCP translation and an optional quaternion orientation. After an OK result the
 * method is committed and restarted, with a write dialog as the fallback when that throws a
 * GeneralException.
 */
using System;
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
using rdntc = DRAVEVIO.Robotics.Tps.Controls;
using rdntw = DRAVEVIO.Robotics.Tps.Windows.Forms;
using rdntr = DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	public class TpsCtrlToolCalib : TpsCtrlMasterMethodPoints_Dif, IDisposable
	{
		/// <summary>
		/// Any exception thrown while the controls or their text are set up goes to
		/// ExceptionHelp.GenerateException, tagged with the constructor name.
		/// </summary>
		public TpsCtrlToolCalib()
		{
			try
			{
				InitializeComponent();
				InitializeText();
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"TpsCtrlToolCalib",e);
			}
		}

		protected void InitializeText()
		{
			// Only the item-type label is set here; the description is set in Init, because it
			// depends on whether the tool is stationary.
			this.LabelItemType.Text = _calibTpsRM.GetString("RAPID_TXT_TOOL:"); 
		}

		/// <summary>
		/// Appends result rows in this order: method name; the max, min and mean errors in
		/// millimetres; the TCP X, Y and Z when "TCP" is present; and the four quaternion
		/// components when "Orient" is present. Each error row is added even when its value is
		/// missing.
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
				
				//Translation and orientation might not exist

				string unit = _calibTpsRM.GetString("COMMON_TXT_MM");
                //Methodname
                newItem = new rdntw.ListViewItem(_calibTpsRM.GetString("VIEWCAL_TXT_METHOD"));
                newItem.SubItems.Add(_method.Name);
                resultItems.Add(newItem);

                //Max error
                newItem = new rdntw.ListViewItem(_calibTpsRM.GetString("VIEWCAL_TXT_RESULT_MAXERROR"));
                param = resultParams.GetParamItem("maxError");
                if(param!=null)
                {
                    newItem.SubItems.Add(string.Format("{0} {1}",param.Value.ToString(),unit));
                }
                resultItems.Add(newItem);

                //Min error
                newItem = new rdntw.ListViewItem(_calibTpsRM.GetString("VIEWCAL_TXT_RESULT_MINERROR"));
                param = resultParams.GetParamItem("minError");
                if(param!=null)
                {
                    newItem.SubItems.Add(string.Format("{0} {1}",param.Value.ToString(),unit));
                }
                resultItems.Add(newItem);

                //Mean error
                newItem = new rdntw.ListViewItem(_calibTpsRM.GetString("VIEWCAL_TXT_RESULT_MEANERROR"));
                param = resultParams.GetParamItem("meanError");
                if(param!=null)
                {
                    newItem.SubItems.Add(string.Format("{0} {1}",param.Value.ToString(),unit));
                }
                resultItems.Add(newItem);

				//New TCP
				param = resultParams.GetParamItem("TCP");
				// The value of "TCP" must be castable to Pos; its three coordinates each become a
				// row with the millimetre unit.
				if (param != null)
				{
					rdnccrd.Pos newValue = (rdnccrd.Pos)param.Value;
					newItem = new rdntw.ListViewItem("X:");
					newItem.SubItems.Add(string.Format("{0} {1}", newValue.X.ToString(), unit));
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem("Y:");
					newItem.SubItems.Add(string.Format("{0} {1}", newValue.Y.ToString(), unit));
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem("Z:");
					newItem.SubItems.Add(string.Format("{0} {1}", newValue.Z.ToString(), unit));
					resultItems.Add(newItem);
				}

				//New Orient
				param = resultParams.GetParamItem("Orient");
				// The orientation rows are independent of the TCP rows, so a result can contain
				// either block, both, or neither.
				if (param != null)
				{
					rdnccrd.Orient newValue = (rdnccrd.Orient)param.Value;
					string strQ = _calibTpsRM.GetString("VIEWCAL_TXT_RESULT_QUATERNION");

					newItem = new rdntw.ListViewItem(string.Format("{0} 1",strQ));
					newItem.SubItems.Add(newValue.Q1.ToString());
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem(string.Format("{0} 2",strQ));
					newItem.SubItems.Add(newValue.Q2.ToString());
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem(string.Format("{0} 3",strQ));
					newItem.SubItems.Add(newValue.Q3.ToString());
					resultItems.Add(newItem);
					newItem = new rdntw.ListViewItem(string.Format("{0} 4",strQ));
					newItem.SubItems.Add(newValue.Q4.ToString());
					resultItems.Add(newItem);
				}
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"FormatResultString",e);
			}
		}

		/// <summary>
		/// Clears the list, adds the robtargets from the "Points" collection, then adds any
		/// robtargets found directly in the method parameters.
		/// </summary>
		protected override void InitListView()
		{
			try
			{
				// Clear ListView
				this._lvItems.Items.Clear();

				// Must be fill list with robtargets
				rdor.MethodParameter param = _method.Parameters.GetParamItem("Points");
				if(param != null)
				{
					AddRobTargetsToListView((rdor.MethodParameterCollection) param.Value);
				}
	 
				// Any other robtargets
				AddRobTargetsToListView(_method.Parameters);

				_lvItems.Invalidate();
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"InitListView",e);
			}
		}

		/// <summary>
		/// Resets the robtargets inside the "Points" collection first, then lets the base class
		/// reset the rest.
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

				base.ResetRobTargets();
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"ResetRobTargets",e);
			}
		}

		/// <summary>
		/// Opens a jogging session inside a using block and returns true only if one of its tools
		/// has the same name and task name as the given data. It returns false when there is no
		/// match, and also after an exception once the handler returns.
		/// </summary>
		public bool CorrectMechUnitActive(rdor.RapidDataInfo dataInfo)
		{
			bool result = false;
			try
			{
                using (rdd.Jogging dclJogging = rdd.Jogging.CreateDclJogging())
				{
					rdor.RapidDataInfo[] tools = dclJogging.GetTools();
					foreach (rdor.RapidDataInfo tool in tools)
					{
						// Both the name and the task name must match, because the same tool name
						// can exist in more than one task.
						if ((tool.Name == dataInfo.Name) && (tool.TaskName == dataInfo.TaskName))
						{
							result = true;
							break;
						}
					}
				}
			}
			catch(rdn.GeneralException rdnGenException)
			{
				rdd.ExceptionHelp.ReThrowException(this,"CorrectMechUnitActive",rdnGenException);
			}
			catch(Exception e)
			{
				rdd.ExceptionHelp.GenerateException(this,"CorrectMechUnitActive",e);
			}
			return result;
		}

		/// <summary>
		/// Wraps the RAPID data in a ToolDataCalib and sets the title and icon. The stationary flag
		/// chooses which description is shown.
		/// </summary>
		public void Init(rdor.RapidDataInfo dataInfo) 
		{
			try
			{
				rdor.ToolDataCalib toolDataCalib = new rdor.ToolDataCalib(dataInfo);
				this.Text = string.Format(_calibTpsRM.GetString("VIEWRDA_TXT_DEFINETITLE"),dataInfo.DataType);

				this.Icon = _calibTpsRM.GetImage("tpu-rapidData16.png");

				if (toolDataCalib.Stationary)
				{
					this.LabelDescription.Text = _calibTpsRM.GetString("VIEWCAL_TXT_TOOL_STAT_DESC");
				}
				else
				{
					this.LabelDescription.Text = _calibTpsRM.GetString("VIEWCAL_TXT_TOOL_DESC");
			}

				// The base Init receives the calibration object and its methods; after that, the
				// first method is selected if the list has any entries.
				base.Init(toolDataCalib,toolDataCalib.CalibrationMethods);

				if(_cbMethods.Items.Count > 0)
				{			
					_cbMethods.SelectedIndex = 0;
				}

				// Min 3 points, max 9
				EnableNoPoints(3,9,1);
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
		/// Assigns the resource keys themselves as text; InitializeText and Init replace them with
		/// localized strings.
		/// </summary>
		private void InitializeComponent()
		{
			//Text
            this.LabelDescription.Text = "VIEWCAL_TXT_TOOL_DESC";
			this.LabelItemType.Text = "RAPID_TXT_TOOL:";
		}

        /// <summary>
        /// Runs when the calculation result dialog closes. The dialog result is read first and the
        /// dialog is disposed, then this panel is re-enabled; only an OK result commits and
        /// restarts the method.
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
