// Stand-in for the pendant's RAPID data write dialog: shows a datum's new value as RAPID text
// to edit; Write stores it whatever the datum's storage.
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public class TpsCtrlRapidDataWrite : TpsForm
	{
		readonly TextBox _value;

		public TpsCtrlRapidDataWrite(RapidDataInfo info, string value, RapidData.ValueType type)
		{
			Text = info.Name;
			ClientSize = new Size(500, 160);
			_value = new TextBox { Name = "Value", Text = RapidData.ToRapid(value, type), Multiline = true, Location = new Point(10, 10), Size = new Size(480, 100) };
			Button write = new Button { Name = "Write", Text = "Write", Location = new Point(300, 120) };
			Button cancel = new Button { Name = "Cancel", Text = "Cancel", Location = new Point(400, 120) };
			write.Click += (s, e) =>
			{
				new RapidData(info).Write(_value.Text, RapidData.ValueType.RAPID);
				Close();
			};
			cancel.Click += (s, e) => Close();
			Controls.AddRange(new Control[] { _value, write, cancel });
		}
	}
}
