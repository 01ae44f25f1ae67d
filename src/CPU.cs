/*
 * Drives computer-controlled turns in a dice-then-select loop. Each frame Update waits out a delay
 * and then either rolls the dice or picks a pawn. Both waits share one counter, and the isThrow
 * and isSelect flags make each phase act once. To pick, each of the current player's four pawns is
 * scored by GetPawnScore, playable ones are kept and sorted best first, and currentBot draws one
 * by weighted chance. Awake seeds the four Bot profiles; SelectRandomBot or SelectUserSelectedBot
 * then choose currentBot, and SelectRandomBot can first overwrite the profiles from PlayerPrefs.
 */
using Core;
using System.Collections.Generic;
using UnityEngine;

public class CPU : Singleton<CPU>
{
	/// <summary>
	/// Seconds to wait before rolling; Update overwrites it on every frame it waits, so a value set
	/// in the Inspector has no effect.
	/// </summary>
	public float throwDelay = 1f;
	public float selectDelay = 1f;
	/// <summary>
	/// Seconds built up toward the current delay; the roll wait and the pick wait both use it, and
	/// it goes back to zero when either one fires.
	/// </summary>
	public float counter;
	/// <summary>
	/// Set once the bot has rolled or picked in the current phase; this class never clears them, so
	/// each stays true until reset from outside.
	/// </summary>
	public bool isThrow;
	public bool isSelect;

	/// <summary>
	/// Profile that GetPiece uses; it starts as bots[1] and is replaced by SelectRandomBot or
	/// SelectUserSelectedBot.
	/// </summary>
	public CPU.Bot currentBot;
	public CPU.Bot[] bots;
	/// <summary>
	/// Index of currentBot within bots, kept in step by both selectors.
	/// </summary>
	public int botRank;

	private void Awake()
	{
		this.bots = new CPU.Bot[4];
		for (int i = 0; i < this.bots.Length; i++)
		{
			this.bots[i] = new CPU.Bot();
		}

		// Each bot's four rank percentages add up to 100 (82, 10, 5, 3 for bots[1]), so with four
		// playable pawns a roll of 1 to 100 always lands on one of them. bots[0] puts all weight
		// on the best-scored pawn.
		this.bots[0].firstRankPercentage = 100f;
		this.bots[1].firstRankPercentage = 82f;
		this.bots[2].firstRankPercentage = 65f;
		this.bots[3].firstRankPercentage = 50f;
		this.bots[0].secondRankPercentage = 0f;
		this.bots[1].secondRankPercentage = 10f;
		this.bots[2].secondRankPercentage = 20f;
		this.bots[3].secondRankPercentage = 25f;
		this.bots[0].thirdRankPercentage = 0f;
		this.bots[1].thirdRankPercentage = 5f;
		this.bots[2].thirdRankPercentage = 10f;
		this.bots[3].thirdRankPercentage = 20f;
		this.bots[0].fourthRankPercentage = 0f;
		this.bots[1].fourthRankPercentage = 3f;
		this.bots[2].fourthRankPercentage = 5f;
		this.bots[3].fourthRankPercentage = 5f;
		// Weights for SelectRandomBot; they sum to 100, and because bots[0] gets 0 it is never
		// drawn at random with these defaults.
		this.bots[0].botChance = 0f;
		this.bots[1].botChance = 45f;
		this.bots[2].botChance = 45f;
		this.bots[3].botChance = 10f;

		this.currentBot = this.bots[1];
	}

