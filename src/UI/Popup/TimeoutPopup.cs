/*
 * Closes itself once the inspector-set seconds in m_timer fall below zero.
 */
using UnityEngine;

namespace UI.Popup
{
	public class TimeoutPopup : Popup
	{
		[SerializeField]
		protected float m_timer;
		
		void Update()
		{
			m_timer -= Time.deltaTime;

			if (m_timer < 0)
				Close();
		}
	}
}
