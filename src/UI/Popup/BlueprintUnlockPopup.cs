/*
 * Shows the popup for an unlocked blueprint. Start loads the ship sprite from "ShipGraphics/" plus
 * the blueprint's name, sets the localized name, stores bpName under "NewShip" in PlayerPrefs and
 * clears BattleResultPopup.isReadyToEscapeWindow. Escape or Close sets that flag back, clears the
 * modal state and unloads the sprite.
 */
using Data;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI.Popup
{
    public class BlueprintUnlockPopup : Popup
    {
        
        [SerializeField]
        private Text m_shipnameText;
        [SerializeField]
        private Image m_shipimage;
        
        /// <summary>
        /// Must be assigned before Start runs, because Start reads both name and bpName from it.
        /// </summary>
        public Blueprint blueprint;

        private void Start ()
        {
            BattleResultPopup.isReadyToEscapeWindow = false;
            m_shipimage.sprite = ShipSpriteCache.Load("ShipGraphics/" + blueprint.name, null, m_shipimage);
            m_shipnameText.text = BehaviourSingleton<Localizer>.Instance.Convert(blueprint.bpName);
			PlayerPrefs.SetString("NewShip", blueprint.bpName);
        }

        private void Update ()
        {
            if (Input.GetKeyUp (KeyCode.Escape))
            {
                Close();
            }
        }

        public override void Close()
        {
	        PlayerMenu.SetModalWindowActive (false);
	        BattleResultPopup.isReadyToEscapeWindow = true;
            ShipSpriteCache.UnloadSprite(m_shipimage.sprite);
            base.Close();
        }
    }
}
