// Stand-in for the Prime31 Etcetera plugin's event manager: only the alert-button event the game
// unsubscribes from.
using System;

namespace Prime31
{
	public static class EtceteraManager
	{
		// No native alert is ever shown here, so the event is never raised.
#pragma warning disable 0067
		public static event Action<string> alertButtonClickedEvent;
#pragma warning restore 0067
	}
}
