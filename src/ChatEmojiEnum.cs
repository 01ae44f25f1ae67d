/// <summary>
/// The chat emojis. The int value is what goes over the network, and the member name is the
/// Animator trigger that shows the emoji.
/// </summary>
public enum ChatEmojiEnum
{
    Angry,
    Sad,
    EvilGrin,
    ThumbsUp,
    Smug,
    Cool,
    Love,
    Surprised,
    Tongue,
    Punch
}
