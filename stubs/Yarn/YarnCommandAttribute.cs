// Stand-in for Yarn Spinner 1.x (Yarn.Unity): marks a method as the handler of <<commandString ...>>.
using System;

namespace Yarn.Unity
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class YarnCommandAttribute : Attribute
	{
		public string commandString { get; set; }

		public YarnCommandAttribute(string commandString)
		{
			this.commandString = commandString;
		}
	}
}
