/*
 * Runs one player's emoji chat panel in online games. For the local player (PlayerMe) the chat
 * button opens an emoji picker, and a chosen emoji is sent over the network, shown locally and
 * reported to GameStateManager. For an opponent (PlayerOther) the same button toggles muting of
 * incoming emojis. ShowChatMsg plays an emoji through an animator trigger and hides it again after
 * three seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Lean.Touch;

public class ChatController : MonoBehaviour
{
	public Button chatButton;
	public Button closePlaneButton;
	public GameObject chatEmojiContainer;
	private bool isMuted;
	private bool enableBotChat;

	public Button angryEmoji;
	public Button sadEmoji;
	public Button evilGrinEmoji;
	public Button thumbsUpEmoji;
	public Button smugEmoji;
	public Button coolEmoji;
	public Button loveEmoji;
	public Button surprisedEmoji;
	public Button tongueEmoji;
	public Button punchEmoji;

	public Image muteImage;
	public Animator chatEmojiDisplayArea;

	// exit button
	public GameObject exitButton;

	public enum PlayerState
	{
		PlayerMe,
		PlayerOther
	}

	public PlayerState playerState;

	private void Awake()
	{
		chatButton.onClick.AddListener(OnChatButtonClicked);
		closePlaneButton.onClick.AddListener(OnClosePlaneButtonClicked);

		// Only the local player's panel sends emojis, so only it gets emoji listeners.
		if (playerState == PlayerState.PlayerMe)
		{
			angryEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.Angry));
			sadEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.Sad));
			evilGrinEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.EvilGrin));
			thumbsUpEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.ThumbsUp));
			smugEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.Smug));
			coolEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.Cool));
			loveEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.Love));
			surprisedEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.Surprised));
			tongueEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.Tongue));
			punchEmoji.onClick.AddListener(() => OnEmojiClicked(ChatEmojiEnum.Punch));
		}
		
	}

	private void OnEnable()
	{
		// Bot chat starts off on each enable and is switched back on only for an opponent panel in
		// an online bot game when enableBotChat is set.
		if(gameObject.GetComponent<BotChatController>() != null)
		{
			gameObject.GetComponent<BotChatController>().enabled = false;
		}

		// The chat button appears only in the three online modes.
		if (Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom || 
			Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineSpecific ||
			Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot)
		{
			chatButton.gameObject.SetActive(true);
		}
		else
		{
			chatButton.gameObject.SetActive(false);
		}

		if (enableBotChat && Core.Singleton<GameStateManager>.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot && playerState == PlayerState.PlayerOther)
		{
			gameObject.GetComponent<BotChatController>().enabled = true;
		}

		// Each enable starts unmuted, with the picker and the emoji display hidden; exitButton may
		// be unassigned here.
		isMuted = false;
		muteImage.gameObject.SetActive(false);
		chatEmojiContainer.SetActive(false);
		if(exitButton != null)
			exitButton.SetActive(true);

		chatEmojiDisplayArea.gameObject.SetActive(false);
	}

	private void OnChatButtonClicked()
	{
		if(playerState == PlayerState.PlayerMe)
		{
			chatEmojiContainer.SetActive(true);
			chatButton.gameObject.SetActive(false);
			exitButton.SetActive(false);
		}
		else
		{
			isMuted = !isMuted;
			if (isMuted)
			{
				muteImage.gameObject.SetActive(true);
			}
			else
			{
				muteImage.gameObject.SetActive(false);
			}
		}
	}

	private void OnClosePlaneButtonClicked()
	{
		chatButton.gameObject.SetActive(true);
		exitButton.SetActive(true);
		chatEmojiContainer.SetActive(false);
	}

	private void OnEmojiClicked(ChatEmojiEnum chatEmojiEnum)
	{
		Core.Multiplayer.Instance.SendChat((int)chatEmojiEnum);
		ShowChatMsg(chatEmojiEnum);
		chatEmojiContainer.SetActive(false);
		exitButton.SetActive(true);

		Core.Singleton<GameStateManager>.Instance.HumanSendChat();
	}

	/// <summary>
	/// Used for emojis both sent and received, and a muted panel shows nothing. The animator
	/// trigger is named after the enum member, so the animator's trigger names must match
	/// ChatEmojiEnum.
	/// </summary>
	public void ShowChatMsg(ChatEmojiEnum emojiToShow)
	{
		if (!isMuted)
		{
			chatEmojiDisplayArea.gameObject.SetActive(true);
			chatEmojiDisplayArea.SetTrigger(emojiToShow.ToString());

			// Stopping by name before starting again lets a new emoji reset the three-second
			// timer, so an earlier timer cannot hide the new one early.
			StopCoroutine("SwitchOffAfter");
			StartCoroutine("SwitchOffAfter");
		}
	}

	private IEnumerator SwitchOffAfter()
	{
		yield return new WaitForSeconds(3);
		// Also brings back the chat button that OnChatButtonClicked hid for the local player.
		chatButton.gameObject.SetActive(true);
		chatEmojiDisplayArea.gameObject.SetActive(false);
	}
}
