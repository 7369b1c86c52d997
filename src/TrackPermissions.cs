/*
 * Holds the table that maps each tracking event id to the event name sent to trackers and an
 * integer mask. Awake fills the table once, after the base singleton setup, and GetTrackEventName
 * searches it. Until Awake has run the list is null, so a lookup made earlier throws.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackPermissions : BehaviourSingleton<TrackPermissions>
{
	protected override void Awake()
	{
		base.Awake();

		// Registration order matters only for duplicate ids, since GetTrackEventName keeps the
		// last match.
		permissions = new List<Permission>();
		permissions.Add(new Permission(TrackEventName.TE_AchievementUnlock, "AchievementUnlock", 5));
			
		permissions.Add(new Permission(TrackEventName.TE_LevelUp, "LevelUp", 5));

		permissions.Add(new Permission(TrackEventName.TE_BuyCelestium, "BuyCelestium", 7));
			
		permissions.Add(new Permission(TrackEventName.TE_LeagueUp, "LeagueUp", 5));
			
		permissions.Add(new Permission(TrackEventName.TE_BuyShip, "BuyShip", 7));

		permissions.Add(new Permission(TrackEventName.TE_BuyTech, "BuyTech", 7));

		permissions.Add(new Permission(TrackEventName.TE_FacebookConnect, "FacebookConnect", 5));

		permissions.Add(new Permission(TrackEventName.TE_BattleFleetArena, "BattleFleetArena", 5));

		permissions.Add(new Permission(TrackEventName.TE_BattleArena, "BattleArena", 5));

		permissions.Add(new Permission(TrackEventName.TE_BuySlot, "BuySlot", 7));

		permissions.Add(new Permission(TrackEventName.TE_BuyShipUpgrade, "BuyShipUpgrade", 7));
		
		permissions.Add(new Permission(TrackEventName.TE_NextPurchaseAfterBuyCelestium, "NextPurchaseAfterBuyCelestium", 5));
		
		// The tutorial, campaign and repair events use mask 1, while the snake_case names below
		// use mask 8.
		permissions.Add(new Permission(TrackEventName.TE_TutotialEnterBuild1, "EnterBuild1", 1));
		permissions.Add(new Permission(TrackEventName.TE_TutotialEnterBuy1, "EnterBuy1", 1));
		permissions.Add(new Permission(TrackEventName.TE_TutotialEnterBattle1, "EnterBattle1", 1));
		permissions.Add(new Permission(TrackEventName.TE_TutotialEnterTech1, "EnterTech1", 1));
		permissions.Add(new Permission(TrackEventName.TE_TutotialEnterBuild2, "EnterBuild2", 1));
		permissions.Add(new Permission(TrackEventName.TE_TutotialEnterBattle2, "EnterBattle2", 1));
		permissions.Add(new Permission(TrackEventName.TE_TutotialEnterBuy2, "EnterBuy2", 1));
		
		permissions.Add(new Permission(TrackEventName.TE_StartCampaignMission, "StartCampaign", 1));
		permissions.Add(new Permission(TrackEventName.TE_EndCampaignMission, "EndCampaign", 1));
		permissions.Add(new Permission(TrackEventName.TE_GoToFacebookGroup, "FacebookGroup", 1));
		permissions.Add(new Permission(TrackEventName.TE_BuyRepair, "BuyRepair", 1));

		permissions.Add(new Permission( TrackEventName.TE_GameStart, "game_start", 8));
		permissions.Add(new Permission(TrackEventName.TE_TutorialFinish, "tutorial_finish", 8));

		permissions.Add(new Permission(TrackEventName.TE_LevelUp_9, "level_up_9", 8));
		permissions.Add(new Permission(TrackEventName.TE_LevelUp_16, "level_up_16", 8));

		permissions.Add(new Permission(TrackEventName.TE_ShopOpen, "shop_open", 8));
		permissions.Add(new Permission(TrackEventName.TE_ShopTryBuy, "shop_try_buy", 8));
		permissions.Add(new Permission(TrackEventName.TE_ShopBuy, "shop_buy", 8));
	}

	/// <summary>
	/// Scans every entry without stopping early, so with duplicate ids the last one wins; an id
	/// with no entry gives an empty string. For example, TE_LevelUp returns "LevelUp" while
	/// TE_LevelUp_9 returns "level_up_9".
	/// </summary>
	public string GetTrackEventName(TrackEventName eventId)
	{
		string eventName = "";
		foreach(Permission p in permissions)
		{
			if( p.nameId == eventId )
			{
				eventName = p.nameStr;
			}
		}
		return eventName;
	}

	/// <summary>
	/// Public and mutable, so other code can read or change the table after Awake has built it.
	/// </summary>
	public List<Permission> permissions = null;

	/// <summary>
	/// Plain record of one table entry; the constructor copies its three arguments into the fields
	/// unchanged.
	/// </summary>
	public class Permission //maps event id to permission mask and event name
	{
		public TrackEventName nameId;
		public string nameStr;
		/// <summary>
		/// Kept as given; this class does not interpret it.
		/// </summary>
		public int tracker_mask;

		public Permission(TrackEventName _nameId, string _nameStr, int _tracker_mask)
		{
			nameId = _nameId;
			nameStr = _nameStr;
			tracker_mask = _tracker_mask;
		}
	}
}
