// Stand-in for the controller library's exception helper.
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Dcl
{
	public static class ExceptionHelp
	{
		/// <summary>Throws a GeneralException naming the source type and where; one passes as it is.</summary>
		public static void GenerateException(object source, string where, Exception e)
		{
			if (e is GeneralException)
			{
				throw e;
			}
			throw new GeneralException(string.Format("{0}.{1}: {2}", source.GetType().Name, where, e.Message), e);
		}

		public static void ReThrowException(object source, string where, GeneralException e) { throw e; }

		/// <summary>Tells the user and writes the exception to standard error.</summary>
		public static void HandleException(object source, string where, Exception e)
		{
			Console.Error.WriteLine("{0}.{1}: {2}", source.GetType().Name, where, e);
			GTPUMessageBox.Show(source as Control, null, e.Message, where, MessageBoxIcon.Hand, MessageBoxButtons.OK);
		}
	}
}
