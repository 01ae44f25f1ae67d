/// <summary>
/// Runs the chat panel for one player slot at the end of a match. On the local player's panel
/// (PlayerMe) the chat button opens an emoji picker; a picked emoji is sent through
/// Core.Multiplayer and played locally. On the opponent's panel (PlayerOther) the same button
/// toggles a mute that stops incoming emojis from showing. Awake wires the listeners once, and
/// OnEnable resets mute, picker and button visibility each time the panel appears. Opening the
/// picker hides share, home, rematch and revenge, and closing it or picking an emoji brings them
/// back.
/// </summary>
public class WinChatController : UnityEngine.MonoBehaviour
{
	public UnityEngine.UI.Button chatButton;

	public UnityEngine.UI.Button closePlaneButton;

	public UnityEngine.GameObject chatEmojiContainer;

	public UnityEngine.UI.Button angryEmoji;

	public UnityEngine.UI.Button sadEmoji;

	public UnityEngine.UI.Button evilGrinEmoji;

	public UnityEngine.UI.Button thumbsUpEmoji;

	public UnityEngine.UI.Button smugEmoji;

	public UnityEngine.UI.Button coolEmoji;

	public UnityEngine.UI.Button loveEmoji;

	public UnityEngine.UI.Button surprisedEmoji;

	public UnityEngine.UI.Button tongueEmoji;

	public UnityEngine.UI.Button punchEmoji;

	public UnityEngine.UI.Image muteImage;

	public UnityEngine.Animator chatEmojiDisplayArea;

	public UnityEngine.GameObject shareButton;

	public UnityEngine.GameObject homeButton;

	public UnityEngine.GameObject revengeButton;

	public UnityEngine.GameObject rematchButton;

	public WinChatController.PlayerState playerState;

	private bool isMuted;

	private bool enableBotChat;

	/// <summary>
	/// Captured in OnEnable from the rematch button's visibility at that moment; it picks whether
	/// rematch or revenge is restored after chatting.
	/// </summary>
	public bool isRematchMode;

