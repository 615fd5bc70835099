/// <summary>
/// Declares the shared enumerations for game modes and states, tiles, purchases, ads,
/// cross-promotion and multiplayer messages. Several enums give extra names to an existing value,
/// so those names are equal and interchangeable in comparisons.
/// </summary>
[System.Serializable]
public enum GameMode
{
    Normal = 0,
    TimeAttack = 1,
    Survival = 2,
    // Other names the scripts use: the single-player mode is Normal, the multiplayer mode Survival.
    SingleSimple = Normal,
    SinglePlayer = Normal,
    Classic = Normal,
    /// <summary>
    /// Same value as Survival, so a switch may list only one of the two as a case label.
    /// </summary>
    Multiplayer = Survival,
    /// <summary>
    /// Idle takes the next free value after the aliases, 3.
    /// </summary>
    Idle = 3,
};

[System.Serializable]
public enum GameState
{
    Init = 0,
    Rejoining = 1,
    Start = 2,
    Playing = 3,
    Paused = 4,
    Continue = 5,
    GameOver = 6,
    /// <summary>
    /// GameOver_MP is a separate value from GameOver, so a check for one doesn't match the other.
    /// </summary>
    GameOver_MP = 7,
};

public enum IndicatorType
{
    Stone = 0,
    Bomb = 1,
    Blackhole = 2
};

[System.Serializable]
public enum TileType
{
    Building = 0,
    Empty = 1,
    Stone = 2,
    Diamond = 3,
    Bomb = 4,
    // Other names of a building tile.
    House = Building,
    Tile = Building,
    Basic = Building
};

public enum MoveDirection
{
    UP = 0,
    DOWN = 1,
    LEFT = 2,
    RIGHT = 3
};

[System.Serializable]
public enum MPType
{
    Public = 0,
    Join = 1,
    Host = 2
};

public enum OrientationType
{
    Portrait = 0,
    Landspace = 1
}

[System.Serializable]
public enum CreateType
{
    Normal = 0,
    Pass = 1,
    Skill = 2
}

[System.Serializable]
public enum RemoveType
{
    Normal = 0,
    Consume = 1,
    Skill = 2,
    Pass = 3
}

// inapp purchase
public enum PriceType
{
    IAP = 0,
    Coin = 1,
    MPCoin = 2,
    Free = 3,
    AD = 4,
    Complex = 5
}

public enum SaleType
{
    Discount = 0,
    MPCoin = 1,
    Gem = 2,
    AD = 3,
    None = 4,
    // An IAP sale fee is recorded as a Discount sale.
    IAP = Discount,
}

public enum GiftBagType
{
    // gold, diamonds, currency package
    Golds = 0,
    Diamonds = 1,
    Other = 2
}

public enum UFOReward
{
    /// <summary>
    /// Members have no explicit values, so they are numbered from 0 in declaration order, and
    /// reordering them changes their numbers.
    /// </summary>
    gem_30,
    gem_40,
    gem_50,
    Remove,
    Rewind,
    Renew,
    Upgrade,
    Swap,
    gem2_3m,
    gem2_10m,
    gem_1000,
    gem_1500,
    gem_2000,
    gem2_30m,
    Shuffle
};

public enum CurrencyType
{
    Coin = 0,
    PCoin = 1,
    Item = 2
}

public enum AudioType
{
    BGM = 0,
    SFX = 1
};

public enum PlatformType
{
    IPhone = 0,
    IPad = 1,
    IUniversal = 2,
    GooglePlay = 3,
    AmazonKindle = 4
};

public enum AppType
{
    Free = 0,
    Paid = 1
};

public enum CPType
{
    Icon_Bar = 0,
    Icon_Panel = 1,
    Banner_Panel_FullScreen = 2,
    Banner_Panel_Horizontal = 3,
    Bubble = 4
}

public enum CrossPromotionCategoryType
{
    Feature = 0,
    Games = 1,
    None = 2
}

public enum CPBadgeType
{
    None = 0,
    New = 1,
    Hot = 2
}

public enum CrossPromotionViewState
{
    Disable = 0,
    SmallCP = 1,
    FullScreenCP = 2,
    HideCP = 3,
    HideToShowCP = 4
}

public enum CrossPromotionViewBtnType
{
    ToggleCP = 0,
    PreviousPage = 1,
    NextPage = 2,
    QuitApp = 3,
    StayApp = 4,
}

public enum CPPanelType
{
    FullScreenBanner = 0,
    Icons_HorizontalBanner = 1
}

public enum ADType
{
    Interstitial = 0,
    Video = 1,
    IncentivizedAd = 2,
    Banner = 3,
    /// <summary>
    /// None has no explicit value, so it takes 4, one past Banner.
    /// </summary>
    None
}

public enum CallBackStatus
{
    SUCCEED = 0,
    FAILURE = 1,
    /// <summary>
    /// Complete equals SUCCEED, so a Complete status compares equal to a success.
    /// </summary>
    Complete = SUCCEED
}

public enum EliminationBonus
{
    A = 0,
    B = 1,
    C = 2,
    D = 3,
    E = 4
}

public enum ThemeType
{
    US = 0,
    RU = 1,
    UK = 2
}

public enum IAPItemType
{
    Consumable = 0,
    NonConsumable = 1
}

public enum AdNetworkType
{
    None = 0,
    Heyzap = 1,
    Chartboost = 2,
    Vungle = 3,
    Mobfox = 4,
    Ironsource = 5,
    Default = 6
}

public enum UIBtn
{
    Back = 0,
    Generic = 1,
    popup_star_in_wheel_back = 2
}

[System.Serializable]
public enum PUNMessageType
{
    MSG = 0,
    SYNC = 1,
    START = 2,
    ELM_START = 3,
    ELM_STAGE = 4,
    ELM_END = 5,
    SKILL = 6,
    PATTERN = 7,

    /// <summary>
    /// Values continue from 8 after PATTERN with no gap, so each message type has a distinct number
    /// from 0 to 15.
    /// </summary>
    SRV_START = 8,
    SRV_PASS_STONE = 9,
    SRV_PASS_BOMB = 10,
    SRV_FINISH = 11,
    SRV_CHAR = 12,
    SRV_REJOIN = 13,
    SRV_RESTART = 14,
    SRV_VOTE_RESTART = 15
}
