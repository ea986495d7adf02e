// Stand-in for the controller's arithmetics library: vector, quaternion and pose math.
using System;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Controllers.Arithmetics
{
	public static class PoseMath
	{
		public static Pos Add(Pos a, Pos b) { return new Pos(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Pos Sub(Pos a, Pos b) { return new Pos(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Pos Scale(Pos a, double f) { return new Pos(a.X * f, a.Y * f, a.Z * f); }
		public static double Dot(Pos a, Pos b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
		public static Pos Cross(Pos a, Pos b) { return new Pos(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
		public static double Norm(Pos a) { return Math.Sqrt(Dot(a, a)); }

		/// <summary>The unit vector of a; throws GeneralException for a (nearly) zero vector.</summary>
		public static Pos Unit(Pos a)
		{
			double n = Norm(a);
			if (n < 1e-6)
			{
				throw new GeneralException("The points give no direction.", null);
			}
			return Scale(a, 1 / n);
		}

		public static Orient Mul(Orient a, Orient b)
		{
			return new Orient(a.Q1 * b.Q1 - a.Q2 * b.Q2 - a.Q3 * b.Q3 - a.Q4 * b.Q4,
				a.Q1 * b.Q2 + a.Q2 * b.Q1 + a.Q3 * b.Q4 - a.Q4 * b.Q3,
				a.Q1 * b.Q3 - a.Q2 * b.Q4 + a.Q3 * b.Q1 + a.Q4 * b.Q2,
				a.Q1 * b.Q4 + a.Q2 * b.Q3 - a.Q3 * b.Q2 + a.Q4 * b.Q1);
		}

		public static Orient Conj(Orient q) { return new Orient(q.Q1, -q.Q2, -q.Q3, -q.Q4); }

		/// <summary>Rotates v by the quaternion q, normalised as the controller does.</summary>
		public static Pos Rotate(Orient q, Pos v)
		{
			Orient r = Mul(Mul(q, new Orient(0, v.X, v.Y, v.Z)), Conj(q));
			return Scale(new Pos(r.Q2, r.Q3, r.Q4), 1 / (q.Q1 * q.Q1 + q.Q2 * q.Q2 + q.Q3 * q.Q3 + q.Q4 * q.Q4));
		}

		/// <summary>The point p given in frame a, expressed where a is given.</summary>
		public static Pos Transform(Pose a, Pos p) { return Add(a.Trans, Rotate(a.Rot, p)); }

		/// <summary>The pose b given in frame a, expressed where a is given.</summary>
		public static Pose Compose(Pose a, Pose b) { return new Pose(Transform(a, b.Trans), Mul(a.Rot, b.Rot)); }

		public static Pose Inverse(Pose a)
		{
			Orient c = Conj(a.Rot);
			return new Pose(Scale(Rotate(c, a.Trans), -1), c);
		}

		/// <summary>The quaternion of the rotation whose columns are the unit axes x, y, z.</summary>
		public static Orient FromAxes(Pos x, Pos y, Pos z)
		{
			double t = x.X + y.Y + z.Z;
			Orient q;
			if (t > 0)
			{
				double s = 2 * Math.Sqrt(t + 1);
				q = new Orient(s / 4, (y.Z - z.Y) / s, (z.X - x.Z) / s, (x.Y - y.X) / s);
			}
			else if (x.X > y.Y && x.X > z.Z)
			{
				double s = 2 * Math.Sqrt(1 + x.X - y.Y - z.Z);
				q = new Orient((y.Z - z.Y) / s, s / 4, (y.X + x.Y) / s, (z.X + x.Z) / s);
			}
			else if (y.Y > z.Z)
			{
				double s = 2 * Math.Sqrt(1 + y.Y - x.X - z.Z);
				q = new Orient((z.X - x.Z) / s, (y.X + x.Y) / s, s / 4, (z.Y + y.Z) / s);
			}
			else
			{
				double s = 2 * Math.Sqrt(1 + z.Z - x.X - y.Y);
				q = new Orient((x.Y - y.X) / s, (z.X + x.Z) / s, (z.Y + y.Z) / s, s / 4);
			}
			return q.Q1 < 0 ? new Orient(-q.Q1, -q.Q2, -q.Q3, -q.Q4) : q;
		}
	}
}
