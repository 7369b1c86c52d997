/*
 * At Awake, switches three shipyard lights on or off from the injected graphics settings.
 */
using UnityEngine;
using Zenject;

public class ShipyardLights : MonoBehaviour
{
	[SerializeField] private Light _hangarLightAtShipyard;
	[SerializeField] private Light _prettyLight1AtShipyard;
	[SerializeField] private Light _prettyLight2AtShipyard;

	[Inject] private Settings _settings;

	private void Awake()
	{
		// The settings are read only here, so later changes take effect only on the next Awake,
		// and _settings must already be injected.
		_hangarLightAtShipyard.gameObject.SetActive(_settings.GraphicsSwitchSettings.HangarLightAtShipyard);
		_prettyLight1AtShipyard.gameObject.SetActive(_settings.GraphicsSwitchSettings.PrettyLight1AtShipyard);
		_prettyLight2AtShipyard.gameObject.SetActive(_settings.GraphicsSwitchSettings.PrettyLight2AtShipyard);
	}
}
