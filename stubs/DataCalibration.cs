// Stand-in for the controller library's calibration computations: pose, tool and work object
// frames from taught tool0 poses, by least squares where there are more points than needed.
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Data;
using DRAVEVIO.Robotics.Dcl.Rapid;
using pm = DRAVEVIO.Robotics.Controllers.Arithmetics.PoseMath;

namespace DRAVEVIO.Robotics.Dcl.DataCalibration
{
	public static class Calculations
	{
		/// <summary>The least-squares rigid pose taking each point onto its moved point.</summary>
		public static MethodParameterCollection Pose(Method method)
		{
			Pos[] a = Tcps(method.Parameters.GetParamItem("Points"));
			Pos[] b = Tcps(method.Parameters.GetParamItem("MovedPoints"));
			Pose pose = FitPose(a, b);
			List<MethodParameter> result = Errors(a.Select((p, i) => pm.Norm(pm.Sub(pm.Transform(pose, p), b[i]))));
			result.Add(new MethodParameter("pose", pose));
			result.Add(new MethodParameter("newValue", RapidData.ToXml(pose.ToString())));
			return new MethodParameterCollection(result);
		}

		/// <summary>The tool point from the same spot approached in several orientations, and for the
		/// Z and X methods the orientation towards the elongator points.</summary>
		public static MethodParameterCollection Tool(Method method, ToolDataCalib data)
		{
			Pose[] flange = Flange(method.Parameters.GetParamItem("Points"));
			// Normal equations of R_i t + p_i = w: (R_i - mean R) t = -(p_i - mean p), by columns.
			Pos[] axes = { new Pos(1, 0, 0), new Pos(0, 1, 0), new Pos(0, 0, 1) };
			Pos mean = Mean(flange.Select(f => f.Trans).ToArray());
			Pos[] meanColumns = axes.Select(e => Mean(flange.Select(f => pm.Rotate(f.Rot, e)).ToArray())).ToArray();
			double[,] m = new double[3, 3];
			double[] v = new double[3];
			foreach (Pose f in flange)
			{
				Pos[] d = axes.Select((e, c) => pm.Sub(pm.Rotate(f.Rot, e), meanColumns[c])).ToArray();
				for (int c = 0; c < 3; c++)
				{
					for (int r = 0; r < 3; r++)
					{
						m[r, c] += pm.Dot(d[r], d[c]);
					}
					v[c] -= pm.Dot(d[c], pm.Sub(f.Trans, mean));
				}
			}
			double[] t = Solve(m, v);
			Pos tcp = new Pos(t[0], t[1], t[2]);
			Pos[] tips = flange.Select(f => pm.Transform(f, tcp)).ToArray();
			Pos world = Mean(tips);
			List<MethodParameter> result = Errors(tips.Select(p => pm.Norm(pm.Sub(p, world))));
			List<string> tool = RapidDeclaration.Split(data.Value);
			Pose tframe = new Pose(data.Stationary ? world : tcp, new Orient(1, 0, 0, 0));
			MethodParameter elongatorZ = method.Parameters.GetParamItem("ElongatorZ");
			if (elongatorZ != null)
			{
				Pose last = flange[flange.Length - 1];
				Func<MethodParameter, Pos> towards = e => pm.Rotate(pm.Conj(last.Rot),
					pm.Sub(pm.Transform(Flange(e)[0], tcp), tips[tips.Length - 1]));
				Pos z = pm.Unit(towards(elongatorZ));
				MethodParameter elongatorX = method.Parameters.GetParamItem("ElongatorX");
				Pos x = elongatorX == null ? new Pos(1, 0, 0) : towards(elongatorX);
				x = pm.Unit(pm.Sub(x, pm.Scale(z, pm.Dot(x, z))));
				tframe.Rot = pm.FromAxes(x, pm.Cross(z, x), z);
			}
			tframe = Round(tframe);
			result.Add(new MethodParameter("TCP", tframe.Trans));
			if (elongatorZ != null)
			{
				result.Add(new MethodParameter("Orient", tframe.Rot));
			}
			tool[1] = tframe.ToString();
			result.Add(new MethodParameter("newValue", RapidData.ToXml("[" + string.Join(",", tool) + "]")));
			return new MethodParameterCollection(result);
		}

