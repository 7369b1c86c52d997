namespace Advertisement
{
    /// <summary>
    /// Shows a promo ad placement by its id.
    /// </summary>
    public interface IPromoPlacements
    {
        void ShowPlacement(string id);
    }
}
