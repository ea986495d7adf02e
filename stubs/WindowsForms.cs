// Stand-in for the pendant's window controls: a pendant form, list view, combo box and a
// message box that never blocks.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	public class TpsForm : Form
	{
		/// <summary>The pendant's form icon is an image.</summary>
		public new Image Icon { get; set; }

		/// <summary>Shows the form without blocking its owner.</summary>
		public void ShowMe(Control owner)
		{
			Owner = owner == null ? null : owner.FindForm();
			Show();
		}
	}

	public class ListView : System.Windows.Forms.ListView
	{
		public ListView()
		{
			View = View.Details;
			FullRowSelect = true;
			MultiSelect = false;
			HideSelection = false;
		}

		public ListViewItem SelectedItem { get { return SelectedItems.Count > 0 ? (ListViewItem)SelectedItems[0] : null; } }
	}

	public class ListViewItem : System.Windows.Forms.ListViewItem
	{
		public ListViewItem(string text) : base(text) { }
	}

	public class ComboBox : System.Windows.Forms.ComboBox
	{
		public ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList; }
	}

	public class GTPUMessageBox : TpsForm
	{
		public static GTPUMessageBox Show(Control owner, EventHandler closedHandler, string text, params object[] args)
		{
			return Show(owner, closedHandler, text, "", MessageBoxIcon.Information, MessageBoxButtons.OK, args);
		}

		/// <summary>Shows the message without blocking; closedHandler is called when it closes.</summary>
		public static GTPUMessageBox Show(Control owner, EventHandler closedHandler, string text, string caption,
			MessageBoxIcon icon, MessageBoxButtons buttons, params object[] args)
		{
			GTPUMessageBox box = new GTPUMessageBox { Text = caption, Message = args.Length > 0 ? string.Format(text, args) : text, ClientSize = new Size(400, 150) };
			Button ok = new Button { Text = "OK", Location = new Point(300, 110), DialogResult = DialogResult.OK };
			ok.Click += (s, e) => box.Close();
			box.Controls.Add(new Label { Text = box.Message, Location = new Point(10, 10), Size = new Size(380, 90) });
			box.Controls.Add(ok);
			if (closedHandler != null)
			{
				box.Closed += closedHandler;
			}
			box.ShowMe(owner);
			return box;
		}

		public string Message { get; private set; }
	}
}
