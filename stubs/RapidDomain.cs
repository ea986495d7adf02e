// Stand-in for the controller's RAPID data types: pos, orient, pose and robtarget, with their RAPID text.
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
	public struct Pos
	{
		public double X, Y, Z;
		public Pos(double x, double y, double z) { X = x; Y = y; Z = z; }
		public override string ToString() { return "[" + Rapid.Num(X) + "," + Rapid.Num(Y) + "," + Rapid.Num(Z) + "]"; }
	}

	public struct Orient
	{
		public double Q1, Q2, Q3, Q4;
		public Orient(double q1, double q2, double q3, double q4) { Q1 = q1; Q2 = q2; Q3 = q3; Q4 = q4; }
		public override string ToString() { return "[" + Rapid.Num(Q1) + "," + Rapid.Num(Q2) + "," + Rapid.Num(Q3) + "," + Rapid.Num(Q4) + "]"; }
	}

	public struct Pose
	{
		public Pos Trans;
		public Orient Rot;
		public Pose(Pos trans, Orient rot) { Trans = trans; Rot = rot; }
		public override string ToString() { return "[" + Trans + "," + Rot + "]"; }

		/// <summary>Reads the first seven numbers of a RAPID value: [[x,y,z],[q1,q2,q3,q4]]...</summary>
		public static Pose Parse(string text)
		{
			double[] n = Rapid.Numbers(text);
			return new Pose(new Pos(n[0], n[1], n[2]), new Orient(n[3], n[4], n[5], n[6]));
		}
	}

	public struct RobTarget
	{
		public Pos Trans;
		public Orient Rot;
		public override string ToString() { return "[" + Trans + "," + Rot + ",[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]"; }

		public static RobTarget Parse(string text)
		{
			Pose p = Pose.Parse(text);
			return new RobTarget { Trans = p.Trans, Rot = p.Rot };
		}
	}

	internal static class Rapid
	{
		internal static string Num(double v) { return v.ToString("0.######", CultureInfo.InvariantCulture); }

		internal static double[] Numbers(string text)
		{
			return Regex.Matches(text, @"[-+]?[0-9.]+(?:[eE][-+]?[0-9]+)?").Cast<Match>()
				.Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
		}
	}
}
