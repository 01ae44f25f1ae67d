/*
 * Lets a bot opponent react to game events with chat emojis. OnEnable subscribes five
 * GameStateManager events and finds the bot's turn from the local player's colour. Each handler
 * picks a set of emojis and a percent chance, depending on whose turn it is; ChooseToShowEmoji
 * rolls the chance, and ShowEmoji sends one emoji to the ChatController on the same GameObject
 * after a random delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BotChatController : MonoBehaviour
{
    /// <summary>
    /// Turn owned by the bot, compared against PlayersManager.playerTurn to tell bot events from
    /// the player's own.
    /// </summary>
    private PlayersManager.Turn botPlayer;
    /// <summary>
    /// Maps the local player's colour index to the bot's turn, two seats on: 0 gives Player3 and 2
    /// gives Player1.
    /// </summary>
    Dictionary<int, PlayersManager.Turn> botPlayerDict = new Dictionary<int, PlayersManager.Turn>()
    {
        {0, PlayersManager.Turn.Player3 },{1, PlayersManager.Turn.Player4 },
        {2, PlayersManager.Turn.Player1 },{3, PlayersManager.Turn.Player2 }
    };

    private void OnEnable()
    {
        GameStateManager.Instance.OnGameStart += new GameStateManager.GameStateEvent(GameStateManager_Instance_OnGameStart);
        GameStateManager.Instance.OnEatingPawn += new GameStateManager.ChatEvent(GameStateManager_Instance_OnEatingPawn);
        GameStateManager.Instance.OnGettingSix += new GameStateManager.ChatEvent(GameStateManager_Instance_OnGettingSix);
        GameStateManager.Instance.OnPacking += new GameStateManager.ChatEvent(GameStateManager_Instance_OnPacking);
        GameStateManager.Instance.OnHumanChat += new GameStateManager.ChatEvent(GameStateManager_Instance_OnHumanChat);
        // Needs playerSelectedColor to be 0 to 3, or the dictionary lookup throws.
        botPlayer = botPlayerDict[(int)GamePlayManager.Instance.playerSelectedColor];
    }

    void ChooseToShowEmoji(ChatEmojiEnum[] possibleEmoji, int chance) // chance between 1 - 100
    {
        // Integer Random.Range excludes the maximum, so this rolls 1 to 100 and a chance of 60
        // succeeds on 60 of them.
        int randomChance = Random.Range(1, 101);
        if (randomChance <= chance)
        {
            int randomEmojiIndex = Random.Range(0, possibleEmoji.Length);
            StartCoroutine(ShowEmoji(possibleEmoji[randomEmojiIndex]));
        }
    }

    IEnumerator ShowEmoji(ChatEmojiEnum emojiToShow)
    {
        // Waits between 1 and 2.5 seconds so the reaction does not appear in the same frame as the
        // event.
        yield return new WaitForSeconds(Random.Range(1f, 2.5f));
        gameObject.GetComponent<ChatController>().ShowChatMsg(emojiToShow);
    }

    private void GameStateManager_Instance_OnHumanChat()
    {
        // Reacts to the human's chat whoever holds the turn, half the time.
        ChooseToShowEmoji(new ChatEmojiEnum[] { ChatEmojiEnum.EvilGrin, ChatEmojiEnum.ThumbsUp, ChatEmojiEnum.Sad,ChatEmojiEnum.Angry }, 50);
    }

    private void GameStateManager_Instance_OnPacking()
    {
        if (PlayersManager.Instance.playerTurn == botPlayer)
        {
            ChooseToShowEmoji(new ChatEmojiEnum[] { ChatEmojiEnum.EvilGrin, ChatEmojiEnum.ThumbsUp }, 60);
        }
        else
        {
            ChooseToShowEmoji(new ChatEmojiEnum[] { ChatEmojiEnum.Sad, ChatEmojiEnum.Angry }, 30);
        }
    }

    private void GameStateManager_Instance_OnGettingSix()
    {
        if (PlayersManager.Instance.playerTurn == botPlayer)
        {
            ChooseToShowEmoji(new ChatEmojiEnum[] { ChatEmojiEnum.EvilGrin, ChatEmojiEnum.ThumbsUp }, 60);
        }
        else
        {
            ChooseToShowEmoji(new ChatEmojiEnum[] { ChatEmojiEnum.Sad, ChatEmojiEnum.ThumbsUp, ChatEmojiEnum.Angry}, 40);
        }
    }

    private void GameStateManager_Instance_OnEatingPawn()
    {
        if (PlayersManager.Instance.playerTurn == botPlayer)
        {
            ChooseToShowEmoji(new ChatEmojiEnum[] { ChatEmojiEnum.EvilGrin, ChatEmojiEnum.ThumbsUp, ChatEmojiEnum.Sad }, 80);
        }
        else
        {
            ChooseToShowEmoji(new ChatEmojiEnum[] { ChatEmojiEnum.Angry, ChatEmojiEnum.Sad }, 50);
        }
    }

    private void GameStateManager_Instance_OnGameStart()
    {
        if (PlayersManager.Instance.playerTurn == botPlayer)
        {
            ChooseToShowEmoji(new ChatEmojiEnum[] { ChatEmojiEnum.EvilGrin, ChatEmojiEnum.ThumbsUp, ChatEmojiEnum.Angry }, 30);
        }
    }

    /// <summary>
    /// Delegates built from the same method and target compare equal, so these new instances remove
    /// the ones added in OnEnable.
    /// </summary>
    private void OnDisable()
    {
        GameStateManager.Instance.OnGameStart -= new GameStateManager.GameStateEvent(GameStateManager_Instance_OnGameStart);
        GameStateManager.Instance.OnEatingPawn -= new GameStateManager.ChatEvent(GameStateManager_Instance_OnEatingPawn);
        GameStateManager.Instance.OnGettingSix -= new GameStateManager.ChatEvent(GameStateManager_Instance_OnGettingSix);
        GameStateManager.Instance.OnPacking -= new GameStateManager.ChatEvent(GameStateManager_Instance_OnPacking);
        GameStateManager.Instance.OnHumanChat -= new GameStateManager.ChatEvent(GameStateManager_Instance_OnHumanChat);
    }
}
