/// <summary>
/// Where a module is offered: in the normal tech list, or only in the black market.
/// </summary>
public enum VisibilityType
{
	Default,
	BlackMarket
}