		/// <summary>The user and object frames of a work object from the methods chosen for them.</summary>
		public static MethodParameterCollection WorkObject(Method method, WorkObjectDataCalib data)
		{
			List<string> wobj = RapidDeclaration.Split(data.Value);
			Pose user = data.Moveable ? data.UserFrame : Controllers.RapidDomain.Pose.Parse(wobj[3]);
			List<MethodParameter> result = new List<MethodParameter>();
			Method userMethod = (Method)method.Parameters.GetParamItem("UFrameMethod").Value;
			if (userMethod.Name != "NoChange")
			{
				user = Frame(userMethod);
				result.Add(new MethodParameter("User", user));
				wobj[3] = user.ToString();
			}
			Method objectMethod = (Method)method.Parameters.GetParamItem("OFrameMethod").Value;
			if (objectMethod.Name != "NoChange")
			{
				Pose obj = Round(pm.Compose(pm.Inverse(user), Frame(objectMethod)));
				result.Add(new MethodParameter("Object", obj));
				wobj[4] = obj.ToString();
			}
			result.Add(new MethodParameter("newValue", "[" + string.Join(",", wobj) + "]"));
			return new MethodParameterCollection(result);
		}

		/// <summary>Origin on the X line under Y1, X from X1 to X2, Y towards Y1.</summary>
		static Pose Frame(Method method)
		{
			Pos[] x = Tcps(method.Parameters.GetParamItem("PointsX"));
			Pos y1 = Tcps(method.Parameters.GetParamItem("PointsY"))[0];
			Pos ux = pm.Unit(pm.Sub(x[1], x[0]));
			Pos origin = pm.Add(x[0], pm.Scale(ux, pm.Dot(pm.Sub(y1, x[0]), ux)));
			Pos uy = pm.Unit(pm.Sub(y1, origin));
			return Round(new Pose(origin, pm.FromAxes(ux, uy, pm.Cross(ux, uy))));
		}

		/// <summary>Horn's method: the rotation is the eigenvector of the largest eigenvalue.</summary>
		static Pose FitPose(Pos[] a, Pos[] b)
		{
			Pos ca = Mean(a), cb = Mean(b);
			double[,] s = new double[3, 3];
			for (int i = 0; i < a.Length; i++)
			{
				double[] u = Array(pm.Sub(a[i], ca)), w = Array(pm.Sub(b[i], cb));
				for (int r = 0; r < 3; r++)
					for (int c = 0; c < 3; c++)
						s[r, c] += u[r] * w[c];
			}
			double[,] n = {
				{ s[0, 0] + s[1, 1] + s[2, 2], s[1, 2] - s[2, 1], s[2, 0] - s[0, 2], s[0, 1] - s[1, 0] },
				{ s[1, 2] - s[2, 1], s[0, 0] - s[1, 1] - s[2, 2], s[0, 1] + s[1, 0], s[2, 0] + s[0, 2] },
				{ s[2, 0] - s[0, 2], s[0, 1] + s[1, 0], s[1, 1] - s[0, 0] - s[2, 2], s[1, 2] + s[2, 1] },
				{ s[0, 1] - s[1, 0], s[2, 0] + s[0, 2], s[1, 2] + s[2, 1], s[2, 2] - s[0, 0] - s[1, 1] } };
			double[,] v = Jacobi(n);
			int[] order = Enumerable.Range(0, 4).OrderByDescending(i => n[i, i]).ToArray();
			if (n[order[0], order[0]] - n[order[1], order[1]] < 1e-9 * Math.Max(1, n[order[0], order[0]]))
			{
				throw new GeneralException("The points do not fix a pose.", null);
			}
			int k = order[0];
			Orient q = new Orient(v[0, k], v[1, k], v[2, k], v[3, k]);
			if (q.Q1 < 0) q = new Orient(-q.Q1, -q.Q2, -q.Q3, -q.Q4);
			return Round(new Pose(pm.Sub(cb, pm.Rotate(q, ca)), q));
		}

