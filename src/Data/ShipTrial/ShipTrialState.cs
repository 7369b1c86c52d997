/*
 * Lists the stages a ship trial can be in, from unavailable to obtained.
 */
namespace Data.ShipTrial {
    public enum ShipTrialState {
        Unavailable,
        Preview,
        AvailableToTry,
        Trial,
        AvailableToBuy,
        Obtained
    }
}
