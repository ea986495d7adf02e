// Stand-in for the controller library's motion and jogging access, answered from the stand-in
// controller's unit lines.
using System;
using System.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
	public enum CoordinateSystemType { World }

	public class Motion
	{
		/// <summary>The active mechanical unit: the first unit of the controller.</summary>
		public string ActiveMechUnitName { get { return StandInController.Units()[0][0]; } }
	}

	public class MechUnitInfo
	{
		public string Name { get; private set; }

		/// <summary>Where the unit is found on the controller; null for an unknown unit.</summary>
		public string Url { get; private set; }

		public static MechUnitInfo CreateFromName(string name)
		{
			if (StandInController.Unit(name) == null)
			{
				throw new GeneralException(string.Format("Unknown mechanical unit {0}.", name), null);
			}
			return new MechUnitInfo { Name = name, Url = "/" + StandInController.TaskName + "/" + name };
		}
	}

	public class MechUnit : IDisposable
	{
		readonly MechUnitInfo _info;

		public MechUnit(MechUnitInfo info) { _info = info; }

		public string ActiveToolName { get { return StandInController.Unit(_info.Name)[1]; } }

		/// <summary>The unit's tool0 pose; false for an unknown unit.</summary>
		public static bool GetPositionTool0(string unit, ref RobTarget target, CoordinateSystemType coordinates)
		{
			string[] line = StandInController.Unit(unit);
			if (line == null)
			{
				return false;
			}
			target = RobTarget.Parse(line[2]);
			return true;
		}

		public void Dispose() { }
	}
}

namespace DRAVEVIO.Robotics.Dcl
{
	public class Jogging : IDisposable
	{
		public static Jogging CreateDclJogging() { return new Jogging(); }

		/// <summary>The tooldata of the active unit's task.</summary>
		public RapidDataInfo[] GetTools()
		{
			return StandInController.Declarations().Where(d => d.Type == "tooldata")
				.Select(d => new RapidDataInfo(StandInController.TaskName, d.Name, d.Type)).ToArray();
		}

		public void Dispose() { }
	}
}
