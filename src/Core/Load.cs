/*
 * Runs once, at Awake of the object this component sits on, and starts the game's managers one
 * after another in the listed order: Play Games, leaderboard, Firebase, referral, profile, frame
 * rate, build info, update check, Facebook, purchases and language.
 */
using Core;
using UnityEngine;
using DG.DemiLib;
using DG.Tweening;
using Facebook.Unity;
using Fabric.Crashlytics;
using Firebase;
using Firebase.Analytics;
using Firebase.Database;
using Firebase.Unity.Editor;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace Core
{
	public class Load : MonoBehaviour
	{
		protected void Awake()
		{
			Singleton<GPGSActivator>.Instance.Init();
			Singleton<NativeLeaderboard>.Instance.Init();
			FirebaseBase.Init();
			// Whatever this call returns is discarded, so Awake goes straight on to the profile
			// step.
			Singleton<ReferralManager>.Instance.FetchIfAnyReferralBonusAvailableAsync();
			Singleton<UserProfileManager>.Instance.BeginProcess();
			Singleton<FrameRate>.Instance.Init();
			Singleton<BuildInfo>.Instance.Init();
			Singleton<ForceUpdate>.Instance.Init();
			Singleton<FacebookManager>.Instance.Init();
			Singleton<IAPManager>.Instance.Init();
			Singleton<LanguageManager>.Instance.Init();
		}
	}
}
