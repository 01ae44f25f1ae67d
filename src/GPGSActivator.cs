using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Makes Google Play Games the social platform at start, before anything signs in.
/// </summary>
public class GPGSActivator : Core.Singleton<GPGSActivator>
{
    public new void Init()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }
}
