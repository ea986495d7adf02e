/*
 * Tests the work object calibration dialog on wobjdata of task T_ROB1. OpenDialog picks the user
 * frame method in Methods and the object frame method in WorkObjCalMetCbox. As in the stub's
 * CalibrationFrameMethods, index 0 is NoChange and 1 is 3-point. TeachFrame teaches three points
 * of a frame whose world pose is known, so the listed and written uframe and oframe can be
 * compared with the poses the test started from. Object points are taught in User composed with
 * Object, or in STN_1's pose composed with Object for a moved work object, and must come back as
 * Object.
 */
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Data;
using DRAVEVIO.Robotics.Tps.Calibration;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using pm = DRAVEVIO.Robotics.Controllers.Arithmetics.PoseMath;

public class WorkObjectCalibTests : Pendant
{
	/// <summary>
	/// Turn(1,2,3,20) gives Object nonzero values in all four quaternion parts, so every part is
	/// checked.
	/// </summary>
	static readonly Pose User = new Pose(new Pos(900, -200, 400), Turn(0, 0, 1, 30));
	static readonly Pose Object = new Pose(new Pos(50, 80, 10), Turn(1, 2, 3, 20));
	static readonly Pose Unit = new Pose(new Pos(1200, 400, 300), Turn(0, 0, 1, -60));

	TpsCtrlWorkObjectCalib OpenDialog(string data, int userMethod, int objectMethod)
	{
		TpsCtrlWorkObjectCalib dialog = new TpsCtrlWorkObjectCalib();
		dialog.Init(Data(data, "wobjdata"));
		Show(dialog);
		Choose(dialog, "Methods", userMethod);
		Choose(dialog, "WorkObjCalMetCbox", objectMethod);
		return dialog;
	}

	/// <summary>Teaches X1, X2 and Y1 of a frame given in world, from the row given on.</summary>
	static void TeachFrame(TpsCtrlWorkObjectCalib dialog, int row, Pose frame)
	{
		// Two points on the frame's x axis (X1, X2) and one on its y axis (Y1), in the frame's own
		// coordinates; Compose takes each into world, and the TCP reaches it pointing down,
		// teaching rows in that order from row on.
		foreach (Pos point in new[] { new Pos(100, 0, 0), new Pos(400, 0, 0), new Pos(0, 300, 0) })
		{
			MoveTcp(pm.Compose(frame, new Pose(point, new Orient())).Trans, Turn(1, 0, 0, 180));
			Teach(dialog, row++);
		}
	}

	static void AssertFrame(Pose expected, Pose actual)
	{
		AssertNear(expected.Trans.X, actual.Trans.X);
		AssertNear(expected.Trans.Y, actual.Trans.Y);
		AssertNear(expected.Trans.Z, actual.Trans.Z);
		AssertNear(expected.Rot.Q1, actual.Rot.Q1);
		AssertNear(expected.Rot.Q2, actual.Rot.Q2);
		AssertNear(expected.Rot.Q3, actual.Rot.Q3);
		AssertNear(expected.Rot.Q4, actual.Rot.Q4);
	}

	/// <summary>The nth frame listed in the result dialog.</summary>
	static Pose Listed(int nth)
	{
		// Each listed frame has X:, Y:, Z: and four quaternion rows, so the nth row of each title
		// belongs to the nth frame.
		TpsCtrlCalculationResult result = Open<TpsCtrlCalculationResult>();
		return new Pose(new Pos(Result(result, "X:", nth), Result(result, "Y:", nth), Result(result, "Z:", nth)),
			new Orient(Result(result, "Quaternion 1", nth), Result(result, "Quaternion 2", nth), Result(result, "Quaternion 3", nth), Result(result, "Quaternion 4", nth)));
	}

	[Fact]
	public void UserAndObjectFramesFromThreePointsAreListedAndWritten()
	{
		TpsCtrlWorkObjectCalib dialog = OpenDialog("wTable", 1, 1);
		// With both methods at 3-point, the three user rows come before the three object rows.
		Assert.Equal(new[] { "User point X 1", "User point X 2", "User point Y 1", "Object point X 1", "Object point X 2", "Object point Y 1" }, Column(dialog, 0));
		TeachFrame(dialog, 0, User);
		TeachFrame(dialog, 3, pm.Compose(User, Object));
		Press(dialog, "OK");
		Assert.Equal(new[] { "User method:", "3-point" }, List(Open<TpsCtrlCalculationResult>()).Items[0].SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(s => s.Text));
		AssertFrame(User, Listed(0));
		AssertFrame(Object, Listed(1));
		Press(Open<TpsCtrlCalculationResult>(), "OK");
		// Fields 3 and 4 of the written wobjdata are uframe and oframe, the stub reading ufprog
		// and ufmec as fields 1 and 2.
		var written = RapidDeclaration.Split(Value("wTable"));
		AssertFrame(User, Pose.Parse(written[3]));
		AssertFrame(Object, Pose.Parse(written[4]));
	}

