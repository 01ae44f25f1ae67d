/// <summary>
/// A player's result in a match.
/// </summary>
public enum GameResultEnum
{
    Null,
    Incomplete,
    Winner,
    FirstRunnerUp,
    SecondRunnerUp,
    Draw,
    Loser,
    Quitter
}
