/// <summary>
/// Holds the string identifier constant for the highest-score leaderboard.
/// </summary>
public static class GPGSIds
{
    public const string leaderboard_highest_score = "LEADERBOARD_ID_PLACEHOLDER";
}
