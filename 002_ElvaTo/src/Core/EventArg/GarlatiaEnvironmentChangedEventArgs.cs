/*
 * Carries an environment model and an active flag for an environment change; both are set in the
 * constructor and are read-only afterwards.
 */
using ElvaTo.WebServices.GeoServices.Models;
using System;
namespace ElvaTo.Core.EventArg
{
	public class GarlatiaEnvironmentChangedEventArgs
	{
		public GarlatiaEnvironmentChangedEventArgs(bool active, GarlatiaEnvironmentModel env)
		{
			this.Active = active;
			this.Environment = env;
		}

        public GarlatiaEnvironmentModel Environment { get; private set; }

        public bool Active { get; private set; }
	}
}
