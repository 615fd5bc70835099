using System.Collections.Generic;

/// <summary>
/// Multiplayer settings kept apart from GameSettings: the price of each character level-up, by the
/// level reached (2 up to GameSettings.GetCharMaxLvl(); past it a level-up is free).
/// </summary>
public class GameSettingsController
{
	public class CharLvl
	{
		public int i_price_mpCoin;
		public int i_price_coin;
	}

	static GameSettingsController s_instance;
	public static GameSettingsController Instance { get { return s_instance ?? (s_instance = new GameSettingsController()); } }

	public Dictionary<int, CharLvl> d_mpCharLvl = new Dictionary<int, CharLvl>()
	{
		{ 2, new CharLvl { i_price_mpCoin = 100, i_price_coin = 500 } },
		{ 3, new CharLvl { i_price_mpCoin = 200, i_price_coin = 1000 } },
		{ 4, new CharLvl { i_price_mpCoin = 400, i_price_coin = 2000 } },
		{ 5, new CharLvl { i_price_mpCoin = 800, i_price_coin = 4000 } },
	};
}
