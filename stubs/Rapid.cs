// Stand-in for the controller library's RAPID data access and calibration methods; the data live
// in the stand-in controller's file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Data;
using DRAVEVIO.Robotics.Dcl.DataCalibration;
using DRAVEVIO.Robotics.Dcl.Motion;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public class RapidDataInfo
	{
		public RapidDataInfo(string taskName, string name, string dataType)
		{
			TaskName = taskName; Name = name; DataType = dataType;
		}

		public string TaskName { get; private set; }
		public string Name { get; private set; }
		public string DataType { get; private set; }
	}

	public class RapidData
	{
		public enum ValueType { RAPID, ValXmlString }

		readonly RapidDataInfo _info;

		public RapidData(RapidDataInfo info) { _info = info; }

		/// <summary>The value as RAPID text.</summary>
		public string Value { get { return StandInController.Find(_info.TaskName, _info.Name).Value; } }

		/// <summary>Writes a value, whatever the datum's storage.</summary>
		public void Write(string value, ValueType type) { StandInController.Store(_info.TaskName, _info.Name, ToRapid(value, type), false); }

		public static string ToRapid(string value, ValueType type) { return type == ValueType.ValXmlString ? XElement.Parse(value).Value : value; }

		public static string ToXml(string rapid) { return new XElement("Value", rapid).ToString(); }
	}

	public class MethodParameter
	{
		public MethodParameter(string name, object value) { Name = name; Value = value; }

		public string Name { get; private set; }
		public object Value { get; set; }
	}

	public class MethodParameterCollection : IEnumerable
	{
		readonly List<MethodParameter> _items = new List<MethodParameter>();

		public MethodParameterCollection(IEnumerable<MethodParameter> items) { _items.AddRange(items); }

		public int Count { get { return _items.Count; } }
		public void Add(MethodParameter param) { _items.Add(param); }
		public void RemoveAt(int index) { _items.RemoveAt(index); }
		public bool Contains(MethodParameter param) { return _items.Contains(param); }
		public MethodParameter GetParamItem(string name) { return _items.FirstOrDefault(p => p.Name == name); }
		public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }

		internal MethodParameterCollection CloneDeep()
		{
			return new MethodParameterCollection(_items.Select(p => new MethodParameter(p.Name,
				p.Value is MethodParameterCollection ? ((MethodParameterCollection)p.Value).CloneDeep() : p.Value)));
		}
	}

	public class MethodReadyEventArgs : EventArgs
	{
		public MethodReadyEventArgs(object result) { Result = result; }

		public object Result { get; private set; }
	}

	/// <summary>A calibration method: its parameters, its calculation and the commit of its result.</summary>
	public class Method
	{
		readonly RapidDataInfo _data;
		readonly Func<Method, MethodParameterCollection> _calculation;
		MethodParameterCollection _result;

		public Method(string name, RapidDataInfo data, Func<Method, MethodParameterCollection> calculation, MethodParameterCollection parameters)
		{
			Name = name; _data = data; _calculation = calculation; Parameters = parameters;
		}

		public string Name { get; private set; }
		public MethodParameterCollection Parameters { get; private set; }

		public event EventHandler<MethodReadyEventArgs> MethodReady;

		/// <summary>Calculates from the parameters and raises MethodReady with the result collection.</summary>
		public void Calculate()
		{
			_result = _calculation(this);
			if (MethodReady != null)
			{
				MethodReady(this, new MethodReadyEventArgs(_result));
			}
		}

		/// <summary>Writes the last result's new value; the controller refuses a datum that is not PERS.</summary>
		public void Commit()
		{
			string value = (string)_result.GetParamItem("newValue").Value;
			StandInController.Store(_data.TaskName, _data.Name, RapidData.ToRapid(value, value.StartsWith("<") ? RapidData.ValueType.ValXmlString : RapidData.ValueType.RAPID), true);
		}

		public Method CloneDeep() { return new Method(Name, _data, _calculation, Parameters.CloneDeep()); }

		internal static MethodParameterCollection Points(string prefix, int count)
		{
			return new MethodParameterCollection(Enumerable.Range(1, count).Select(i => new MethodParameter(prefix + i, new RobTarget())));
		}
	}

	/// <summary>The calibration of one RAPID datum.</summary>
	public abstract class DataCalib
	{
		protected DataCalib(RapidDataInfo info)
		{
			RapidDataInfo = info;
			Value = new RapidData(info).Value;
		}

		public RapidDataInfo RapidDataInfo { get; private set; }
		public string Name { get { return RapidDataInfo.Name; } }
		public Method[] CalibrationMethods { get; protected set; }

		/// <summary>The datum's value as RAPID text when the calibration started.</summary>
		public string Value { get; private set; }
	}

	public class PoseDataCalib : DataCalib
	{
		public PoseDataCalib(RapidDataInfo info) : base(info)
		{
			CalibrationMethods = new[] { new Method("Pose", info, Calculations.Pose, new MethodParameterCollection(new[] {
				new MethodParameter("NumPoints", 3),
				new MethodParameter("Points", Method.Points("Point", 3)),
				new MethodParameter("MovedPoints", Method.Points("PointMoved", 3)) })) };
		}
	}

	public class ToolDataCalib : DataCalib
	{
		public ToolDataCalib(RapidDataInfo info) : base(info)
		{
			CalibrationMethods = new[] { "TCP (default orient.)", "TCP&Z", "TCP&Z,X" }.Select((name, i) =>
				new Method(name, info, m => Calculations.Tool(m, this), new MethodParameterCollection(new[] {
					new MethodParameter("NumPoints", 4), new MethodParameter("Points", Method.Points("Point", 4)) }
					.Concat(new[] { "ElongatorX", "ElongatorZ" }.Skip(2 - i).Select(e => new MethodParameter(e, new RobTarget())))))).ToArray();
		}

		/// <summary>A stationary tool is not held by the robot (robhold FALSE).</summary>
		public bool Stationary { get { return RapidDeclaration.Split(Value)[0] == "FALSE"; } }
	}

	public class WorkObjectDataCalib : DataCalib
	{
		public WorkObjectDataCalib(RapidDataInfo info) : base(info)
		{
			UserFrame = new Pose();
			CalibrationFrameMethods = new[] {
				new Method("NoChange", info, null, new MethodParameterCollection(new MethodParameter[0])),
				new Method("3-point", info, null, new MethodParameterCollection(new[] {
					new MethodParameter("PointsX", Method.Points("PointX", 2)),
					new MethodParameter("PointsY", Method.Points("PointY", 1)) })) };
			CalibrationMethods = new[] { new Method("WorkObject", info, m => Calculations.WorkObject(m, this), new MethodParameterCollection(new[] {
				new MethodParameter("UFrameMethod", null), new MethodParameter("OFrameMethod", null) })) };
		}

		public Method[] CalibrationFrameMethods { get; private set; }

		/// <summary>The user frame is programmed (ufprog TRUE) unless a mechanical unit moves it.</summary>
		public bool UfProg { get { return RapidDeclaration.Split(Value)[1] == "TRUE"; } }
		public string UfMec { get { return RapidDeclaration.Split(Value)[2].Trim('"'); } }
		public MechUnitInfo UfMecInfo { get; set; }
		public bool Moveable { get { return !UfProg; } }

		/// <summary>The moving unit's frame, taken at Modify Position; all zero until then.</summary>
		public Pose UserFrame { get; set; }
	}
}
