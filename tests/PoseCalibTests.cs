using System.Linq;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps.Calibration;
using Xunit;
using pm = DRAVEVIO.Robotics.Controllers.Arithmetics.PoseMath;

public class PoseCalibTests : Pendant
{
	/// <summary>
	/// With a half angle of 45°, Turn gives about [0.7071,0,0,0.7071] for this quarter turn about
	/// z; the assertions compare the result's Q1 and Q4 with these.
	/// </summary>
	static readonly Pose Displacement = new Pose(new Pos(100, 50, -20), Turn(0, 0, 1, 90));
	/// <summary>
	/// Three points that do not lie on one line, so the displacement between them and their moved
	/// copies is determined.
	/// </summary>
	static readonly Pos[] Points = { new Pos(900, 0, 300), new Pos(1000, 200, 300), new Pos(800, 100, 450) };

	static TpsCtrlPoseCalib OpenDialog(string data)
	{
		TpsCtrlPoseCalib dialog = new TpsCtrlPoseCalib();
		dialog.Init(Data(data, "pose"));
		return Show(dialog);
	}

	static TpsCtrlPoseCalib Teach3(string data)
	{
		TpsCtrlPoseCalib dialog = OpenDialog(data);
		for (int i = 0; i < 3; i++)
		{
			// Turn(1,0,0,180) has a half angle of 90°, giving about [0,1,0,0]: a half turn about
			// x, the tool pointing down.
			MoveTcp(Points[i], Turn(1, 0, 0, 180));
			Teach(dialog, i);
			// The moved point is Points[i] taken through Displacement and taught with another
			// orientation, 150° about the x=y axis; since the expected result is still
			// Displacement, only the TCP positions are expected to count.
			MoveTcp(pm.Compose(Displacement, new Pose(Points[i], new Orient())).Trans, Turn(1, 1, 0, 150));
			Teach(dialog, 3 + i);
		}
		return dialog;
	}

	[Fact]
	public void ThreePointsGiveTheDisplacementAndOkWritesIt()
	{
		// After OK, the newest TpsCtrlCalculationResult is expected to name the method Pose in its
		// first row and list Displacement's translation and quaternion.
		TpsCtrlPoseCalib dialog = Teach3("pDisplace");
		Press(dialog, "OK");
		TpsCtrlCalculationResult result = Open<TpsCtrlCalculationResult>();
		Assert.Equal("Pose", List(result).Items[0].SubItems[1].Text);
		AssertNear(0, Result(result, "Max error"));
		AssertNear(100, Result(result, "X:"));
		AssertNear(50, Result(result, "Y:"));
		AssertNear(-20, Result(result, "Z:"));
		AssertNear(Displacement.Rot.Q1, Result(result, "Quaternion 1"));
		AssertNear(Displacement.Rot.Q4, Result(result, "Quaternion 4"));
		Press(result, "OK");
		// The controller file must now hold the new pose; after the commit the dialog is expected
		// to be enabled again, with every row back to Not modified.
		Pose written = Pose.Parse(Value("pDisplace"));
		AssertNear(100, written.Trans.X);
		AssertNear(Displacement.Rot.Q4, written.Rot.Q4);
		Assert.True(dialog.Enabled);
		Assert.All(Column(dialog, 1), status => Assert.Equal("Not modified", status));
	}

	[Fact]
	public void FourPointsGrowBothCollections()
	{
		TpsCtrlPoseCalib dialog = OpenDialog("pDisplace");
		// Index 1 of the Points combo is expected to mean four points, adding one row to the point
		// list and one to the moved-point list.
		Choose(dialog, "Points", 1);
		Assert.Equal(new[] { "Point 1", "Point 2", "Point 3", "Point 4", "Moved point 1", "Moved point 2", "Moved point 3", "Moved point 4" }, Column(dialog, 0));
	}

	[Fact]
	public void RefusedCommitOpensTheWriteDialogAndWriteStoresTheValue()
	{
		TpsCtrlPoseCalib dialog = Teach3("pFixed");
		Press(dialog, "OK");
		Press(Open<TpsCtrlCalculationResult>(), "OK");
		Assert.Equal("[[0,0,0],[1,0,0,0]]", Value("pFixed"));
		// The write dialog is expected to show the calculated value as RAPID text; its Write goes
		// through RapidData.Write, which stores with persOnly false, so the shown text ends up in
		// pFixed.
		DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidDataWrite write = Open<DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidDataWrite>();
		string shown = Find(write, "Value").Text;
		AssertNear(100, Pose.Parse(shown).Trans.X);
		Press(write, "Write");
		Assert.Equal(shown, Value("pFixed"));
	}

	[Fact]
	public void ResetAllLeavesNoPointModifiedAndOkDisabled()
	{
		TpsCtrlPoseCalib dialog = Teach3("pDisplace");
		// OK is enabled once all six rows are modified; ResetAll is expected to clear every row
		// and disable OK again.
		Assert.True(Find(dialog, "OK").Enabled);
		Press(dialog, "ResetAll");
		Assert.All(Column(dialog, 1), status => Assert.Equal("Not modified", status));
		Assert.False(Find(dialog, "OK").Enabled);
	}

	[Fact]
	public void ModifyPositionWithNoRowSelectedChangesNothing()
	{
		TpsCtrlPoseCalib dialog = OpenDialog("pDisplace");
		// With no row selected, ModPos is expected to be disabled, so pressing it changes no
		// status.
		Press(dialog, "ModPos");
		Assert.False(Find(dialog, "ModPos").Enabled);
		Assert.All(Column(dialog, 1), status => Assert.Equal("Not modified", status));
	}

	[Fact]
	public void PointsOnOneLineAreReportedAndTheDialogStaysUsable()
	{
		TpsCtrlPoseCalib dialog = OpenDialog("pDisplace");
		for (int i = 0; i < 6; i++)
		{
			// TCP positions 50 mm apart along x (800 to 1050), all at y 0 and z 300, so the points
			// and the moved points each lie on one line; the test expects a message box instead of
			// a result, and a dialog that is still enabled.
			MoveTcp(new Pos(800 + 50 * i, 0, 300), Turn(1, 0, 0, 180));
			Teach(dialog, i);
		}
		Press(dialog, "OK");
		Assert.NotNull(Open<DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox>());
		Assert.Null(Open<TpsCtrlCalculationResult>());
		Assert.True(dialog.Enabled);
		Assert.True(Find(dialog, "OK").Enabled);
	}

	[Fact]
	public void SavedPointsLoadIntoAFreshDialog()
	{
		string file = System.IO.Path.GetTempFileName();
		// Points taught in one dialog and saved to a file are expected to give the same X of 100
		// once loaded into a fresh dialog.
		Teach3("pDisplace").SavePositions(file);
		TpsCtrlPoseCalib dialog = OpenDialog("pDisplace");
		dialog.LoadPositions(file);
		Press(dialog, "OK");
		AssertNear(100, Result(Open<TpsCtrlCalculationResult>(), "X:"));
	}
}
