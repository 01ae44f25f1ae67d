/*
 * Raises OnOpen with its own GameObject each time the object becomes enabled and OnClose each time
 * it is disabled; handlers added after enabling miss that open.
 */
using UnityEngine;

namespace Core
{
    public class QueueableDisplay : MonoBehaviour
    {
        public delegate void State(GameObject gameObject);

        public event State OnOpen;

        public event State OnClose;

        private void OnEnable()
        {
            if (OnOpen != null)
            {
                OnOpen(gameObject);
            }
        }

        private void OnDisable()
        {
            if (OnClose != null)
            {
                OnClose(gameObject);
            }
        }
    }
}
