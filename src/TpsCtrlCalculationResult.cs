/*
 * Builds a 640 by 480 result window with a two-column list that the caller fills, and a bottom row
 * of OK and Cancel buttons. Each button sets the form's DialogResult to its own value and then
 * closes the form.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using rdntw = DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Calibration
{
	/// <summary>
	/// Shows a calculation result that the calling dialog lists; OK and Cancel close it with their
	/// DialogResult.
	/// </summary>
	public class TpsCtrlCalculationResult : rdntw.TpsForm
	{
		/// <summary>
		/// Public and readonly so the caller can add rows to its Items before showing the form. The
		/// columns are the result name and its value, each 300 pixels wide.
		/// </summary>
		public readonly rdntw.ListView ResultList = new rdntw.ListView();

		public TpsCtrlCalculationResult(ResourceManager texts)
		{
			Text = texts.GetString("VIEWCAL_TXT_RESULT_TITLE");
			ClientSize = new Size(640, 480);
			ResultList.Dock = DockStyle.Fill;
			ResultList.Columns.Add(texts.GetString("VIEWCAL_TXT_RESULT"), 300);
			ResultList.Columns.Add(texts.GetString("VIEWCAL_TXT_VALUE"), 300);
			FlowLayoutPanel menu = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40 };
			menu.Controls.Add(CloseButton("OK", texts.GetString("COMMON_TXT_OK"), DialogResult.OK));
			menu.Controls.Add(CloseButton("Cancel", texts.GetString("COMMON_TXT_CANCEL"), DialogResult.Cancel));
			// The Fill list comes first in the collection, so WinForms docks it last, into the
			// space the bottom menu leaves.
			Controls.AddRange(new Control[] { ResultList, menu });
		}

		private Button CloseButton(string name, string text, DialogResult result)
		{
			Button button = new Button { Name = name, Text = text, AutoSize = true };
			button.Click += (s, e) =>
			{
				// The result is set before Close, so the closed form still carries the value of
				// the button that ended it.
				DialogResult = result;
				Close();
			};
			return button;
		}
	}
}
