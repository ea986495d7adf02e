using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Calibration;

/// <summary>
/// The pendant's part: opens the calibration dialog of one datum of the stand-in controller's
/// task T_ROB1 as the main window. Usage: Example.exe pose|tooldata|wobjdata NAME
/// </summary>
static class Program
{
	[STAThread]
	static int Main(string[] args)
	{
		string type = args.Length == 2 ? args[0] : "";
		RapidDataInfo info = new RapidDataInfo(StandInController.TaskName, type == "" ? "" : args[1], type);
		Form dialog;
		if (type == "pose")
		{
			TpsCtrlPoseCalib pose = new TpsCtrlPoseCalib();
			pose.Init(info);
			dialog = pose;
		}
		else if (type == "tooldata")
		{
			TpsCtrlToolCalib tool = new TpsCtrlToolCalib();
			if (!tool.CorrectMechUnitActive(info))
			{
				Console.Error.WriteLine("{0} is not a tool of the active unit's task {1}.", info.Name, info.TaskName);
				return 1;
			}
			tool.Init(info);
			dialog = tool;
		}
		else if (type == "wobjdata")
		{
			TpsCtrlWorkObjectCalib wobj = new TpsCtrlWorkObjectCalib();
			wobj.Init(info);
			dialog = wobj;
		}
		else
		{
			Console.Error.WriteLine("usage: Example.exe pose|tooldata|wobjdata NAME");
			return 2;
		}
		Application.Run(dialog);
		return 0;
	}
}
