/*
 * Provides the teach-pendant screen that calibrates a RAPID work object by choosing a user-frame
 * method and an object-frame method and teaching the points each one needs. Init loads the
 * work-object data, fills both method combo boxes and builds the point list, and any later change
 * of selection rebuilds that list through InitListView. ModPos stores taught positions and, when
 * the work object is moveable, also captures the mechanical unit's pose as the user frame.
 * ActionItem_Click copies both chosen methods into the calibration method before the base class
 * calculates, and FormatResultString lists the user and object frames it returns.
 * GenerateDataToSave and MatchLoadedValue save and restore taught points under U_ or O_ prefixes
 * so that the two point groups stay apart.
 */
namespace DRAVEVIO.Robotics.Tps.Calibration
{
    using DRAVEVIO.Robotics.Controllers.RapidDomain;
    using DRAVEVIO.Robotics.Dcl.Motion;
    using DRAVEVIO.Robotics.Dcl.Rapid;
    using DRAVEVIO.Robotics.Tps.Controls;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Resources;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Work-object variant of the method-points calibration view. The inherited _cbMethods holds
    /// the user-frame methods and the added _cbOMethods holds the object-frame methods, so the
    /// point list can show points from both methods at once.
    /// </summary>
    public class TpsCtrlWorkObjectCalib : TpsCtrlMasterMethodPoints_Dif, IDisposable
    {
        private Label _lbTool;
        private Label _lbActiveTool;
        /// <summary>
        /// Object-frame method selector. Its items are deep clones made in Init, so they never
        /// share parameter objects with the user-frame combo box.
        /// </summary>
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox _cbOMethods;
        private Label _lbOMethod;
        /// <summary>
        /// True while the user-frame method's points are being added to the list and false while
        /// the object-frame method's points are added. GetParamDescription reads it to choose the
        /// user or object wording for a point label.
        /// </summary>
        private bool _userPoint;

        public TpsCtrlWorkObjectCalib()
        {
            try
            {
                // InitializeComponent must run first because the next lines copy fonts onto the
                // controls it creates.
                this.InitializeComponent();
                this._lbTool.Font = base.LabelDescription.Font;
                this._lbActiveTool.Font = this._lbTool.Font;
                this._lbOMethod.Font = this._lbTool.Font;
                this._cbOMethods.Font = this._lbTool.Font;
                // The designer left resource keys in the label texts, and InitializeText swaps
                // three of them for localized strings.
                this.InitializeText();
                this.ABBinit();
                base.Name = "WorkObjCal";
            }
            catch (Exception exception)
            {
                // The constructor reports errors through the helper and does not rethrow them, so
                // the control can still be created with partly set-up labels.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlWorkObjectCalib", exception);
            }
        }

        /// <summary>
        /// Compares two poses component by component with exact floating-point equality and no
        /// tolerance, so frames that differ only by rounding count as different.
        /// </summary>
        private bool CompareFrames(Pose pose1, Pose pose2)
        {
            return (pose1.Trans.X == pose2.Trans.X) && (pose1.Trans.Y == pose2.Trans.Y) && (pose1.Trans.Z == pose2.Trans.Z) && (pose1.Rot.Q1 == pose2.Rot.Q1) && (pose1.Rot.Q2 == pose2.Rot.Q2) && (pose1.Rot.Q3 == pose2.Rot.Q3) && (pose1.Rot.Q4 == pose2.Rot.Q4);
        }

        /// <summary>
        /// A frame counts as defined when at least one quaternion component is non-zero. For
        /// example, (0,0,0,0) gives false and (1,0,0,0) gives true. ActionItem_Click uses this test
        /// to refuse a calculation on a moveable work object whose user frame has not been
        /// captured.
        /// </summary>
        private bool IsValidFrame(Pose pose1)
        {
            return (pose1.Rot.Q1 != 0.0) || (pose1.Rot.Q2 != 0.0) || (pose1.Rot.Q3 != 0.0) || (pose1.Rot.Q4 != 0.0);
        }

        protected void InitializeText()
        {
            this.LabelItemType.Text = this._calibTpsRM.GetString("RAPID_TXT_WORKOBJECT:");
            this._lbActiveTool.Text = this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_ACTTOOL:");
            this._lbOMethod.Text = this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_OBJMETHOD:");
        }

