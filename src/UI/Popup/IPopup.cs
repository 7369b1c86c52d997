namespace UI.Popup
{
    /// <summary>
    /// What the popup manager shows; listeners of PopupManager.PopupShown tell popups apart by their type.
    /// </summary>
    public interface IPopup
    {
    }
}
