/*
 * Yes/No popup for the starter pack: SetStarterPackSettings fills the ship, currency and chest
 * texts and the localized price, and the Yes button asks the starter pack service to obtain the
 * pack by its bundle id. SetStarterPackSettings has to run before Yes is pressed, since the click
 * reads the stored settings.
 */
using Services;
using Data;
using Data.StarterPack;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
	public class StarterPackPopup : YesNoPopup
	{
		[SerializeField] private Image _shipImage;

		[SerializeField] private Text _shipReward;
		[SerializeField] private Text _hardCurrencyReward;
		[SerializeField] private Text _chestHardCurrencyReward;
		[SerializeField] private Text _chestRewardOptions;
		[SerializeField] private Text _question;
		[SerializeField] private Text _sumHardCurrencyText;

		[Inject] private StarterPackService _starterPackService;
		[Inject] private Localizer _localizer;
	    [Inject] private Biller _biller;
	    [Inject] private BlueprintDatabase _blueprintDatabase;

	    private StarterPackSettings _starterPackSettings;

	    public void SetStarterPackSettings(StarterPackSettings starterPackSettings)
	    {
	        _starterPackSettings = starterPackSettings;
			
	        var blueprint = _blueprintDatabase.GetBlueprint(starterPackSettings.ShipId);
	        _shipReward.text = _localizer.Convert("%SP_SHIP_REWARD%", _localizer.Convert(blueprint.bpName), blueprint.requiredLevel);
	        _hardCurrencyReward.text = _starterPackSettings.HardCurrency.ToString();
	        // Counts the chest's currency once per day of its duration, which is in seconds;
	        // multiplying before dividing keeps whole days exact, e.g. 100 + 20 × 604800 / 86400 =
	        // 100 + 140 = 240, while integer division drops a partial day's share.
	        int sumHardCurrency = _starterPackSettings.HardCurrency + 
                starterPackSettings.Chest.HardCurrency * starterPackSettings.Chest.Duration / 86400;
 
	        _sumHardCurrencyText.text = sumHardCurrency.ToString() ;
	        _chestHardCurrencyReward.text = _starterPackSettings.Chest.HardCurrency.ToString();
	        _chestRewardOptions.text = _localizer.Convert("%SP_CHEST_REWARD%", StringUtil.SecondsToDays(starterPackSettings.Chest.Duration));
	        _question.text = _localizer.Convert("%PAY_FOR_STARTERPACK%", _biller.GetLocalizedPrice(_starterPackSettings.BundleId), _biller.GetLocalizedCurrency(_starterPackSettings.BundleId));

	        _shipImage.sprite = ShipSpriteCache.Load("ShipGraphics/" + _starterPackSettings.ShipId);
	    }

	    protected override void OnYesButtonClick()
	    {
	        _starterPackService.ObtainStarterPack(_starterPackSettings.BundleId);
	    }
	}
}