	[Fact]
	public void UserFrameAloneLeavesTheObjectFrame()
	{
		TpsCtrlWorkObjectCalib dialog = OpenDialog("wTable", 1, 0);
		TeachFrame(dialog, 0, User);
		Press(dialog, "OK");
		// With NoChange for the object, only the user frame is listed, so there is exactly one X:
		// row, and the written oframe is expected to be the identity.
		Assert.Single(List(Open<TpsCtrlCalculationResult>()).Items.Cast<System.Windows.Forms.ListViewItem>(), row => row.Text == "X:");
		Press(Open<TpsCtrlCalculationResult>(), "OK");
		Assert.EndsWith(",[[0,0,0],[1,0,0,0]]]", Value("wTable"));
	}

	[Fact]
	public void BothNoChangeCalculatesNothing()
	{
		// With NoChange for both frames, OK is expected to open no result dialog.
		TpsCtrlWorkObjectCalib dialog = OpenDialog("wTable", 0, 0);
		Press(dialog, "OK");
		Assert.Null(Open<TpsCtrlCalculationResult>());
	}

	[Fact]
	public void MoveableWorkObjectTakesTheUserFrameFromItsUnit()
	{
		// wTurntable is moved by STN_1, so the user method combo is expected to be hidden, with a
		// single entry, and the dialog to name the unit; STN_1 is moved before teaching because
		// the stub's UserFrame is taken at Modify Position.
		TpsCtrlWorkObjectCalib dialog = OpenDialog("wTurntable", 0, 1);
		Assert.False(Find(dialog, "Methods").Visible);
		Assert.Single(((System.Windows.Forms.ComboBox)Find(dialog, "Methods")).Items);
		Assert.Contains("User frame moved by STN_1", Texts(dialog));
		Move("STN_1", Unit);
		// With no user rows the object rows start at 0, and the object frame is expected relative
		// to STN_1's pose.
		TeachFrame(dialog, 0, pm.Compose(Unit, Object));
		Press(dialog, "OK");
		AssertFrame(Object, Listed(0));
	}

	[Fact]
	public void SavedPointsRouteBackToTheirOwnMethodsWithTheMovingUnitsFrame()
	{
		string fixedFile = Path.GetTempFileName(), moveableFile = Path.GetTempFileName();
		TpsCtrlWorkObjectCalib dialog = OpenDialog("wTable", 1, 1);
		TeachFrame(dialog, 0, User);
		TeachFrame(dialog, 3, pm.Compose(User, Object));
		dialog.SavePositions(fixedFile);
		// Saved lines are RAPID declarations whose U_ or O_ prefix names the method they belong
		// to; loading them into a fresh dialog must give the same two frames.
		Assert.Equal(new[] { "U_PointX1", "U_PointX2", "U_PointY1", "O_PointX1", "O_PointX2", "O_PointY1" }, File.ReadAllLines(fixedFile).Select(l => RapidDeclaration.Parse(l).Name));
		dialog = OpenDialog("wTable", 1, 1);
		dialog.LoadPositions(fixedFile);
		Press(dialog, "OK");
		AssertFrame(User, Listed(0));
		AssertFrame(Object, Listed(1));

		// STN_1 is at Unit when the points are taught and at User when they are loaded, yet Object
		// is still expected, so the unit's frame from teaching must come back with the saved
		// points.
		Move("STN_1", Unit);
		dialog = OpenDialog("wTurntable", 0, 1);
		TeachFrame(dialog, 0, pm.Compose(Unit, Object));
		dialog.SavePositions(moveableFile);
		Move("STN_1", User);
		dialog = OpenDialog("wTurntable", 0, 1);
		dialog.LoadPositions(moveableFile);
		Press(dialog, "OK");
		AssertFrame(Object, Listed(0));
	}

	[Fact]
	public void OkBeforeAnyModifyPositionOnAMoveableWorkObjectAsksForIt()
	{
		string file = Path.GetTempFileName();
		// Three object points written by hand, all at the origin with identity orientation; no
		// Modify Position has read STN_1's frame before OK.
		File.WriteAllLines(file, new[] { "X1", "X2", "Y1" }.Select(n => "VAR robtarget O_Point" + n + " := " + new RobTarget { Rot = new Orient(1, 0, 0, 0) } + ";"));
		TpsCtrlWorkObjectCalib dialog = OpenDialog("wTurntable", 0, 1);
		dialog.LoadPositions(file);
		Press(dialog, "OK");
		Assert.Equal("Modify a position first, so that the user frame is read from the mechanical unit.", Open<GTPUMessageBox>().Message);
		Assert.Null(Open<TpsCtrlCalculationResult>());
	}

	[Fact]
	public void UnknownUnitIsToldAndTheObjectMethodDisabled()
	{
		// The expected message treats STN_9, wLost's unit, as unknown to the controller (the
		// stub's MechUnitInfo.CreateFromName throws for such a name); the object method combo must
		// then be disabled.
		TpsCtrlWorkObjectCalib dialog = OpenDialog("wLost", 0, 0);
		Assert.Equal("The mechanical unit STN_9 of wLost is not known: the object frame can not be calibrated.", Open<GTPUMessageBox>().Message);
		Assert.False(Find(dialog, "WorkObjCalMetCbox").Enabled);
	}
}
