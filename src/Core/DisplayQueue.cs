/*
 * Shows queued GameObjects one at a time. Add takes only objects that carry a QueueableDisplay,
 * hooks their open and close events, and shows the object at once if nothing is showing. Closing
 * an object clears isShowing, raises OnInActive when the queue is empty, and shows the next
 * object. Update also dequeues the next object when the current one is missing or inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public class DisplayQueue : Singleton<DisplayQueue>{

		
		public delegate void QueueState();
		
		public event QueueState OnInActive;

		private GameObject currentDisplayObject;

		bool isShowing = false;
		
		private Queue<GameObject> displayQueue = new Queue<GameObject>();
		
		public void Add(GameObject display)
		{
			QueueableDisplay queueableDisplay=display.GetComponent<QueueableDisplay>();
			if(null!=queueableDisplay)
			{
				// Handlers are added on each Add, so adding the same object twice subscribes it
				// twice.
				display.GetComponent<QueueableDisplay>().OnOpen += HandleOnOpen;
				display.GetComponent<QueueableDisplay>().OnClose += HandleOnClose;
				displayQueue.Enqueue(display);
				Display ();
			}
		}

		void HandleOnOpen (GameObject gameObject)
		{
			isShowing=true;
		}
		
		// Update is called once per frame
		void Update () {
			if (displayQueue.Count > 0) {
				if (null == currentDisplayObject) {
					currentDisplayObject = displayQueue.Dequeue ();
					currentDisplayObject.SetActive (true);
				} else if (!currentDisplayObject.activeInHierarchy) {
					currentDisplayObject = displayQueue.Dequeue ();
					currentDisplayObject.SetActive (true);
				}
			}
		}
		
		private void Display()
		{
			if (!isShowing&&displayQueue.Count>0) {
				
				GameObject display=displayQueue.Dequeue();
				currentDisplayObject=display;
				display.SetActive(true);
				isShowing=true;
			}
		}

		/// <summary>
		/// True while an object is showing or others are waiting.
		/// </summary>
		public bool IsActive()
		{
			if(!isShowing&&displayQueue.Count<=0)
			{
				return false;
			}
			return true;
		}

		void HandleOnClose (GameObject gameObject)
		{
			isShowing=false;
			if(!IsActive()&&OnInActive!=null)
			{
				OnInActive();
			}
			Display ();
		}
	}
}
