/*
 * Event payload pairing an SMUDataPoints set with a name, both fixed at construction.
 */
using System;

namespace SMU.Model
{
	public class NewDataEventArgs : System.EventArgs
	{
		public NewDataEventArgs(SMUDataPoints data, string name)
		{
			Data = data;
			Name = name;
		}

		public string Name { get; private set; }

		public SMUDataPoints Data { get; private set; }
	}
}
