// Stand-in for the controller library's general exception.
using System;

namespace DRAVEVIO.Robotics
{
	public class GeneralException : Exception
	{
		public GeneralException(string message, Exception inner) : base(message, inner) { }
	}
}
