using System;

/// <summary>
/// The build's platform data: the app's ids and versions, and the store's product list (every
/// product the game sells, with its gems and price).
/// </summary>
public class PlatformSettings
{
	const string s_bundleID = "net.ixnonia.google.countryCreatorUS";

	public static PlatformSettings currentPlatform = new PlatformSettings {
		bundleID = s_bundleID,
		// The app's id in the store (on Android the package name), for the store page.
		platformID = s_bundleID,
		version = "2.1.0",
		// Players only meet others of the same multiplayer version.
		mpVersion = "2.1",

		// The first four are the gem packs and the next three their UFO offers (the debug panel
		// picks them by index).
		inAppPurchaseInfo = new InAppPurchaseInfo[] {
			Item("coinPack1", IAPItemType.Consumable, 2000, 6f),
			Item("coinPack2", IAPItemType.Consumable, 6000, 18f),
			Item("coinPack3", IAPItemType.Consumable, 15000, 45f),
			Item("coinPack4", IAPItemType.Consumable, 35000, 98f),
			Item("ufoCoinPack1", IAPItemType.Consumable, 2000, 4f, 33f),
			Item("ufoCoinPack2", IAPItemType.Consumable, 6000, 12f, 33f),
			Item("ufoCoinPack3", IAPItemType.Consumable, 15000, 30f, 33f),

			Item("headstartBuilding", IAPItemType.NonConsumable, 0, 6f),
			Item("doubleGem", IAPItemType.NonConsumable, 0, 12f),
			Item("freeItemTwoTimes", IAPItemType.NonConsumable, 0, 6f),
			Item("freeItemTwoTimesSale", IAPItemType.NonConsumable, 0, 3f, 50f),
			Item("freeItemFiveTimes", IAPItemType.NonConsumable, 0, 12f),
			Item("freeItemTwoTimesUpgrade", IAPItemType.NonConsumable, 0, 6f),
			Item("freeItemTwoTimesUpgradeSale", IAPItemType.NonConsumable, 0, 3f, 50f),
			Item("bundle1", IAPItemType.NonConsumable, 0, 18f),
			Item("bundle2", IAPItemType.NonConsumable, 0, 30f),
			Item("bundle3", IAPItemType.NonConsumable, 0, 68f),

			Item("theme_US", IAPItemType.NonConsumable, 0, 12f),
			Item("theme_RU", IAPItemType.NonConsumable, 0, 12f),
			Item("theme_UK", IAPItemType.NonConsumable, 0, 12f),
			Item("theme_US_sale", IAPItemType.NonConsumable, 0, 6f, 50f),
			Item("theme_RU_sale", IAPItemType.NonConsumable, 0, 6f, 50f),
			Item("theme_UK_sale", IAPItemType.NonConsumable, 0, 6f, 50f),
			Item("theme_ALL", IAPItemType.NonConsumable, 0, 25f),

			// Multiplayer characters, their level-ups and skins.
			Item("c3", IAPItemType.NonConsumable, 0, 12f),
			Item("c3_sale", IAPItemType.NonConsumable, 0, 6f, 50f),
			Item("c3_lv2", IAPItemType.NonConsumable, 0, 6f),
			Item("c3_lv3", IAPItemType.NonConsumable, 0, 6f),
			Item("c3_lv4", IAPItemType.NonConsumable, 0, 6f),
			Item("c3_lv5", IAPItemType.NonConsumable, 0, 6f),
			Item("s1_3", IAPItemType.NonConsumable, 0, 6f),
			Item("s2_2", IAPItemType.NonConsumable, 0, 6f),
			Item("s3_2", IAPItemType.NonConsumable, 0, 6f),
			Item("s4_2", IAPItemType.NonConsumable, 0, 6f),
		}
	};

	public string bundleID;
	public string platformID;
	public string version;
	public string mpVersion;
	public InAppPurchaseInfo[] inAppPurchaseInfo;

	/// <summary>
	/// The product with that game ID (e.g. "coinPack1"), or null.
	/// </summary>
	public InAppPurchaseInfo getInAppPurchaseInfoByID(string _ID)
	{
		return Array.Find(inAppPurchaseInfo, __x => __x.ID == _ID);
	}

	static InAppPurchaseInfo Item(string _ID, IAPItemType _type, int _amount, float _price, float _percentOff = 0f)
	{
		return new InAppPurchaseInfo {
			ID = _ID,
			productIdentifier = s_bundleID.ToLowerInvariant() + "." + _ID.ToLowerInvariant(),
			type = _type,
			amount = _amount,
			f_price = _price,
			f_percent_off = _percentOff
		};
	}
}

/// <summary>
/// One store product: the game's ID, the store's product id, the gems it gives and its price.
/// </summary>
[Serializable]
public class InAppPurchaseInfo
{
	public string ID;
	public string productIdentifier;
	public IAPItemType type;
	public int amount;
	/// <summary>
	/// Price in yuan, as the publisher's store charges it.
	/// </summary>
	public float f_price;
	/// <summary>
	/// Percent off the regular product (shown as a badge); 0 when not a sale.
	/// </summary>
	public float f_percent_off;
}
