/*
 * Opens the Android share sheet from Unity, either for plain text or for a screenshot with text,
 * and keeps lifetime share counters in PlayerPrefs. The public share methods first bump the
 * counters and set the shared message field. Text shares then hand off to ShareText. Screenshot
 * shares delete any old file, request a capture and start a coroutine that polls until the file
 * exists before calling Share. Both senders build an ACTION_SEND intent through Unity's Java
 * bridge and launch it inside a chooser from the current Unity activity.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Core
{
    public class NativeShare : Singleton<NativeShare>
    {
        /// <summary>
        /// These public fields are serialized by Unity, so values set in the inspector replace
        /// these defaults. The screenshot name is used both for the capture and for the path the
        /// coroutine waits on.
        /// </summary>
        public string screenshotName = "screenshot.png";
        public string caption = "Check This Out!";
        /// <summary>
        /// message is shared state: every share method overwrites it, and the screenshot coroutine
        /// reads it only once the file appears, so another share call in that gap changes the
        /// screenshot's text.
        /// </summary>
        public string message = "Ludo Gold is awesome! Let's play now! ";

        /// <summary>
        /// Counts are stored as strings because PlayerPrefs has no long type. A missing key reads
        /// as 0, and a stored value that is not a number makes long.Parse throw. Each increment
        /// does a read, parse, write and Save.
        /// </summary>
        public long TotalShares
        {
            get
            {
                return long.Parse(PlayerPrefs.GetString("NativeShare.TotalShares", "0"));
            }
            set
            {
                PlayerPrefs.SetString("NativeShare.TotalShares", value.ToString());
                PlayerPrefs.Save();
            }
        }

        //By adding screenShares and LinkShares seperately, it will help us understand where we have to shift our focus on promotion.
        //For example: Screenshots are the best way a game provides info about it's appealing factors like design, theme, graphics breifing.
        public long MainMenuShares
        {
            get
            {
                return long.Parse(PlayerPrefs.GetString("NativeShare.MainMenuShares", "0"));
            }
            set
            {
                PlayerPrefs.SetString("NativeShare.MainMenuShares", value.ToString());
                PlayerPrefs.Save();
            }
        }

        public long FriendsScreenShares
        {
            get
            {
                return long.Parse(PlayerPrefs.GetString("NativeShare.FriendsScreenShares", "0"));
            }
            set
            {
                PlayerPrefs.SetString("NativeShare.FriendsScreenShares", value.ToString());
                PlayerPrefs.Save();
            }
        }

        public long WinnerScreenShares
        {
            get
            {
                return long.Parse(PlayerPrefs.GetString("NativeShare.WinnerScreenShares", "0"));
            }
            set
            {
                PlayerPrefs.SetString("NativeShare.WinnerScreenShares", value.ToString());
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Set by ShareScreenshotWithText and read by the coroutine; it stays empty until the first
        /// screenshot share.
        /// </summary>
        private string screenshotPath = string.Empty;


        /// <summary>
        /// Counts a winner-screen share, then deletes the previous file so the polling loop cannot
        /// pick up a stale image. A failed delete is ignored and the capture still runs.
        /// </summary>
        public void ShareScreenshotWithText()
        {
            TotalShares++;
            WinnerScreenShares++;

            message = "Ludo Gold is awesome! Let's play now! https://share.example/invite";
            screenshotPath = Application.persistentDataPath + "/" + screenshotName;
            try
            {
                if (File.Exists(screenshotPath))
                    File.Delete(screenshotPath);
            }
            catch (Exception)
            {
            }
            // The capture is written later, not during this call, which is why sharing waits in a
            // coroutine. It gets only the bare file name, while the coroutine polls the same name
            // under persistentDataPath.
            Application.CaptureScreenshot(screenshotName);
            StartCoroutine(ShareWhenAvailable());
        }

        public void ShareRoomCodeText(string roomCode)
        {
            // The room code goes into the text and also becomes the last path segment of the link;
            // for example, code AB12 gives a link ending in /AB12.
            message = "Ludo Gold is awesome! Let's play now!  \n RoomCode: " + roomCode + "\n\nClick link & Play now!\nhttps://share.example/invite/" + roomCode;

            TotalShares++;
            FriendsScreenShares++;

            ShareText(message,"https://share.example/invite",caption);
        }

        /// <summary>
        /// Sends text only and leaves every share counter unchanged.
        /// </summary>
        public void ShareReferralCode(string code)
        {
            message = "Let's play Ludo Gold!" 
                + "Use my referral code: " + code + " and get free gems!"
                + "Download now!" 
                + "\nhttps://share.example/invite";

            ShareText(message, "https://share.example/invite", caption);
        }

        public void ShareLink()
        {
            TotalShares++;
            MainMenuShares++;
            message = "Ludo Gold is awesome! Let's play now! https://share.example/invite";
            ShareText(message, "https://share.example/invite", caption);
        }

        IEnumerator ShareWhenAvailable()
        {
            // Checks every 0.05 seconds with no timeout, so the coroutine runs until the file
            // exists or the object is destroyed.
            while (!File.Exists(screenshotPath))
            {
                yield return new WaitForSeconds(0.05f);
            }
            Share(message, screenshotPath, "https://share.example/invite", caption);
        }

        public void Share(string shareText, string imagePath, string url, string subject = "Let's play Ludo!!")
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");

            // subject title which can be choosen by the user
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);

            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            // Intent Title which is visible to user when he initiate share
            AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject);
            currentActivity.Call("startActivity", jChooser);
        }

        /// <summary>
        /// Same intent flow as Share, but typed text/plain with no stream extra, so only the
        /// subject and text reach the target app.
        /// </summary>
        public void ShareText(string shareText, string url,string subject)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            intentObject.Call<AndroidJavaObject>("setType", "text/plain");

            // subject title which can be choosen by the user
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);

            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            // Intent Title which is visible to user when he initiate share
            AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject);
            currentActivity.Call("startActivity", jChooser);
        }
    }
}