	private void Update()
	{
		// Acts only while a game is running, not completed and not timed out, and only on the turn
		// of a local computer player or, on the master client, a networked bot.
		if (GameStateManager.Instance.CurrentGameState == GameStateManager.GameState.Running
		 && GameStateManager.Instance.IsGameCompleted == false
		 && !GamePlayManager.Instance.GameTimedOut)
		{
			if (Core.Singleton<GamePlayManager>.Instance.gameMode == GamePlayManager.GameMode.dice &&
				Core.Singleton<GamePlayManager>.Instance.winner == 0)
			{
				if (Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].mode == PlayerMode.Computer ||
					(Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].mode == PlayerMode.MultiplayerBot && PhotonNetwork.isMasterClient))
				{
					if (!this.isThrow)
					{
						// Online random games wait a whole 2 to 6 seconds, since the int overload
						// excludes 7; others wait 1 second. The delay is drawn again each frame
						// until the counter reaches it.
						if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot
							|| GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom)
						{
							this.throwDelay = UnityEngine.Random.Range(2, 7);
						}
						else
						{
							this.throwDelay = 1f;
						}

						if (this.counter < this.throwDelay)
						{
							this.counter += 1f * Time.deltaTime;
						}
						else
						{
							this.counter = 0f;
							// On the master in an online random game the roll goes through the
							// network path with the current turn's player number, while a local
							// computer player rolls directly. In any other case nothing rolls, yet
							// isThrow is still set below.
							if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom && PhotonNetwork.isMasterClient)
							{
								print("Getting GetPlayerNoFromTurn" + Core.Multiplayer.Instance.GetPlayerNoFromTurn(Core.Singleton<PlayersManager>.Instance.playerTurn));
								UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().diceObject.MultiplayerBotDice(Core.Multiplayer.Instance.GetPlayerNoFromTurn(Core.Singleton<PlayersManager>.Instance.playerTurn));
							}
							else if (Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].mode == PlayerMode.Computer)
							{
								UiManager.Instance.gamePlayScreen.GetComponentInChildren<GamePlayScreen>().diceObject.CPUDice();
							}

							this.isThrow = true;
						}
					}
				}
			}
			if (Core.Singleton<GamePlayManager>.Instance.gameMode == GamePlayManager.GameMode.select &&
				Core.Singleton<GamePlayManager>.Instance.winner == 0)
			{
				if (Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].mode == PlayerMode.Computer ||
					(Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].mode == PlayerMode.MultiplayerBot && PhotonNetwork.isMasterClient))
				{
					if (!this.isSelect)
					{
						// && binds tighter than ||, so this reads as OnlineRandomBot, or
						// OnlineRandom on the master client.
						if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandomBot
							|| GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.OnlineRandom
							&& PhotonNetwork.isMasterClient)
						{
							this.selectDelay = UnityEngine.Random.Range(2, 7);
						}
						else
						{
							this.selectDelay = 1f;
						}

						if (this.counter < this.selectDelay)
						{
							this.counter += 1f * Time.deltaTime;
						}
						else
						{
							this.counter = 0f;
							SelectPiece();
							this.isSelect = true;
						}
					}
				}
			}
		}
	}

	private void SelectPiece()
	{
		List<CPU.PieceAndScore> pS = new List<CPU.PieceAndScore>();
		int i;
		int selectedPiece = 0;

		if (Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].mode == PlayerMode.Computer ||
			Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].mode == PlayerMode.MultiplayerBot)
		{
			for (i = 0; i < 4; i++)
			{
				int score = this.GetPawnScore(Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].pawns[i]);
				// Pawns scoring -10000 or less cannot play this turn (in pack, stuck in base, or
				// unable to move) and are left out; each entry keeps its pawn index 0 to 3.
				if (score > -10000)
				{
					pS.Add(new CPU.PieceAndScore(i, score));
				}
			}

			// Sorting ascending and then reversing puts the highest score first, the order
			// GetPiece ranks by.
			pS.Sort((CPU.PieceAndScore y, CPU.PieceAndScore j) => y.score.CompareTo(j.score));
			pS.Reverse();

			selectedPiece = this.currentBot.GetPiece(pS);

			isSelect = true;
			// 5 is not a pawn index; GetPiece returns it when the roll matched no rank, and then
			// no move is made.
			if (selectedPiece != 5)
			{
				// A local computer player clicks the pawn directly; a networked bot publishes its
				// choice as a player property keyed by its player number.
				if (Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].mode == PlayerMode.Computer)
				{
					Core.Singleton<PlayersManager>.Instance.players[(int)Core.Singleton<PlayersManager>.Instance.playerTurn].pawns[selectedPiece].GetComponent<Pawn>().OnPawnClicked(false);
				}
				else
				{
					Core.Multiplayer.Instance.ChangePawnProperty("Player" + Core.Multiplayer.Instance.GetPlayerNoFromTurn(Core.Singleton<PlayersManager>.Instance.playerTurn).ToString(), selectedPiece, Core.Multiplayer.Instance.GetPlayerNoFromTurn(Core.Singleton<PlayersManager>.Instance.playerTurn));
				}
			}
		}
	}

	/// <summary>
	/// Score weights for GetPawnScore. Most are bonuses, but willBeThreat is negative, so adding it
	/// lowers the score.
	/// </summary>
	public int roadValue = 10;

	public int newPiece = 10000;

	public int canEat = 12000;

	public int inHouse = 9000;

	public int isThreat = 9500;

	public int willBeThreat = -5000;

	public int canAttackValue = 700;

	public int threatValue = 6;

	public int attackDifference = 5;

	/// <summary>
	/// Returns a sortable score for one pawn under the current dice value; -10000 marks it as not
	/// playable. A pawn in base scores newPiece only if the dice shows an exit number. A movable
	/// pawn in play starts at 100, adds each bonus that applies, then adds roadValue per step, or
	/// subtracts it when WillBeThreat holds. Example: a pawn that can eat, moving 6 steps without
	/// threat, scores 100 + 12000 + 60 = 12160; with only WillBeThreat it scores 100 - 5000 - 60 =
	/// -4960 and stays playable. Modes not listed here score 0.
	/// </summary>
	private int GetPawnScore(GameObject pawnObject)
	{
		int score = 0;
		Pawn pawn = pawnObject.GetComponent<Pawn>();
		PlayersManager.PawnMode mode = pawn.mode;

		// bool.Parse throws on any stored value other than true or false, ignoring case.
		bool enableMyRules = bool.Parse(PlayerPrefs.GetString("CustomRules.Enable", "false"));

		int[] numbersForExtraTurn,
			   numbersToExitBase;

		// Custom exit and extra-turn numbers apply only in local games with custom rules on, and
		// each local mode reads them from its own setup screen; every other case uses the
		// GameConfig defaults.
		if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalSinglePlayer && enableMyRules)
		{
			numbersForExtraTurn = UiManager.Instance.QuickPlayScreen
										  .GetComponent<QuickPlayGameSetup>()
										  .customNumbersForExtraTurn
										  .ToArray();

			numbersToExitBase = UiManager.Instance.QuickPlayScreen
												  .GetComponent<QuickPlayGameSetup>()
												  .customNumbersToExitBase
												  .ToArray();
		}
		else if (GameStateManager.Instance.CurrentGameMode == GameStateManager.GameMode.LocalMultiPlayer && enableMyRules)
		{
			numbersForExtraTurn = UiManager.Instance.LocalPlayScreen
										  .GetComponent<LocalGameSetup>()
										  .customNumbersForExtraTurn
										  .ToArray();

			numbersToExitBase = UiManager.Instance.LocalPlayScreen
												  .GetComponent<LocalGameSetup>()
												  .customNumbersToExitBase
												  .ToArray();
		}
		else
		{
			numbersForExtraTurn = GameConfig.numbersForExtraTurn;
			numbersToExitBase = GameConfig.numbersToExitBase;
		}

		var diceNumber = GamePlayManager.Instance.diceNo;

		if (mode == PlayersManager.PawnMode.pack)
		{
			score = -10000;
		}
		else if (mode == PlayersManager.PawnMode.base_
			&& numbersToExitBase.Contains(diceNumber))
		{
			score += newPiece;
		}
		else if (mode == PlayersManager.PawnMode.base_
			&& !numbersToExitBase.Contains(diceNumber))
		{
			score = -10000;
		}
		else if (mode == PlayersManager.PawnMode.ingame)
		{
			bool canMove = pawn.CanCPUMove();
			if (canMove)
			{
				score += 100;
				// These locals shadow the score fields of the same name, so the weights are read
				// through this.
				bool canEat = pawn.CanCPUEat();
				if (canEat)
				{
					score += this.canEat;
				}
				bool isHouse = pawn.IsCPUHouse();
				if (isHouse)
				{
					score += this.inHouse;
				}
				bool isThreat = pawn.IsCPUThreat();
				if (isThreat)
				{
					score += this.isThreat;
				}
				bool isWillbeThreat = pawn.WillBeThreat();
				if (isWillbeThreat)
				{
					score += this.willBeThreat;
				}
				bool canAttack = pawn.CanAttack();
				if (canAttack)
				{
					score += this.canAttackValue;
				}
				int roadMoves = pawn.targetNumberOfMoves;

				if (isWillbeThreat)
				{
					score -= roadMoves * this.roadValue;
				}
				else
				{
					score += roadMoves * this.roadValue;
				}
			}
			else
			{
				return -10000;
			}
		}

		return score;
	}

	/// <summary>
	/// Pairs a pawn index (0 to 3) with its score, so the sorted list still knows which pawn each
	/// score belongs to.
	/// </summary>
	public class PieceAndScore
	{
		public int piece;
		public int score;

		public PieceAndScore(int piece, int score)
		{
			this.piece = piece;
			this.score = score;
		}
	}

	/// <summary>
	/// A difficulty profile: weights for choosing the pawn ranked first to fourth, plus botChance,
	/// its weight when a bot is drawn at random.
	/// </summary>
	public class Bot
	{
		public float firstRankPercentage;
		public float secondRankPercentage;
		public float thirdRankPercentage;
		public float fourthRankPercentage;

		public float botChance;

		public Bot()
		{
		}

		/// <summary>
		/// Picks from a list sorted best first by testing a roll of 1 to 100 against cumulative
		/// percentages. With fewer than four candidates, the weight of the unused ranks is shared
		/// among the remaining ones in proportion to their own weights.
		/// </summary>
		public int GetPiece(List<CPU.PieceAndScore> pS)
		{
			int[] percentage = new int[pS.Count];

			if (pS.Count == 1)
			{
				return pS[0].piece;
			}
			if (pS.Count == 2)
			{
				// For bots[1] (82, 10, 5, 3): 82 + 82/92 × 8 ≈ 89.1, rounded to 89, and the second
				// pawn gets the remaining 11.
				percentage[0] = Mathf.RoundToInt(this.firstRankPercentage + (this.firstRankPercentage / (this.firstRankPercentage + this.secondRankPercentage)) * (this.thirdRankPercentage + this.fourthRankPercentage));
				percentage[1] = 100 - percentage[0];
			}
			if (pS.Count == 3)
			{
				// For bots[1]: the first gets 82 + 82/97 × 3 ≈ 84.5, rounded to 85, the second 10
				// + 10/97 × 3 ≈ 10.3, rounded to 10, and the third the remaining 5.
				percentage[0] = Mathf.RoundToInt(this.firstRankPercentage + (this.firstRankPercentage / (this.firstRankPercentage + this.secondRankPercentage + this.thirdRankPercentage)) * this.fourthRankPercentage);
				percentage[1] = Mathf.RoundToInt(this.secondRankPercentage + (this.secondRankPercentage / (this.firstRankPercentage + this.secondRankPercentage + this.thirdRankPercentage)) * this.fourthRankPercentage);
				percentage[2] = 100 - (percentage[0] + percentage[1]);
			}
			if (pS.Count == 4)
			{
				// The stored percentages are used as they are, truncated to whole numbers, so the
				// ranges reach 100 only when they sum to 100.
				percentage[0] = (int)this.firstRankPercentage;
				percentage[1] = (int)this.secondRankPercentage;
				percentage[2] = (int)this.thirdRankPercentage;
				percentage[3] = (int)this.fourthRankPercentage;
			}

			// The int overload excludes the maximum, so the roll is 1 to 100. With two or three
			// candidates the last range ends at exactly 100, so the later checks are never
			// reached.
			var roll = UnityEngine.Random.Range(1, 101);

			if (roll > 0 && roll <= percentage[0])
			{
				return pS[0].piece;
			}
			else if (roll > percentage[0] && roll <= (percentage[0] + percentage[1]))
			{
				return pS[1].piece;
			}
			else if (roll > (percentage[0] + percentage[1]) && roll <= (percentage[0] + percentage[1] + percentage[2]))
			{
				return pS[2].piece;
			}
			else if (roll > (percentage[0] + percentage[1] + percentage[2]) && roll <= (percentage[0] + percentage[1] + percentage[2] + percentage[3]))
			{
				return pS[3].piece;
			}
			// Reached only when four percentages sum to less than the roll.
			return 5;
		}
	}

	/// <summary>
	/// Draws a whole number from 1 to 99 (upper bound excluded) and walks the cumulative botChance
	/// ranges. With defaults 0, 45, 45, 10: bots[0] is never chosen, 1 to 45 gives bots[1], 46 to
	/// 90 gives bots[2], and 91 to 99 falls to bots[3] through the final else, which takes anything
	/// past the first three ranges.
	/// </summary>
	public void SelectRandomBot()
	{
		var number = UnityEngine.Random.Range(1, 100);

		// Stored profiles replace the defaults only when the Bot0 first-rank key exists; the other
		// keys are not checked, and PlayerPrefs reads any missing one as 0.
		if (PlayerPrefs.HasKey("Bot0.FirstRankPercentage"))
		{
			bots[0].firstRankPercentage = PlayerPrefs.GetFloat("Bot0.FirstRankPercentage");
			bots[1].firstRankPercentage = PlayerPrefs.GetFloat("Bot1.FirstRankPercentage");
			bots[2].firstRankPercentage = PlayerPrefs.GetFloat("Bot2.FirstRankPercentage");
			bots[3].firstRankPercentage = PlayerPrefs.GetFloat("Bot3.FirstRankPercentage");

			bots[0].secondRankPercentage = PlayerPrefs.GetFloat("Bot0.SecondRankPercentage");
			bots[1].secondRankPercentage = PlayerPrefs.GetFloat("Bot1.SecondRankPercentage");
			bots[2].secondRankPercentage = PlayerPrefs.GetFloat("Bot2.SecondRankPercentage");
			bots[3].secondRankPercentage = PlayerPrefs.GetFloat("Bot3.SecondRankPercentage");

			bots[0].thirdRankPercentage = PlayerPrefs.GetFloat("Bot0.ThirdRankPercentage");
			bots[1].thirdRankPercentage = PlayerPrefs.GetFloat("Bot1.ThirdRankPercentage");
			bots[2].thirdRankPercentage = PlayerPrefs.GetFloat("Bot2.ThirdRankPercentage");
			bots[3].thirdRankPercentage = PlayerPrefs.GetFloat("Bot3.ThirdRankPercentage");

			bots[0].fourthRankPercentage = PlayerPrefs.GetFloat("Bot0.FourthRankPercentage");
			bots[1].fourthRankPercentage = PlayerPrefs.GetFloat("Bot1.FourthRankPercentage");
			bots[2].fourthRankPercentage = PlayerPrefs.GetFloat("Bot2.FourthRankPercentage");
			bots[3].fourthRankPercentage = PlayerPrefs.GetFloat("Bot3.FourthRankPercentage");

			bots[0].botChance = PlayerPrefs.GetFloat("Bot0.BotChance");
			bots[1].botChance = PlayerPrefs.GetFloat("Bot1.BotChance");
			bots[2].botChance = PlayerPrefs.GetFloat("Bot2.BotChance");
			bots[3].botChance = PlayerPrefs.GetFloat("Bot3.BotChance");
		}

		if (number > 0 && number <= bots[0].botChance)
		{
			currentBot = bots[0];
			botRank = 0;
		}
		else if (number > bots[0].botChance
				&& number <= bots[0].botChance + bots[1].botChance)
		{
			currentBot = bots[1];
			botRank = 1;
		}
		else if (number > bots[0].botChance + bots[1].botChance
				&& number <= bots[0].botChance + bots[1].botChance + bots[2].botChance)
		{
			currentBot = bots[2];
			botRank = 2;
		}
		else
		{
			currentBot = bots[3];
			botRank = 3;
		}
	}

	/// <summary>
	/// botLevel must be 0 to 3, the indexes of bots.
	/// </summary>
	public void SelectUserSelectedBot(int botLevel)
	{
		currentBot = bots[botLevel];
		botRank = botLevel;
	}
}
