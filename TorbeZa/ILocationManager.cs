/*
 * Platform contract for the device location: updates are started and stopped, with an event when
 * updating finishes.
 */
using System;

namespace TorbeZa
{
	public interface ILocationManager
	{
		bool IsUsingLocation { get; set; }

		double Latitude { get; set; }

		double Longitude { get; set; }

		event EventHandler FinishedUpdating;

		void StartUpdating ();

		void StopUpdating ();
	}
}
