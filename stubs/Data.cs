// Stand-in for the controller library's RAPID data text: declarations "STORAGE type name := value;".
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Data
{
	public class RapidDeclaration
	{
		static readonly Regex Pattern = new Regex(@"^\s*(CONST|PERS|VAR)\s+(\w+)\s+(\w+)\s*:=\s*(.*?)\s*;\s*$");

		public string Storage, Type, Name, Value;

		public RapidDeclaration(string storage, string type, string name, string value)
		{
			Storage = storage; Type = type; Name = name; Value = value;
		}

		/// <summary>The declaration on a line, or null when the line holds none.</summary>
		public static RapidDeclaration Parse(string line)
		{
			Match m = Pattern.Match(line);
			return m.Success ? new RapidDeclaration(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value) : null;
		}

		public override string ToString() { return string.Format("{0} {1} {2} := {3};", Storage, Type, Name, Value); }

		/// <summary>The top-level components of a RAPID aggregate "[a,[b,c],d]".</summary>
		public static List<string> Split(string value)
		{
			List<string> parts = new List<string>();
			int depth = 0, start = 1;
			bool quoted = false;
			for (int i = 1; i < value.Length; i++)
			{
				char c = value[i];
				if (c == '"') quoted = !quoted;
				if (quoted) continue;
				if (c == '[') depth++;
				else if (c == ']' && depth-- == 0 || c == ',' && depth == 0)
				{
					parts.Add(value.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}
			return parts;
		}
	}
}
