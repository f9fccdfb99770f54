using System;

namespace MetTune
{
	static class EventExtensions
	{
		/// <summary>Raises the event when it has handlers.</summary>
		public static void Raise(this EventHandler handler, object sender)
		{
			if (handler != null)
				handler(sender, EventArgs.Empty);
		}
	}
}