	private void Awake()
	{
		this.chatButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnChatButtonClicked));
		this.closePlaneButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnClosePlaneButtonClicked));
		this.angryEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.Angry);
		});
		this.sadEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.Sad);
		});
		this.evilGrinEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.EvilGrin);
		});
		this.thumbsUpEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.ThumbsUp);
		});
		this.smugEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.Smug);
		});
		this.coolEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.Cool);
		});
		this.loveEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.Love);
		});
		this.surprisedEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.Surprised);
		});
		this.tongueEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.Tongue);
		});
		this.punchEmoji.onClick.AddListener(delegate
		{
			this.OnEmojiClicked(ChatEmojiEnum.Punch);
		});
	}

	private void OnEnable()
	{
		this.isRematchMode = false;
		// Bot chat is switched off first so it runs only when the check below turns it back on for
		// this enable.
		if (base.gameObject.GetComponent<BotChatController>() != null)
		{
			base.gameObject.GetComponent<BotChatController>().enabled = false;
		}
		// The chat button appears only in the three online modes; offline games hide it entirely.
		if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific || Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
		{
			this.chatButton.gameObject.SetActive(true);
		}
		else
		{
			this.chatButton.gameObject.SetActive(false);
		}
		// Bot chat runs only on the opponent's panel in bot-backed random online games, and only
		// when enableBotChat is set.
		if (this.enableBotChat && Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot && this.playerState == WinChatController.PlayerState.PlayerOther)
		{
			base.gameObject.GetComponent<BotChatController>().enabled = true;
		}
		this.isMuted = false;
		this.muteImage.gameObject.SetActive(false);
		this.chatEmojiContainer.SetActive(false);
		this.shareButton.SetActive(true);
		this.homeButton.SetActive(true);
		// activeInHierarchy is true only if the button and all its parents are active, so the mode
		// reflects what the player can actually see on enable.
		if (this.rematchButton.activeInHierarchy)
		{
			this.isRematchMode = true;
		}
	}

	private void OnChatButtonClicked()
	{
		// The local player's panel swaps the share, home and rematch/revenge buttons for the emoji
		// picker.
		if (this.playerState == WinChatController.PlayerState.PlayerMe)
		{
			this.chatEmojiContainer.SetActive(true);
			this.chatButton.gameObject.SetActive(false);
			this.shareButton.SetActive(false);
			this.homeButton.SetActive(false);
			if (!UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().disableRematchButton)
			{
				if (this.isRematchMode)
				{
					this.rematchButton.SetActive(false);
					this.revengeButton.SetActive(false);
				}
				else
				{
					this.revengeButton.SetActive(false);
					this.rematchButton.SetActive(false);
				}
			}
		}
		else
		{
			// On the opponent's panel the chat button is a mute switch, and the mute image mirrors
			// the flag.
			this.isMuted = !this.isMuted;
			if (this.isMuted)
			{
				this.muteImage.gameObject.SetActive(true);
			}
			else
			{
				this.muteImage.gameObject.SetActive(false);
			}
		}
	}

	private void OnClosePlaneButtonClicked()
	{
		this.chatButton.gameObject.SetActive(true);
		this.chatEmojiContainer.SetActive(false);
		this.chatEmojiDisplayArea.gameObject.SetActive(false);
		this.shareButton.SetActive(true);
		this.homeButton.SetActive(true);
		// When the winner screen disables rematch, neither rematch nor revenge is restored.
		if (!UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().disableRematchButton)
		{
			if (this.isRematchMode)
			{
				this.rematchButton.SetActive(true);
			}
			else
			{
				UnityEngine.Debug.Log("WinChatCOntroller.OnClosePlaneButtonClicked.isRematchMode");
				this.revengeButton.SetActive(true);
			}
		}
	}

	/// <summary>
	/// isMuted changes only on the opponent's panel, so on this panel it stays false after OnEnable
	/// and the local echo always plays. The chat button is not re-shown here; SwitchOffAfter
	/// restores it after three seconds.
	/// </summary>
	private void OnEmojiClicked(ChatEmojiEnum chatEmojiEnum)
	{
		Core.Multiplayer.Instance.SendChat((int)chatEmojiEnum);
		this.ShowChatMsg(chatEmojiEnum);
		this.chatEmojiContainer.SetActive(false);
		Core.Singleton<GameStateManager>.Instance.HumanSendChat();
		this.shareButton.SetActive(true);
		this.homeButton.SetActive(true);
		if (!UiManager.Instance.winnerScreen.GetComponent<WinnerScreen>().disableRematchButton)
		{
			if (this.isRematchMode)
			{
				this.rematchButton.SetActive(true);
			}
			else
			{
				this.revengeButton.SetActive(true);
			}
		}
	}

	public void ShowChatMsg(ChatEmojiEnum emojiToShow)
	{
		if (!this.isMuted)
		{
			this.chatEmojiDisplayArea.gameObject.SetActive(true);
			// The trigger name is the enum member's name, for example ChatEmojiEnum.ThumbsUp fires
			// "ThumbsUp", so the animator needs a trigger for each member.
			this.chatEmojiDisplayArea.SetTrigger(emojiToShow.ToString());
			// Stopping before starting restarts the timer. If a second emoji arrives one second
			// after the first, it still gets a full three seconds instead of being hidden two
			// seconds later by the first timer.
			base.StopCoroutine("SwitchOffAfter");
			base.StartCoroutine("SwitchOffAfter");
		}
	}

	private System.Collections.IEnumerator SwitchOffAfter()
	{
		// After three seconds the chat button returns and the display area hides, which also ends
		// the picker flow started by OnEmojiClicked.
		yield return new UnityEngine.WaitForSeconds(3f);
		this.chatButton.gameObject.SetActive(true);
		this.chatEmojiDisplayArea.gameObject.SetActive(false);
		yield break;
	}

	public enum PlayerState
	{
		PlayerMe,
		PlayerOther
	}
}
