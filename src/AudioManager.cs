/*
 * Plays the game's sounds in two ways. Short effects are loaded into AudioCenter once and played
 * by ID. Longer or looping sounds each get an AudioSource that is added to this GameObject on the
 * first enable. The sound-effect and music switches are kept in PlayerPrefs and read again each
 * time, and all announcement clips share one source. OnEnable has to run before the public
 * methods.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    #region SoundConfigVariables
    /// <summary>
    /// Set to the most recently enabled AudioManager, because each OnEnable overwrites it.
    /// </summary>
    public static AudioManager Instance;

    public AudioClip music;
    public AudioClip click;
    public AudioClip diceRoll;
    public AudioClip pack;
    public AudioClip winnerSceen;
    public AudioClip looserScreen;
    public AudioClip pawnMove;
    public AudioClip searching;
    public AudioClip safe;
    public AudioClip kill;
    public AudioClip startGame;
    public AudioClip vsSFX;
    public AudioClip doubleRollFX;
    public AudioClip countDown;
    public AudioClip[] leads;
    public AudioClip firstBlood, godLike;

    /// <summary>
    /// IDs returned by AudioCenter.loadSound and handed back to AudioCenter.playSound. They only
    /// mean something after the first OnEnable.
    /// </summary>
    private int clickID;
    private int diceRollID;
    private int pawnMoveID;
    private int vsSFXID;
    private int countDownID;
    private bool soundsSetUp;


    public AudioSource killSource;
    public AudioSource musicSource;
    public AudioSource searchingSource;
    public AudioSource safeSource;
    public AudioSource packSource;
    public AudioSource winnerScreenSource;
    public AudioSource looserScreenSource;
    public AudioSource startGameSource;
    public AudioSource notificationsSource;
    #endregion
    #region PlayerPreferences
    public class PlayerPrefsStrings
    {
        public const string SOUND_EFFECTS = "AudioManager.SoundEffects";
        public const string MUSIC = "AudioManager.Music";
    }

    /// <summary>
    /// Stored as the strings "True" or "False", and a missing key counts as enabled. Because the
    /// value is read on every sound call, a change applies to the next sound. The setter saves at
    /// once.
    /// </summary>
    public bool IsSoundEffectsEnabled
    {
        get
        {
            return bool.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.SOUND_EFFECTS, bool.TrueString));
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.SOUND_EFFECTS, value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// This setting is checked only in OnEnable, and PlayMusic ignores it. Code that changes it
    /// must start or stop the music itself.
    /// </summary>
    public bool IsMusicEnabled
    {
        get
        {
            return bool.Parse(PlayerPrefs.GetString(PlayerPrefsStrings.MUSIC, bool.TrueString));
        }
        set
        {
            PlayerPrefs.SetString(PlayerPrefsStrings.MUSIC, value.ToString());
            PlayerPrefs.Save();
        }
    }
    #endregion

    void OnEnable()
    {
        Instance = this;
        // Sounds and sources are set up on the first enable only, so a later enable adds no copies.
        if (!soundsSetUp)
        {
            clickID = AudioCenter.loadSound("Click");
            diceRollID = AudioCenter.loadSound("DiceRoll");
            pawnMoveID = AudioCenter.loadSound("PawnMove");
            vsSFXID = AudioCenter.loadSound("VS_SFX");
            countDownID = AudioCenter.loadSound("CountDown");

            // Only kill, music and searching loop, which is why these three are the ones with Stop
            // methods.
            killSource = setupSound(kill, 0.5f, true, false);
            musicSource = setupSound(music, 0.5f, true, false);
            searchingSource = setupSound(searching, 0.3f, true, false);
            winnerScreenSource = setupSound(winnerSceen, 0.5f, false, false);
            looserScreenSource = setupSound(looserScreen, 0.5f, false, false);
            safeSource = setupSound(safe, 0.5f, false, false);
            packSource = setupSound(pack, 0.5f, false, false);
            startGameSource = setupSound(startGame, 1f, false, false);
            notificationsSource = setupSound(doubleRollFX, 1f, false, false);
            soundsSetUp = true;
        }

        // Applied again on every enable, so the saved music setting is honoured after the object
        // is re-enabled.
        if (!IsMusicEnabled)
            StopMusic();
        else
            PlayMusic();
    }

    /// <summary>
    /// Returns null when the clip is not assigned, and that sound then stays silent. playSound and
    /// the Stop methods check for null.
    /// </summary>
    AudioSource setupSound(AudioClip clip, float volume, bool loop, bool playOnAwake)
    {
        if (clip != null)
        {
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.loop = loop;
            audioSource.volume = volume;
            audioSource.playOnAwake = playOnAwake;

            if (clip != null)
                audioSource.clip = clip;

            return audioSource;
        }
        return null;
    }

    void playSound(AudioSource audio)
    {
        if (IsSoundEffectsEnabled && audio != null)
            audio.Play();
    }

    #region PublicMethods
    public void Click()
    {
        if (IsSoundEffectsEnabled)
            AudioCenter.playSound(clickID);
    }

    public void DiceRoll()
    {
        if (IsSoundEffectsEnabled)
            AudioCenter.playSound(diceRollID);
    }

    public void Pack()
    {
        playSound(packSource);
    }

    public void Safe()
    {
        playSound(safeSource);
    }

    public void PawnMove()
    {
        if (IsSoundEffectsEnabled)
            AudioCenter.playSound(pawnMoveID);
    }

    public void StartKill()
    {
        playSound(killSource);
    }

    /// <summary>
    /// The Stop methods do not check the sound-effect setting, so a looping sound can still be
    /// silenced after effects are turned off.
    /// </summary>
    public void StopKill()
    {
        if (killSource != null)
            killSource.Stop();
    }

    public void PlayMusic()
    {
        if (musicSource != null)
            musicSource.Play();
    }

    public void StopMusic()
    {
        if (musicSource != null)
            musicSource.Stop();
    }

    public void WinnerScreen()
    {
        playSound(winnerScreenSource);
    }

    public void LooserScreen()
    {
        playSound(looserScreenSource);
    }

    public void StartSearching()
    {
        playSound(searchingSource);
    }

    public void StopSearching()
    {
        if (searchingSource != null)
            searchingSource.Stop();
    }

    public void StartGame()
    {
        playSound(startGameSource);
    }

    public void PlayVsSFX()
    {
        if (IsSoundEffectsEnabled)
            AudioCenter.playSound(vsSFXID);
    }

    /// <summary>
    /// All announcements share notificationsSource. A new one is dropped, not queued, while another
    /// is playing. These methods use the source without a null check, so doubleRollFX must be
    /// assigned for OnEnable to create it.
    /// </summary>
    public void PlayDoubleRollFX()
    {
        if (!notificationsSource.isPlaying)
        {
            notificationsSource.clip = doubleRollFX;
            playSound(notificationsSource);
        }
    }

    public void PlayCountDown()
    {
        if (IsSoundEffectsEnabled)
            AudioCenter.playSound(countDownID);
    }

    /// <summary>
    /// colour indexes leads directly and must be between 0 and leads.Length - 1.
    /// </summary>
    public void PlayLeads(int colour)
    {
        if (!notificationsSource.isPlaying)
        {
            notificationsSource.clip = leads[colour];
            playSound(notificationsSource);
        }
    }

    public void PlayGodLike()
    {
        if (!notificationsSource.isPlaying)
        {
            notificationsSource.clip = godLike;
            playSound(notificationsSource);
        }
    }

    public void PlayFirstBlood()
    {
        if (!notificationsSource.isPlaying)
        {
            notificationsSource.clip = firstBlood;
            playSound(notificationsSource);
        }
    }

    #endregion
}
