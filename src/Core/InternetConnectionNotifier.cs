/*
 * Polls a web endpoint over and over and raises an event whenever reachability changes. The Check
 * coroutine sets CurrentState to Available or NotAvailable when its request finishes. Update
 * reacts to that result by comparing it with PreviousState, firing the matching event only on a
 * change. It then puts the state back to Checking and starts the next Check, so once a first check
 * has run, polling continues without stopping.
 */
using System.Collections;
using UnityEngine;

namespace Core
{
    public class InternetConnectionNotifier : Singleton<InternetConnectionNotifier>
    {
        private ConnectionState PreviousState { get; set; }

        public ConnectionState CurrentState { get; set; }

        public enum ConnectionState
        {
            Checking,

            Available,

            NotAvailable
        }

        public delegate void ConnectionStateChange();

        public event ConnectionStateChange OnConnectionAvailable;

        public event ConnectionStateChange OnConnectionUnAvailable;

        public IEnumerator Check()
        {
            // Any request that finishes with an empty error string counts as connected. Any error
            // counts as unavailable.
            var firebase = new WWW("https://game-backend.example");

            yield return firebase;

            if (string.IsNullOrEmpty(firebase.error))
            {
                CurrentState = ConnectionState.Available;
            }
            else
            {
                CurrentState = ConnectionState.NotAvailable;
            }
        }

        private void Awake()
        {
            // Both states start as Checking: nothing is polled until a caller starts Check(), and
            // the first result raises its event, OnConnectionAvailable or OnConnectionUnAvailable.
            PreviousState = ConnectionState.Checking;
            CurrentState = ConnectionState.Checking;
        }

        private void Update()
        {
            switch (CurrentState)
            {
                case ConnectionState.Checking:
                    break;

                case ConnectionState.Available:
                    // The event fires only on a transition, so repeated identical results stay
                    // silent.
                    if (PreviousState != ConnectionState.Available)
                    {
                        PreviousState = ConnectionState.Available;

                        if (OnConnectionAvailable != null)
                        {
                            OnConnectionAvailable();
                        }
                    }
                    // Switching back to Checking before starting the coroutine means later frames
                    // fall into the Checking case. This keeps only one request in flight at a time
                    // instead of one per frame.
                    CurrentState = ConnectionState.Checking;
                    StartCoroutine(Check());
                    break;

                case ConnectionState.NotAvailable:
                    if (PreviousState != ConnectionState.NotAvailable)
                    {
                        PreviousState = ConnectionState.NotAvailable;
                        if (OnConnectionUnAvailable != null)
                        {
                            OnConnectionUnAvailable();
                        }
                    }
                    CurrentState = ConnectionState.Checking;
                    StartCoroutine(Check());
                    break;
            }
        }
    }
}