        /// <summary>
        /// Builds a point label from the parameter name. "PointX3" gives the user or object X text,
        /// a space, and "3"; "PointY1" does the same with the Y text. Names that start with neither
        /// prefix, and any name whose lookup fails, come back unchanged. "PointsX" matches neither
        /// prefix because its sixth character is 's'.
        /// </summary>
        protected override string GetParamDescription(MethodParameter param)
        {
            try
            {
                string prefix = "PointX";
                StringBuilder builder = new StringBuilder();
                if (param.Name.StartsWith(prefix))
                {
                    // The wording depends on _userPoint at the moment of the call, so the result
                    // follows whichever method group InitListView was adding last.
                    if (this._userPoint)
                    {
                        builder.Append(this._calibTpsRM.GetString("VIEWCAL_TXT_POINT_USER_X"));
                    }
                    else
                    {
                        builder.Append(this._calibTpsRM.GetString("VIEWCAL_TXT_POINT_OBJ_X"));
                    }
                    builder.Append(" ");
                    builder.Append(param.Name.Substring(prefix.Length));
                    return builder.ToString();
                }
                prefix = "PointY";
                if (param.Name.StartsWith(prefix))
                {
                    if (this._userPoint)
                    {
                        builder.Append(this._calibTpsRM.GetString("VIEWCAL_TXT_POINT_USER_Y"));
                    }
                    else
                    {
                        builder.Append(this._calibTpsRM.GetString("VIEWCAL_TXT_POINT_OBJ_Y"));
                    }
                    builder.Append(" ");
                    builder.Append(param.Name.Substring(prefix.Length));
                    return builder.ToString();
                }
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "GetParamDescription", exception);
            }
            return param.Name;
        }

