using UnityEngine;
using System;

public class Player
{
    /// <summary>
    /// Pawn slots are fixed at four per player.
    /// </summary>
    public PlayerMode mode;  

    public GameObject[] pawns = new GameObject[4];

    // first player is 1, then 2,3 then 4
    public int playerNo;

    //Player name
    public String name = string.Empty;

    // Player'd ID formed as: index__playerName
    public string PlayerID { get; set; }

    // Player'd colour formed from enum GameColours
    public string PlayerColour{ get; set; }

    /// <summary>
    /// The result of the game for this player
    /// </summary>
    public GameResultEnum GameResult{ get; set; }

    public Vector3 dicePos;

    //0 is in pan or hasnt started running yet
    // 1-52 represents all squares
    // 53-58 represents home column 1-6 squares
    // 56 represents home (i.e challenge achieved, final step to game finish)
    public int playerProgression;

    public string profilePicName;
}
