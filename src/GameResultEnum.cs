/// <summary>
/// A player's result in a match. Incomplete is the name GamePlayManager's ranking uses for a seated
/// player without a result yet, which the rest of the code calls Null, so it is the same value.
/// </summary>
public enum GameResultEnum
{
    Null,
    Incomplete = Null,
    Winner,
    FirstRunnerUp,
    SecondRunnerUp,
    Draw,
    Loser,
    Quitter
}