        /// <summary>
        /// Fills the result list in a fixed order: the user method's name, then the user frame's X,
        /// Y and Z in millimetres and its four quaternion components, then the same rows for the
        /// object method and object frame. A frame block is skipped when the result has no "User"
        /// or "Object" entry, but the method-name row is still shown.
        /// </summary>
        protected override void FormatResultString(object result, DRAVEVIO.Robotics.Tps.Windows.Forms.ListView.ListViewItemCollection resultItems)
        {
            try
            {
                MethodParameterCollection resultParams = (MethodParameterCollection) result;
                MethodParameter paramItem = null;
                DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item;
                string unit = this._calibTpsRM.GetString("COMMON_TXT_MM");
                // The method names are read from the "UFrameMethod" and "OFrameMethod" parameters
                // that ActionItem_Click filled before the calculation, not from the current combo
                // selections.
                paramItem = base._method.Parameters.GetParamItem("UFrameMethod");
                Method userMethod = (Method) paramItem.Value;
                item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_USERMETHOD:"));
                item.SubItems.Add(userMethod.Name);
                resultItems.Add(item);
                paramItem = resultParams.GetParamItem("User");
                if (paramItem != null)
                {
                    Pose userFrame = (Pose) paramItem.Value;
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("X:");
                    item.SubItems.Add(string.Format("{0} {1}", userFrame.Trans.X.ToString(), unit));
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("Y:");
                    item.SubItems.Add(string.Format("{0} {1}", userFrame.Trans.Y.ToString(), unit));
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("Z:");
                    item.SubItems.Add(string.Format("{0} {1}", userFrame.Trans.Z.ToString(), unit));
                    resultItems.Add(item);
                    string strQ = this._calibTpsRM.GetString("VIEWCAL_TXT_RESULT_QUATERNION");
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(string.Format("{0} 1", strQ));
                    item.SubItems.Add(userFrame.Rot.Q1.ToString());
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(string.Format("{0} 2", strQ));
                    item.SubItems.Add(userFrame.Rot.Q2.ToString());
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(string.Format("{0} 3", strQ));
                    item.SubItems.Add(userFrame.Rot.Q3.ToString());
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(string.Format("{0} 4", strQ));
                    item.SubItems.Add(userFrame.Rot.Q4.ToString());
                    resultItems.Add(item);
                }
                paramItem = base._method.Parameters.GetParamItem("OFrameMethod");
                Method objectMethod = (Method) paramItem.Value;
                item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_OBJMETHOD:"));
                item.SubItems.Add(objectMethod.Name);
                resultItems.Add(item);
                paramItem = resultParams.GetParamItem("Object");
                if (paramItem != null)
                {
                    Pose objectFrame = (Pose) paramItem.Value;
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("X:");
                    item.SubItems.Add(string.Format("{0} {1}", objectFrame.Trans.X.ToString(), unit));
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("Y:");
                    item.SubItems.Add(string.Format("{0} {1}", objectFrame.Trans.Y.ToString(), unit));
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("Z:");
                    item.SubItems.Add(string.Format("{0} {1}", objectFrame.Trans.Z.ToString(), unit));
                    resultItems.Add(item);
                    string strQ = this._calibTpsRM.GetString("VIEWCAL_TXT_RESULT_QUATERNION");
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(string.Format("{0} 1", strQ));
                    item.SubItems.Add(objectFrame.Rot.Q1.ToString());
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(string.Format("{0} 2", strQ));
                    item.SubItems.Add(objectFrame.Rot.Q2.ToString());
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(string.Format("{0} 3", strQ));
                    item.SubItems.Add(objectFrame.Rot.Q3.ToString());
                    resultItems.Add(item);
                    item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(string.Format("{0} 4", strQ));
                    item.SubItems.Add(objectFrame.Rot.Q4.ToString());
                    resultItems.Add(item);
                }
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "FormatResultString", exception);
            }
        }

        /// <summary>
        /// Rebuilds the point list from the selected user method and then the selected object
        /// method, each adding its PointsX collection before its PointsY collection. A "NoChange"
        /// selection adds no points for that side, and a method lacking either collection simply
        /// skips it.
        /// </summary>
        protected override void InitListView()
        {
            try
            {
                this._lvItems.Items.Clear();
                if (this._cbMethods.SelectedIndex != -1)
                {
                    Method userMethod = ((TpsCtrlMasterMethodPoints.ComboBoxItem) this._cbMethods.Items[this._cbMethods.SelectedIndex]).Method;
                    if (userMethod.Name != "NoChange")
                    {
                        // This is set before the user points are added and reset to false before
                        // the object points are added, so labels made during each add use the
                        // right wording.
                        this._userPoint = true;
                        MethodParameter paramItem = userMethod.Parameters.GetParamItem("PointsX");
                        if (paramItem != null)
                        {
                            base.AddRobTargetsToListView((MethodParameterCollection) paramItem.Value);
                        }
                        paramItem = userMethod.Parameters.GetParamItem("PointsY");
                        if (paramItem != null)
                        {
                            base.AddRobTargetsToListView((MethodParameterCollection) paramItem.Value);
                        }
                    }
                }
                if (this._cbOMethods.SelectedIndex != -1)
                {
                    Method objectMethod = ((TpsCtrlMasterMethodPoints.ComboBoxItem) this._cbOMethods.Items[this._cbOMethods.SelectedIndex]).Method;
                    if (objectMethod.Name != "NoChange")
                    {
                        this._userPoint = false;
                        MethodParameter paramItem = objectMethod.Parameters.GetParamItem("PointsX");
                        if (paramItem != null)
                        {
                            base.AddRobTargetsToListView((MethodParameterCollection) paramItem.Value);
                        }
                        paramItem = objectMethod.Parameters.GetParamItem("PointsY");
                        if (paramItem != null)
                        {
                            base.AddRobTargetsToListView((MethodParameterCollection) paramItem.Value);
                        }
                    }
                }
                // The menus are refreshed after the list changes, because the number of points
                // shown has just changed.
                base.EnableMenus();
                this._lvItems.Invalidate();
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "InitListView", exception);
            }
        }

        /// <summary>
        /// Clears the taught targets of every method in both combo boxes, not just the selected
        /// ones, so switching methods later does not bring back old positions. "NoChange" entries
        /// are skipped because they carry no points.
        /// </summary>
        protected override void ResetRobTargets()
        {
            try
            {
                foreach (TpsCtrlMasterMethodPoints.ComboBoxItem item in this._cbMethods.Items)
                {
                    if (item.Method.Name != "NoChange")
                    {
                        MethodParameter paramItem = item.Method.Parameters.GetParamItem("PointsX");
                        if (paramItem != null)
                        {
                            base.ResetRobTargetsFromCollection((MethodParameterCollection) paramItem.Value);
                        }
                        paramItem = item.Method.Parameters.GetParamItem("PointsY");
                        if (paramItem != null)
                        {
                            base.ResetRobTargetsFromCollection((MethodParameterCollection) paramItem.Value);
                        }
                    }
                }
                foreach (TpsCtrlMasterMethodPoints.ComboBoxItem item in this._cbOMethods.Items)
                {
                    if (item.Method.Name != "NoChange")
                    {
                        MethodParameter paramItem = item.Method.Parameters.GetParamItem("PointsX");
                        base.ResetRobTargetsFromCollection((MethodParameterCollection) paramItem.Value);
                        paramItem = item.Method.Parameters.GetParamItem("PointsY");
                        base.ResetRobTargetsFromCollection((MethodParameterCollection) paramItem.Value);
                    }
                }
                ((WorkObjectDataCalib) base._dataCalib).UserFrame = new Pose();
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "ResetRobTargets", exception);
            }
        }

        /// <summary>
        /// Turns every listed point into a robtarget save record. A point found in the selected
        /// user method's PointsX or PointsY is named with a "U_" prefix and every other point with
        /// "O_", so "PointX1" from the user method becomes "U_PointX1" and the same name from the
        /// object method becomes "O_PointX1". A moveable work object also saves its user frame as
        /// the pose "UFrame". Any exception makes the method return null instead of a partial list.
        /// </summary>
        protected override ArrayList GenerateDataToSave()
        {
            ArrayList list;
            try
            {
                list = new ArrayList();
                MethodParameterCollection pointsX = null;
                MethodParameterCollection pointsY = null;
                if (this._cbMethods.SelectedIndex != -1)
                {
                    Method method = ((TpsCtrlMasterMethodPoints.ComboBoxItem) this._cbMethods.Items[this._cbMethods.SelectedIndex]).Method;
                    if (method.Name != "NoChange")
                    {
                        pointsX = (MethodParameterCollection) method.Parameters.GetParamItem("PointsX").Value;
                        pointsY = (MethodParameterCollection) method.Parameters.GetParamItem("PointsY").Value;
                    }
                }
                foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item in this._lvItems.Items)
                {
                    MethodParameter tag;
                    if ((tag = item.Tag as MethodParameter) != null)
                    {
                        string name;
                        if (((pointsX != null) && pointsX.Contains(tag)) || ((pointsY != null) && pointsY.Contains(tag)))
                        {
                            name = string.Format("U_{0}", tag.Name);
                        }
                        else
                        {
                            name = string.Format("O_{0}", tag.Name);
                        }
                        list.Add(new TpsCtrlMasterMethodPoints.DataEx(name, "robtarget", tag.Value));
                    }
                }
                WorkObjectDataCalib calib = (WorkObjectDataCalib) base._dataCalib;
                if (calib.Moveable)
                {
                    list.Add(new TpsCtrlMasterMethodPoints.DataEx("UFrame", "pose", calib.UserFrame));
                }
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "GenerateDataToSave", exception);
                return null;
            }
            return list;
        }

        /// <summary>
        /// Reverses the naming used by GenerateDataToSave. "UFrame" restores the user frame when
        /// the work object is moveable. Any other name selects a combo box by its first character
        /// ('U' picks the user methods and anything else the object methods), drops the
        /// two-character prefix, and writes the value into the first listed point with that name
        /// that belongs to the chosen combo box's selected method.
        /// </summary>
        protected override void MatchLoadedValue(string name, object value)
        {
            try
            {
                WorkObjectDataCalib dataCalib = (WorkObjectDataCalib) base._dataCalib;
                if (dataCalib.Moveable && ("UFrame" == name))
                {
                    dataCalib.UserFrame = (Pose) value;
                }
                else
                {
                    char ch = name[0];
                    // A name shorter than two characters throws here, and the catch below reports
                    // it.
                    name = name.Substring(2);
                    MethodParameterCollection pointsX = null;
                    MethodParameterCollection pointsY = null;
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox box = ch == 'U' ? this._cbMethods : this._cbOMethods;
                    if (box.SelectedIndex != -1)
                    {
                        Method method = ((TpsCtrlMasterMethodPoints.ComboBoxItem) box.SelectedItem).Method;
                        if (method.Name != "NoChange")
                        {
                            pointsX = (MethodParameterCollection) method.Parameters.GetParamItem("PointsX").Value;
                            pointsY = (MethodParameterCollection) method.Parameters.GetParamItem("PointsY").Value;
                        }
                    }
                    foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item in this._lvItems.Items)
                    {
                        MethodParameter parameter = item.Tag as MethodParameter;
                        if ((parameter != null) && (parameter.Name == name))
                        {
                            // Both method groups can hold points with the same name, so the
                            // membership test keeps "U_PointX1" from landing in the object
                            // method's "PointX1".
                            if (((pointsX != null) && pointsX.Contains(parameter)) || ((pointsY != null) && pointsY.Contains(parameter)))
                            {
                                parameter.Value = value;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "MatchLoadedValue", exception);
            }
        }

        /// <summary>
        /// Sets up the view for one work object. It resolves the mechanical unit named by the data
        /// when the frame is not program-moved, fills both combo boxes from the frame methods,
        /// adapts the labels for moveable or fixed work objects, stores the calibration state in
        /// the base fields, shows the active tool, and selects the first method in each combo box
        /// before building the point list.
        /// </summary>
        public void Init(RapidDataInfo dataInfo)
        {
            try
            {
                WorkObjectDataCalib dataCalib = new WorkObjectDataCalib(dataInfo);
                MechUnitInfo unitInfo = new MechUnitInfo();
                base.Text = string.Format(this._calibTpsRM.GetString("VIEWRDA_TXT_DEFINETITLE"), dataInfo.DataType);
                base.Icon = this._calibTpsRM.GetImage("tpu-rapidData16.png");
                if (!dataCalib.UfProg)
                {
                    try
                    {
                        unitInfo = MechUnitInfo.CreateFromName(dataCalib.UfMec);
                    }
                    catch (DRAVEVIO.Robotics.GeneralException)
                    {
                        unitInfo = new MechUnitInfo();
                    }
                    catch (Exception exception)
                    {
                        DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Init1", exception);
                    }
                    if (unitInfo.Url == null)
                    {
                        DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox.Show(this, null, string.Format(this._calibTpsRM.GetString("VIEWCAL_TXT_MECH_UNKNOWN"), dataCalib.Name, dataCalib.UfMec));
                        // Without a known unit, the object method cannot be chosen, so its combo
                        // box is disabled after the warning.
                        this._cbOMethods.Enabled = false;
                    }
                    dataCalib.UfMecInfo = unitInfo;
                }
                this._cbMethods.Items.Clear();
                this._cbOMethods.Items.Clear();
                foreach (Method method in dataCalib.CalibrationFrameMethods)
                {
                    // A moveable work object offers only "NoChange" in the user combo box, since
                    // its user frame comes from ModPos instead of taught points. A fixed work
                    // object offers every method.
                    if (!dataCalib.Moveable || (method.Name == "NoChange"))
                    {
                        this._cbMethods.Items.Add(new TpsCtrlMasterMethodPoints.ComboBoxItem(method));
                    }
                    // The object combo box gets deep copies, so points taught for an object method
                    // never change the same-named parameters of the user method.
                    this._cbOMethods.Items.Add(new TpsCtrlMasterMethodPoints.ComboBoxItem(method.CloneDeep()));
                }
                if (dataCalib.Moveable)
                {
                    base.LabelDescription.Text = this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_MOVE_DESC");
                    base.LabelAction.Text = this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_MOVE_ACTION");
                    this._cbMethods.Visible = false;
                    // The hidden user combo box's width is given to the label, which then shows
                    // the mechanical unit name in that space.
                    this._lbMethod.Width = this._lbMethod.Width + this._cbMethods.Width;
                    this._lbMethod.Text = string.Format(this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_MOVE_MECHUNIT"), dataCalib.UfMec);
                }
                else
                {
                    base.LabelDescription.Text = this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_DESC");
                    base.LabelAction.Text = this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_ACTION");
                    this._lbMethod.Text = this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_USERMETHOD:");
                }
                base._motionServer = new DRAVEVIO.Robotics.Dcl.Motion.Motion();
                base._mechUnit = null;
                base._dataCalib = dataCalib;
                // The first calibration method is taken as the one whose "UFrameMethod" and
                // "OFrameMethod" parameters ActionItem_Click fills, so at least one entry is
                // required.
                base._method = dataCalib.CalibrationMethods[0];
                this.LabelItem.Text = dataCalib.Name;
                // The tool label shows the active unit's tool, which can differ from the work
                // object's own mechanical unit.
                unitInfo = MechUnitInfo.CreateFromName(base._motionServer.ActiveMechUnitName);
                using (MechUnit unit = new MechUnit(unitInfo))
                {
                    this._lbTool.Text = unit.ActiveToolName;
                }
                // Each combo box must hold at least one item here. Selecting an item can raise
                // SelectedIndexChanged, and InitListView is then called explicitly so the list is
                // built once both selections are set.
                this._cbMethods.SelectedIndex = 0;
                this._cbOMethods.SelectedIndex = 0;
                this.InitListView();
            }
            catch (DRAVEVIO.Robotics.GeneralException exception)
            {
                // GeneralException goes back to the caller through ReThrowException, while other
                // exceptions are only reported.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this, "Init", exception);
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Init", exception);
            }
        }

        /// <summary>
        /// The label texts set here are resource keys, and InitializeText and Init replace them
        /// with localized text. The inherited _lbMethod and _cbMethods are already created by the
        /// base class and are only repositioned here.
        /// </summary>
        private void InitializeComponent()
        {
            this._lbTool = new Label();
            this._lbActiveTool = new Label();
            this._cbOMethods = new DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox();
            this._lbOMethod = new Label();
            this._lbMethod.Location = new Point(16, 112);
            this._lbMethod.Size = new Size(112, 24);
            this._lbMethod.Text = "VIEWCAL_TXT_WOBJ_USERMETHOD:";
            this._cbMethods.Location = new Point(128, 112);
            this._cbMethods.Size = new Size(160, 28);
            base._chHeader1.Width = 300;
            base._chHeader2.Width = 338;
            base.LabelAction.Text = "VIEWCAL_TXT_WOBJ_ACTION";
            base.LabelDescription.Text = "VIEWCAL_TXT_WOBJ_DESC";
            this.LabelItem.Size = new Size(160, 24);
            base.LabelItemType.Text = "RAPID_TXT_WORKOBJECT:";
            base.InfoPanel.Controls.Add(this._lbTool);
            base.InfoPanel.Controls.Add(this._lbActiveTool);
            base.InfoPanel.Controls.Add(this._lbOMethod);
            base.InfoPanel.Controls.Add(this._cbOMethods);
            this._lbTool.Location = new Point(492, 32);
            this._lbTool.Size = new Size(144, 23);
            this._lbTool.Text = "_lbTool";
            this._lbTool.TextAlign = ContentAlignment.TopLeft;
            this._lbActiveTool.Location = new Point(356, 32);
            this._lbActiveTool.Size = new Size(128, 23);
            this._lbActiveTool.Text = "VIEWCAL_TXT_WOBJ_ACTTOOL:";
            this._lbActiveTool.TextAlign = ContentAlignment.TopRight;
            this._cbOMethods.Location = new Point(456, 112);
            this._cbOMethods.Size = new Size(160, 28);
            this._cbOMethods.SelectedIndexChanged += new EventHandler(this._cbMethods_SelectedIndexChanged);
            this._lbOMethod.Location = new Point(312, 112);
            this._lbOMethod.Size = new Size(128, 24);
            this._lbOMethod.Text = "VIEWCAL_TXT_WOBJ_OBJMETHOD:";
            this._lbOMethod.TextAlign = ContentAlignment.TopRight;
        }

        private void ABBinit()
        {
            // Gives the object-method combo box its own control Name, separate from the
            // "WorkObjCal" Name of the whole view.
            this._cbOMethods.Name = "WorkObjCalMetCbox";
        }

        /// <summary>
        /// For a moveable work object, reads the tool0 position of the work object's mechanical
        /// unit in world coordinates and stores it as the user frame before the base class records
        /// the selected point. If the position read fails CheckGetPos, the method returns without
        /// recording the point either. Nothing happens when no list item is selected.
        /// </summary>
        protected override void OnModPos_Click(object sender, EventArgs e)
        {
            try
            {
                DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem selectedItem = this._lvItems.SelectedItem;
                if (selectedItem != null)
                {
                    WorkObjectDataCalib dataCalib = (WorkObjectDataCalib) base._dataCalib;
                    if (dataCalib.Moveable)
                    {
                        RobTarget target = new RobTarget();
                        if (!base.CheckGetPos(MechUnit.GetPositionTool0(dataCalib.UfMec, ref target, CoordinateSystemType.World)))
                        {
                            return;
                        }
                        dataCalib.UserFrame = new Pose {
                            Rot = target.Rot,
                            Trans = target.Trans
                        };
                    }
                    base.OnModPos_Click(sender, e);
                }
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnModPos_Click", exception);
            }
        }

        /// <summary>
        /// Runs when the result dialog closes. It disposes the dialog and re-enables the view, and
        /// on OK commits the calculated value and restarts the dialog. When the commit throws a
        /// GeneralException, the "newValue" result is instead offered in a RAPID data-write dialog,
        /// and Show_Close disposes that dialog when it closes.
        /// </summary>
        protected override void OnCalculationResult_Closed(object sender, EventArgs e)
        {
            try
            {
                TpsCtrlCalculationResult result = (TpsCtrlCalculationResult) sender;
                DialogResult dialogResult = result.DialogResult;
                result.Dispose();
                base.Enabled = true;
                if (dialogResult == DialogResult.OK)
                {
                    TpsCtrlRapidDataWrite write = null;
                    try
                    {
                        base._method.Commit();
                        this.ReStartDialog();
                    }
                    catch (DRAVEVIO.Robotics.GeneralException)
                    {
                        MethodParameter paramItem = ((MethodParameterCollection) base._methodReadyEventArgs.Result).GetParamItem("newValue");
                        write = new TpsCtrlRapidDataWrite(base._dataCalib.RapidDataInfo, paramItem.Value.ToString(), RapidData.ValueType.RAPID);
                        write.Closed += new EventHandler(this.Show_Close);
                        write.ShowMe(this);
                    }
                }
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnCalculationResult_Closed", exception);
            }
        }

        private void Show_Close(object sender, EventArgs e)
        {
            try
            {
                TpsCtrlRapidDataWrite write = (TpsCtrlRapidDataWrite) sender;
                if (write != null)
                {
                    write.Dispose();
                }
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "Show_Close", exception);
            }
        }

        /// <summary>
        /// Writes both selected methods into the calibration method's "UFrameMethod" and
        /// "OFrameMethod" parameters, then starts the base calculation. When both selections are
        /// "NoChange", nothing is calculated. A moveable work object whose user frame has no
        /// non-zero quaternion component gets an error message instead of a calculation.
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            {
                MethodParameter paramItem = base._method.Parameters.GetParamItem("UFrameMethod");
                Method userMethod = ((TpsCtrlMasterMethodPoints.ComboBoxItem) this._cbMethods.SelectedItem).Method;
                paramItem.Value = userMethod;
                paramItem = base._method.Parameters.GetParamItem("OFrameMethod");
                Method objectMethod = ((TpsCtrlMasterMethodPoints.ComboBoxItem) this._cbOMethods.SelectedItem).Method;
                paramItem.Value = objectMethod;
                if ((objectMethod.Name != "NoChange") || (userMethod.Name != "NoChange"))
                {
                    WorkObjectDataCalib dataCalib = (WorkObjectDataCalib) base._dataCalib;
                    if (dataCalib.Moveable && !this.IsValidFrame(dataCalib.UserFrame))
                    {
                        GTPUMessageBox.Show(this, null, this._calibTpsRM.GetString("VIEWCAL_TXT_WOBJ_USERDECLARE"), this._calibTpsRM.GetString("VIEWCAL_TXT_GTPUERROR"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
                    }
                    else
                    {
                        base.ActionItem_Click(sender, e);
                    }
                }
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ActionItem_Click", exception);
            }
        }

        /// <summary>
        /// Serves both combo boxes, using the sender to skip events where the selection was cleared
        /// to -1.
        /// </summary>
        protected override void _cbMethods_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox box = (DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox) sender;
                if (box.SelectedIndex != -1)
                {
                    this.InitListView();
                }
            }
            catch (Exception exception)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "_cbMethods_SelectedIndexChanged", exception);
            }
        }
    }
}
