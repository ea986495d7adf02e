using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Calibration;
using Xunit;
using pm = DRAVEVIO.Robotics.Controllers.Arithmetics.PoseMath;
using rdntw = DRAVEVIO.Robotics.Tps.Windows.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Does the pendant's part for a test: a temp copy of the controller file, the dialogs
/// shown, the robot moved and the buttons pressed. Closes every form when the test ends.</summary>
public abstract class Pendant : IDisposable
{
	protected Pendant()
	{
		StandInController.FilePath = Path.GetTempFileName();
		File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller.txt"), StandInController.FilePath, true);
	}

	public void Dispose()
	{
		foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
		{
			form.Dispose();
		}
		File.Delete(StandInController.FilePath);
	}

	protected static RapidDataInfo Data(string name, string type) { return new RapidDataInfo(StandInController.TaskName, name, type); }

	protected static string Value(string name) { return StandInController.Find(StandInController.TaskName, name).Value; }

	protected static Orient Turn(double x, double y, double z, double degrees)
	{
		double half = degrees * Math.PI / 360, n = Math.Sqrt(x * x + y * y + z * z);
		return new Orient(Math.Cos(half), Math.Sin(half) * x / n, Math.Sin(half) * y / n, Math.Sin(half) * z / n);
	}

	/// <summary>Moves a unit's tool0 to a pose, as jogging the robot would.</summary>
	protected static void Move(string unit, Pose tool0)
	{
		File.WriteAllLines(StandInController.FilePath, File.ReadAllLines(StandInController.FilePath)
			.Select(l => l.StartsWith("UNIT " + unit + " ") ? string.Join(" ", l.Split(' ').Take(3)) + " " + tool0 : l));
	}

	/// <summary>Moves ROB_1 so that its active tool tGripper (tframe [0,0,100]) is at tcp.</summary>
	protected static void MoveTcp(Pos tcp, Orient rot) { Move("ROB_1", new Pose(pm.Sub(tcp, pm.Rotate(rot, new Pos(0, 0, 100))), rot)); }

	protected static T Show<T>(T form) where T : Form
	{
		form.Show();
		Application.DoEvents();
		return form;
	}

	protected static T Open<T>() where T : Form { return Application.OpenForms.OfType<T>().LastOrDefault(); }

	protected static rdntw.ListView List(Control form) { return form.Controls.OfType<rdntw.ListView>().Single(); }

	protected static Control Find(Control form, string name) { return form.Controls.Find(name, true).Single(); }

	/// <summary>The texts of a form's controls, with those inside them.</summary>
	protected static string[] Texts(Control form)
	{
		return form.Controls.Cast<Control>().SelectMany(c => new[] { c.Text }.Concat(Texts(c))).ToArray();
	}

	protected static void Choose(Control form, string combo, int index) { ((ComboBox)Find(form, combo)).SelectedIndex = index; }

	protected static void Press(Control form, string name) { ((Button)Find(form, name)).PerformClick(); }

	protected static void Select(Control form, int row)
	{
		List(form).Items[row].Selected = true;
		Application.DoEvents();
	}

	/// <summary>Selects a row and presses Modify Position.</summary>
	protected static void Teach(Control form, int row)
	{
		Select(form, row);
		Press(form, "ModPos");
	}

	protected static string[] Column(Control form, int column)
	{
		return List(form).Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
	}

	/// <summary>The number in the nth result row of that title.</summary>
	protected static double Result(Control result, string title, int nth = 0)
	{
		ListViewItem row = List(result).Items.Cast<ListViewItem>().Where(i => i.Text == title).ElementAt(nth);
		return double.Parse(row.SubItems[1].Text.Split(' ')[0]);
	}

	protected static void AssertNear(double expected, double actual) { Assert.InRange(actual, expected - 1e-3, expected + 1e-3); }
}
