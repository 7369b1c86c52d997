namespace UI.Popup
{
    /// <summary>
    /// Asks whether to pay a price the soft balance can't cover with the whole balance plus hard currency
    /// (PopupManager.ShowNotEnoughSoft fills it); its own type lets PopupShown listeners tell it apart.
    /// </summary>
    public class NotEnoughSoftPopup : YesNoPopup
    {
    }
}
