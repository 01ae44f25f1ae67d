/*
 * Test screen for Multiplayer: its buttons host a game, join a named room, join with an empty room
 * name, or quit. Multiplayer's events append lines to the status text as a running log. Handlers
 * are added in Start and removed in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Core;

namespace TestCases {
    public class TurnBasedMultiplayer : Screen {
        public Text status;

        // Use this for initialization
        void Start() {
            // These five subscriptions must match the removals in OnDestroy one for one, or the
            // singleton keeps a reference to this screen and calls its handlers after it is
            // destroyed.
            Multiplayer.Instance.OnHostedAGame += Core_Multiplayer_Instance_OnHosted;
            Multiplayer.Instance.OnOtherPlayerJoined += Core_Multiplayer_Instance_OnPlayerJoined;
            Multiplayer.Instance.OnOtherPlayerQuit += Core_Multiplayer_Instance_OnPlayerQuit;
            Multiplayer.Instance.OnSync += Core_Multiplayer_Instance_OnSync;
            Multiplayer.Instance.OnSelfRoomJoined += Core_Multiplayer_Instance_OnJoined;
        }

        void OnDestroy() {
            Multiplayer.Instance.OnHostedAGame -= Core_Multiplayer_Instance_OnHosted;
            Multiplayer.Instance.OnOtherPlayerJoined -= Core_Multiplayer_Instance_OnPlayerJoined;
            Multiplayer.Instance.OnOtherPlayerQuit -= Core_Multiplayer_Instance_OnPlayerQuit;
            Multiplayer.Instance.OnSync -= Core_Multiplayer_Instance_OnSync;
            Multiplayer.Instance.OnSelfRoomJoined -= Core_Multiplayer_Instance_OnJoined;
        }

        private void Core_Multiplayer_Instance_OnSelfLeftRoom(string Name) {
            status.text += "We Quit The Game\n";
        }

        public void OnHostClicked() {
            // The status text is not touched here; it is filled in later by the OnHostedAGame
            // handler.
            Multiplayer.Instance.HostGame(string.Empty);
        }

        private void Core_Multiplayer_Instance_OnJoined(string Name) {
            status.text += "Joined Room: " + Name + "\n";
        }

        public void OnJoinClicked(string roomName) {
            Multiplayer.Instance.JoinGame(string.Empty, roomName);
        }

        public void OnJoinRandomClicked() {
            // Same call as OnJoinClicked, but with an empty room name instead of one chosen by the
            // caller.
            Multiplayer.Instance.JoinGame(string.Empty, string.Empty);
        }

        public void OnQuitClicked() {
            Multiplayer.Instance.QuitGame(Multiplayer.DisconnectReasonEnum.Quit);
        }

        /// <summary>
        /// Only notes that the room properties changed; the hashtable's contents are ignored.
        /// </summary>
        private void Core_Multiplayer_Instance_OnSync(ExitGames.Client.Photon.Hashtable properties) {
            status.text += "Room properties changed\n";
        }

        private void Core_Multiplayer_Instance_OnPlayerQuit(string Name) {
            status.text += Name + " quit the game\n";
        }

        private void Core_Multiplayer_Instance_OnPlayerJoined(string Name) {
            status.text += Name + " joined the game\n";
        }

        private void Core_Multiplayer_Instance_OnHosted(string Name) {
            // Assigns instead of appending, so hosting clears the earlier log; the player count is
            // read from Photon's player list at the moment the event fires.
            status.text = "Room Name: " + Name + "\n";
            status.text += "Players: " + PhotonNetwork.playerList.Length.ToString() + "\n";
        }
    }
}
