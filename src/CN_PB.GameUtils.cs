namespace CN_PB
{
	/// <summary>The purchase checks of the global GameUtils, under the name UIController calls them by.</summary>
	public static class GameUtils
	{
		public static bool MakePurchase(PriceData _price, System.Action<Product, string> _success = null, System.Action _fail = null, System.Action _cancel = null)
		{
			return global::GameUtils.MakePurchase(_price, _success, _fail, _cancel);
		}

		public static bool IsAffordable(PriceData _price)
		{
			return global::GameUtils.IsAffordable(_price);
		}
	}
}
