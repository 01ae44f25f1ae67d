/// <summary>
/// Who plays a seat. Off, Human and Computer must stay 0, 1 and 2: LocalGameSetup steps through
/// them as ints, and "mode > PlayerMode.Off" means the seat is in play. None and @null are the
/// names the game code uses for a seat that nobody plays (never filled, or left), so they are the
/// same value as Off.
/// </summary>
public enum PlayerMode
{
    Off = 0,
    Human = 1,
    Computer = 2,
    MultiplayerBot = 3,
    None = Off,
    @null = Off
}