		/// <summary>Diagonalises the symmetric matrix a in place; returns the eigenvectors as columns.</summary>
		static double[,] Jacobi(double[,] a)
		{
			int n = a.GetLength(0);
			double[,] v = new double[n, n];
			for (int i = 0; i < n; i++) v[i, i] = 1;
			for (int sweep = 0; sweep < 50; sweep++)
			{
				for (int p = 0; p < n; p++)
					for (int q = p + 1; q < n; q++)
					{
						if (Math.Abs(a[p, q]) < 1e-15) continue;
						double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
						double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
						double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
						for (int k = 0; k < n; k++)
						{
							double kp = a[k, p], kq = a[k, q];
							a[k, p] = c * kp - s * kq; a[k, q] = s * kp + c * kq;
						}
						for (int k = 0; k < n; k++)
						{
							double pk = a[p, k], qk = a[q, k];
							a[p, k] = c * pk - s * qk; a[q, k] = s * pk + c * qk;
							double vp = v[k, p], vq = v[k, q];
							v[k, p] = c * vp - s * vq; v[k, q] = s * vp + c * vq;
						}
					}
			}
			return v;
		}

		/// <summary>Gaussian elimination; a system with no single answer throws GeneralException.</summary>
		static double[] Solve(double[,] m, double[] v)
		{
			int n = v.Length;
			for (int c = 0; c < n; c++)
			{
				int p = Enumerable.Range(c, n - c).OrderByDescending(r => Math.Abs(m[r, c])).First();
				if (Math.Abs(m[p, c]) < 1e-9)
				{
					throw new GeneralException("The points give no single tool point.", null);
				}
				for (int k = 0; k < n; k++) { double t = m[c, k]; m[c, k] = m[p, k]; m[p, k] = t; }
				double tv = v[c]; v[c] = v[p]; v[p] = tv;
				for (int r = 0; r < n; r++)
				{
					if (r == c) continue;
					double f = m[r, c] / m[c, c];
					for (int k = c; k < n; k++) m[r, k] -= f * m[c, k];
					v[r] -= f * v[c];
				}
			}
			return Enumerable.Range(0, n).Select(i => v[i] / m[i, i]).ToArray();
		}

		static List<MethodParameter> Errors(IEnumerable<double> distances)
		{
			double[] d = distances.ToArray();
			return new List<MethodParameter> { new MethodParameter("maxError", Math.Round(d.Max(), 3)),
				new MethodParameter("minError", Math.Round(d.Min(), 3)), new MethodParameter("meanError", Math.Round(d.Average(), 3)) };
		}

		/// <summary>The taught tool0 poses, or the one pose of a single RobTarget parameter.</summary>
		static Pose[] Flange(MethodParameter param)
		{
			IEnumerable<object> values = param.Value is MethodParameterCollection
				? ((MethodParameterCollection)param.Value).Cast<MethodParameter>().Select(p => p.Value) : new[] { param.Value };
			return values.Cast<RobTarget>().Select(r => new Pose(r.Trans, r.Rot)).ToArray();
		}

		/// <summary>The points as positions of the active unit's active tool.</summary>
		static Pos[] Tcps(MethodParameter param)
		{
			Pose tframe = StandInController.ToolFrame(StandInController.Units()[0][1]);
			return Flange(param).Select(f => pm.Transform(f, tframe.Trans)).ToArray();
		}

		static Pos Mean(Pos[] p) { return pm.Scale(p.Aggregate(new Pos(), pm.Add), 1.0 / p.Length); }

		static double[] Array(Pos p) { return new[] { p.X, p.Y, p.Z }; }

		/// <summary>To the precision of the RAPID text it is written as.</summary>
		static Pose Round(Pose p) { return Controllers.RapidDomain.Pose.Parse(p.ToString()); }
	}
}
