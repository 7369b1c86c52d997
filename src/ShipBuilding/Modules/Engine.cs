using UnityEngine;

namespace ShipBuilding.Modules
{
	/// <summary>
	/// A module that drives its ship: its power pushes the ship forward and its turn speed turns it. The jet, when the
	/// prefab has one, burns while the engine pushes.
	/// </summary>
	public class Engine : Module
	{
		[SerializeField]
		private float m_enginePower;

		[SerializeField]
		private float m_turnSpeed;

		[SerializeField]
		private EngineAnimator m_jet;

		private bool m_jetOn = true;
		private bool m_burning;

		public float enginePower
		{
			get { return m_enginePower; }
			set { m_enginePower = value; }
		}

		public float turnSpeed
		{
			get { return m_turnSpeed; }
			set { m_turnSpeed = value; }
		}

		/// <summary>
		/// Shows the jet at the given power: none at 0, burning when the ship pushes at full power (1 or more). Only a
		/// change is passed on, so the jet's colour tweens don't pile up.
		/// </summary>
		public void SetJet(float power)
		{
			if (m_jet == null)
				return;

			var on = power > 0f;
			if (on != m_jetOn)
			{
				m_jetOn = on;
				m_jet.gameObject.SetActive(on);
			}

			var burning = power >= 1f;
			if (on && burning != m_burning)
			{
				m_burning = burning;
				m_jet.UpdateBurn(burning);
			}
		}
	}
}
