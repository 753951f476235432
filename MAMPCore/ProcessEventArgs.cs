/*
 * Event data that carries one text message, set by the constructor.
 */
using System;

namespace MAMPCore.Utility
{
	public class ProcessEventArgs : EventArgs 
	{
		private string _message;
		public string message
		{
			get { return _message; }
			set { _message = value; }
		}

		public ProcessEventArgs(string msg) 
		{
			this.message = msg;
		}
	}
}
