/// <summary>
/// Who plays a seat. Off, Human and Computer must stay 0, 1 and 2: LocalGameSetup steps through
/// them as ints, and "mode > PlayerMode.Off" means the seat is in play.
/// </summary>
public enum PlayerMode
{
    Off = 0,
    Human = 1,
    Computer = 2,
    MultiplayerBot,
    None,
    @null
}
