/// <summary>
/// A player's result in a match. Null and Incomplete both name a result not yet decided: the
/// players are reset to Null and GamePlayManager counts the unranked ones as Incomplete.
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
