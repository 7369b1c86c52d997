/*
 * Implements ITimeService by reading Unity's Time.realtimeSinceStartup fresh on every access.
 */
using UnityEngine;

namespace Services
{
	public class TimeService : ITimeService
	{
		public float RealtimeSinceStartup
		{
			get { return Time.realtimeSinceStartup; }
		}
	}
}
