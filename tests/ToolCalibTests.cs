/*
 * Tests the tool calibration dialog on tooldata of task T_ROB1. Each test opens TpsCtrlToolCalib
 * and picks a method by its index in the Methods combo. It then teaches four approaches, placing
 * ROB_1's tool0 so that the tool point Tcp, given in the tool0 frame, rests on the fixed world
 * point Spot. A correct calculation must therefore give back Tcp, or Spot for a stationary tool,
 * and OK in the result must write the tframe to the controller file.
 */
using System.Linq;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps.Calibration;
using Xunit;
using pm = DRAVEVIO.Robotics.Controllers.Arithmetics.PoseMath;

public class ToolCalibTests : Pendant
{
	static readonly Pos Tcp = new Pos(10, -20, 150);
	static readonly Pos Spot = new Pos(700, 100, 300);
	/// <summary>
	/// Each orientation is a tilt (0°, 30° and −30° about y, 35° about the x=y axis) combined with
	/// the half turn about x that points the tool down; Turn with 0° gives [1,0,0,0], so the first
	/// approach is the plain downward one.
	/// </summary>
	static readonly Orient[] Approaches = new[] { Turn(0, 1, 0, 0), Turn(0, 1, 0, 30), Turn(0, 1, 0, -30), Turn(1, 1, 0, 35) }
		.Select(t => pm.Mul(t, Turn(1, 0, 0, 180))).ToArray();

	/// <summary>Approaches the spot with the tool point in four orientations.</summary>
	TpsCtrlToolCalib TeachApproaches(string tool, int method)
	{
		TpsCtrlToolCalib dialog = new TpsCtrlToolCalib();
		dialog.Init(Data(tool, "tooldata"));
		Show(dialog);
		Choose(dialog, "Methods", method);
		for (int i = 0; i < 4; i++)
		{
			// tool0's position is Spot minus Tcp turned by the approach, so tool0 plus the turned
			// Tcp lands on Spot in each of the four rows.
			Move("ROB_1", new Pose(pm.Sub(Spot, pm.Rotate(Approaches[i], Tcp)), Approaches[i]));
			Teach(dialog, i);
		}
		return dialog;
	}

	[Fact]
	public void DefaultOrientGivesTheToolPointAndOkWritesTheTframe()
	{
		// Index 0 is TCP (default orient.) in the stub's ToolDataCalib method order.
		TpsCtrlToolCalib dialog = TeachApproaches("tGripper", 0);
		Press(dialog, "OK");
		TpsCtrlCalculationResult result = Open<TpsCtrlCalculationResult>();
		AssertNear(0, Result(result, "Max error"));
		AssertNear(Tcp.X, Result(result, "X:"));
		AssertNear(Tcp.Y, Result(result, "Y:"));
		AssertNear(Tcp.Z, Result(result, "Z:"));
		Press(result, "OK");
		// Field 1 of the written tooldata is the tframe: its Z must be 150 and its Q1 exactly 1
		// for the default orientation; field 2 is expected to read exactly the text given.
		var written = DRAVEVIO.Robotics.Dcl.Data.RapidDeclaration.Split(Value("tGripper"));
		Pose tframe = Pose.Parse(written[1]);
		AssertNear(Tcp.Z, tframe.Trans.Z);
		Assert.Equal(1, tframe.Rot.Q1);
		Assert.Equal("[2.5,[0,0,50],[1,0,0,0],0,0,0]", written[2]);
	}

	[Fact]
	public void ZAndXElongatorsGiveTheOrientation()
	{
		Orient expected = Turn(0, 1, 1, 40);
		// Index 2 is TCP&Z,X, which adds the ElongatorX and ElongatorZ rows after the four points,
		// hence six rows.
		TpsCtrlToolCalib dialog = TeachApproaches("tGripper", 2);
		Pose last = new Pose(pm.Sub(Spot, pm.Rotate(Approaches[3], Tcp)), Approaches[3]);
		Assert.Equal(6, Column(dialog, 0).Length);
		for (int axis = 0; axis < 2; axis++)
		{
			// Starting each time from the last approach, tool0 moves 80 mm along the expected
			// frame's x axis (row 4) and then its z axis (row 5), turned into world by the
			// approach, without changing orientation; the result's quaternion must equal expected.
			Pos along = pm.Rotate(Approaches[3], pm.Rotate(expected, axis == 0 ? new Pos(80, 0, 0) : new Pos(0, 0, 80)));
			Move("ROB_1", new Pose(pm.Add(last.Trans, along), last.Rot));
			Teach(dialog, 4 + axis);
		}
		Press(dialog, "OK");
		TpsCtrlCalculationResult result = Open<TpsCtrlCalculationResult>();
		AssertNear(expected.Q1, Result(result, "Quaternion 1"));
		AssertNear(expected.Q2, Result(result, "Quaternion 2"));
		AssertNear(expected.Q3, Result(result, "Quaternion 3"));
		AssertNear(expected.Q4, Result(result, "Quaternion 4"));
	}

	[Fact]
	public void StationaryToolIsDescribedAndGivesTheFixedPointInWorld()
	{
		// tStationary is expected to be a stationary tool (robhold FALSE, as the stub's Stationary
		// reads it), so the dialog shows the stationary text and the result is the fixed point in
		// world, which is Spot.
		TpsCtrlToolCalib dialog = TeachApproaches("tStationary", 0);
		Assert.Contains("Define the fixed point of a stationary tool.", Texts(dialog));
		Press(dialog, "OK");
		TpsCtrlCalculationResult result = Open<TpsCtrlCalculationResult>();
		AssertNear(Spot.X, Result(result, "X:"));
		AssertNear(Spot.Z, Result(result, "Z:"));
	}

	[Fact]
	public void CorrectMechUnitActiveOnlyForAToolOfTheActiveUnitsTask()
	{
		TpsCtrlToolCalib dialog = new TpsCtrlToolCalib();
		Assert.True(dialog.CorrectMechUnitActive(Data("tGripper", "tooldata")));
		Assert.False(dialog.CorrectMechUnitActive(new DRAVEVIO.Robotics.Dcl.Rapid.RapidDataInfo("T_ROB2", "tGripper", "tooldata")));
	}
}
