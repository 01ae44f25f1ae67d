/*
 * Turns touch input into swipe or tap gestures each time the caller polls DetectGestures, normally
 * once per frame. A touch's Began phase records its start point. The Optimisation mode picks when
 * a swipe is classified: Speed and Balanced classify during movement once a distance threshold is
 * passed, while Accuracy waits for the release. A swipe is labelled horizontal when its direction
 * lies within 30 degrees of the x axis, and vertical otherwise. Each classified swipe is appended
 * to an in-memory log, and isEventTriggered limits each touch to one swipe until the next touch
 * begins.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;


public class GestureReader
{
	/// <summary>
	/// True once a swipe has been reported for the current touch, which blocks repeat reports until
	/// ResetGestureRecognition runs on the next Began.
	/// </summary>
	private bool isEventTriggered;
	private bool isSwipe;
	private Vector2 startingPosition = new Vector2 ();
	private Vector2 deltaPosition = new Vector2 ();

	private bool isLogGestures = true;
	private List<LogEntry> logEntries = new List<LogEntry> ();

	/// <summary>
	/// 30 degrees. Its cosine, about 0.866, is the cut-off between horizontal and vertical swipes.
	/// </summary>
	private double radians = Math.PI / 6;

	/// <summary>
	/// One logged swipe: its displacement, the cosine used to classify it, and the result.
	/// </summary>
	private class LogEntry
	{
		public float x;
		public float y;
		public double degree;
		public Gesture gesture;

		public LogEntry (float x, float y, double degree, Gesture gesture)
		{
			this.x = x;
			this.y = y;
			this.degree = degree;
			this.gesture = gesture;
		}
	}

	public enum Gesture{
		None,
		SwipeRight,
		SwipeLeft,
		SwipeUp,
		SwipeDown,
		Tap,
	}

	public enum Optimisation{
		Speed,
		Accuracy,
		Balanced,
	}

	/// <summary>
	/// Returns the cosine of the angle between the displacement and the positive x axis, computed
	/// as x divided by the length. Callers reach this only when x and y are both nonzero, so the
	/// length is never zero.
	/// </summary>
	private double GetCosine ()
	{
		float y = deltaPosition.y;
		float x = deltaPosition.x;

		double h = Math.Sqrt (y * y + x * x);
		return x / h;
	}

	private void HandleOnGameEnd ()
	{
		UploadGestures ();
	}

	public Gesture DetectGestures (Optimisation optimisedFor, int tapCount = 0)
	{
		Vector2 offset = new Vector2 ();
		// Speed uses a fixed 16-pixel dead zone and Balanced uses 5% of each screen dimension.
		// Accuracy keeps (0,0), but Accuracy never reads the offset.
		if (optimisedFor == Optimisation.Speed)
			offset = new Vector2 (16, 16);
		if (optimisedFor == Optimisation.Balanced)
			offset = new Vector2 (Screen.width * 5 / 100, Screen.height * 5 / 100);
		// The method returns on the first touch that yields a result. A Began touch returns None
		// at once, so the rest of that frame's touches are not examined.
		foreach (Touch touch in Input.touches) {
			switch (touch.phase) {
			case TouchPhase.Began: 
				ResetGestureRecognition ();
				startingPosition = touch.position;
				return Gesture.None;
			case TouchPhase.Moved:
				{
					isSwipe = true;	
					if (optimisedFor == Optimisation.Speed || optimisedFor == Optimisation.Balanced) {
						if (isEventTriggered)
							return Gesture.None;

						deltaPosition = ((Vector2)touch.position - startingPosition);

						//ignore small movments
						if (Math.Abs (deltaPosition.x) < offset.x && Math.Abs (deltaPosition.y) < offset.y) {
							return Gesture.None;
						}

						// In this quadrant the cosine is already positive. For example, dx = 100
						// and dy = 30 give a cosine of about 0.958, which is above 0.866, so the
						// result is SwipeRight. dx = 40 and dy = 100 give about 0.371, so the
						// result is SwipeUp.
						if ((deltaPosition.x) > 0 && (deltaPosition.y) > 0) {
							
							double cosine = GetCosine ();
							
							if (cosine > Math.Cos (radians)) {
								isEventTriggered = true;
								if (isLogGestures) {
									LogGesture (cosine, Gesture.SwipeRight);
								}
								return Gesture.SwipeRight;
							} else {
								isEventTriggered = true;
								if (isLogGestures) {
									LogGesture (cosine, Gesture.SwipeUp);
								}
								return Gesture.SwipeUp;
							}

						} else if ((deltaPosition.x) > 0 && (deltaPosition.y) < 0) {
							
							double cosine = GetCosine ();
							
							if (Math.Abs (cosine) > Math.Cos (radians)) {
								isEventTriggered = true;
								if (isLogGestures) {
									LogGesture (cosine, Gesture.SwipeRight);
								}
								return Gesture.SwipeRight;
							} else {
								isEventTriggered = true;
								if (isLogGestures) {
									LogGesture (cosine, Gesture.SwipeDown);
								}
								return Gesture.SwipeDown;
							}

						} else if ((deltaPosition.x) < 0 && (deltaPosition.y) > 0) {
							
							double cosine = GetCosine ();
							
							if (Math.Abs (cosine) > Math.Cos (radians)) {
								isEventTriggered = true;
								if (isLogGestures) {
									LogGesture (cosine, Gesture.SwipeLeft);
								}
								return Gesture.SwipeLeft;
							} else {
								isEventTriggered = true;
								if (isLogGestures) {
									LogGesture (cosine, Gesture.SwipeUp);
								}
								return Gesture.SwipeUp;
							}

						} 
						else if ((deltaPosition.x) < 0 && (deltaPosition.y) < 0) {
							
							double cosine = GetCosine ();
							
							if (Math.Abs (cosine) > Math.Cos (radians)) {
								isEventTriggered = true;
								if (isLogGestures) {
									LogGesture (cosine, Gesture.SwipeLeft);
								}
								return Gesture.SwipeLeft;
							} else {
								isEventTriggered = true;
								if (isLogGestures) {
									LogGesture (cosine, Gesture.SwipeDown);
								}
								return Gesture.SwipeDown;
							}
						}
					}
					// A move lying exactly on an axis (dx or dy equal to 0) matches no quadrant
					// and reaches this break. No swipe is reported for it in this frame.
					break;
				}
			case TouchPhase.Ended:
				// In Accuracy mode the swipe is judged once, from the total displacement at
				// release, and only if the touch moved and nothing has been reported yet.
				if (isSwipe && !isEventTriggered && optimisedFor == Optimisation.Accuracy) {
					deltaPosition = ((Vector2)touch.position - startingPosition);

					if ((deltaPosition.x) > 0 && (deltaPosition.y) > 0) {
						
						double cosine = GetCosine ();
						
						if (cosine > Math.Cos (radians)) {
							isEventTriggered = true;
							if (isLogGestures) {
								LogGesture (cosine, Gesture.SwipeRight);
							}
							return Gesture.SwipeRight;
						} else {
							isEventTriggered = true;
							if (isLogGestures) {
								LogGesture (cosine, Gesture.SwipeUp);
							}
							return Gesture.SwipeUp;
						}
						
					} else if ((deltaPosition.x) > 0 && (deltaPosition.y) < 0) {
						
						double cosine = GetCosine ();
						
						if (Math.Abs (cosine) > Math.Cos (radians)) {
							isEventTriggered = true;
							if (isLogGestures) {
								LogGesture (cosine, Gesture.SwipeRight);
							}
							return Gesture.SwipeRight;
						} else {
							isEventTriggered = true;
							if (isLogGestures) {
								LogGesture (cosine, Gesture.SwipeDown);
							}
							return Gesture.SwipeDown;
						}
						
					} else if ((deltaPosition.x) < 0 && (deltaPosition.y) > 0) {
						
						double cosine = GetCosine ();
						
						if (Math.Abs (cosine) > Math.Cos (radians)) {
							isEventTriggered = true;
							if (isLogGestures) {
								LogGesture (cosine, Gesture.SwipeLeft);
							}
							return Gesture.SwipeLeft;
						} else {
							isEventTriggered = true;
							if (isLogGestures) {
								LogGesture (cosine, Gesture.SwipeUp);
							}
							return Gesture.SwipeUp;
						}
						
					} else if ((deltaPosition.x) < 0 && (deltaPosition.y) < 0) {
						
						double cosine = GetCosine ();
						
						if (Math.Abs (cosine) > Math.Cos (radians)) {
							isEventTriggered = true;
							if (isLogGestures) {
								LogGesture (cosine, Gesture.SwipeLeft);
							}
							return Gesture.SwipeLeft;
						} else {
							isEventTriggered = true;
							if (isLogGestures) {
								LogGesture (cosine, Gesture.SwipeDown);
							}
							return Gesture.SwipeDown;
						}
					}
				} else if (isSwipe) {
					ResetGestureRecognition ();
					return Gesture.None;
				}
				break;
			}
		}

		// Taps are checked only when the caller asks for a tap count. For example, a count of 2
		// matches a touch ending this frame with tapCount 2, which detects a double tap.
		if (tapCount == 0)
			return Gesture.None;

		foreach (Touch touch in Input.touches) {
			if (touch.phase == TouchPhase.Ended) {
				if (tapCount == touch.tapCount) {
					return Gesture.Tap;
				}
			}
		}
		return Gesture.None;

	}

	/// <summary>
	/// Clears the per-touch state so the next touch starts fresh.
	/// </summary>
	private void ResetGestureRecognition ()
	{
		isSwipe = false;
		isEventTriggered = false;
		startingPosition = new Vector2 ();
		deltaPosition = new Vector2 ();
	}

	/// <summary>
	/// Records the current deltaPosition, so it must run after deltaPosition has been set for the
	/// gesture.
	/// </summary>
	private void LogGesture (double cosine, Gesture gesture)
	{
		logEntries.Add (new LogEntry (deltaPosition.x, deltaPosition.y, cosine, gesture));
	}

	public void UploadGestures ()
	{
	}
}
