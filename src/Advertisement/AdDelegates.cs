/*
 * Callback signatures through which ad managers report a request's or a show's outcome, naming the
 * network.
 */
namespace Advertisement
{
    public delegate void OnAdSuccess(AdManagerType managerType);

    public delegate void OnAdFailure(AdManagerType managerType, AdError error);
}
