// Stand-in for the robot controller (a device): a text file, a RAPID module of task T_ROB1 with
// its data declarations, and one line "UNIT name activeTool tool0pose" per mechanical unit, the
// first being the active unit. Read on each access, written back when a value is stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Data;

namespace DRAVEVIO.Robotics.Controllers
{
	public static class StandInController
	{
		/// <summary>The state file; the default is the copy beside the running program.</summary>
		public static string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller.txt");

		public const string TaskName = "T_ROB1";

		public static List<RapidDeclaration> Declarations()
		{
			return File.ReadAllLines(FilePath).Select(RapidDeclaration.Parse).Where(d => d != null).ToList();
		}

		public static RapidDeclaration Find(string task, string name)
		{
			RapidDeclaration decl = task == TaskName ? Declarations().FirstOrDefault(d => d.Name == name) : null;
			if (decl == null)
			{
				throw new GeneralException(string.Format("No data {0} in task {1}.", name, task), null);
			}
			return decl;
		}

		/// <summary>Stores a value; when persOnly, a datum that is not PERS is refused.</summary>
		public static void Store(string task, string name, string value, bool persOnly)
		{
			RapidDeclaration decl = Find(task, name);
			if (persOnly && decl.Storage != "PERS")
			{
				throw new GeneralException(string.Format("{0} is {1} and can not be written.", name, decl.Storage), null);
			}
			string[] lines = File.ReadAllLines(FilePath);
			for (int i = 0; i < lines.Length; i++)
			{
				RapidDeclaration d = RapidDeclaration.Parse(lines[i]);
				if (d != null && d.Name == name)
				{
					d.Value = value;
					lines[i] = "\t" + d;
				}
			}
			File.WriteAllLines(FilePath, lines);
		}

		/// <summary>The mechanical units: name, active tool and tool0 pose in world.</summary>
		public static List<string[]> Units()
		{
			return File.ReadAllLines(FilePath).Where(l => l.StartsWith("UNIT "))
				.Select(l => l.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray()).ToList();
		}

		public static string[] Unit(string name) { return Units().FirstOrDefault(u => u[0] == name); }

		/// <summary>The tframe of a tool of the task; tool0 and unknown tools have none.</summary>
		public static Pose ToolFrame(string tool)
		{
			RapidDeclaration decl = Declarations().FirstOrDefault(d => d.Name == tool && d.Type == "tooldata");
			return decl == null ? new Pose(new Pos(), new Orient(1, 0, 0, 0)) : Pose.Parse(RapidDeclaration.Split(decl.Value)[1]);
		}
	}
}
