/*
 * Test button that sends a fixed message to two hard-coded recipient IDs through the Core
 * PushNotification singleton; the back button comes from Screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;

namespace TestCases {
    public class PushNotification : Screen {
        public void OnClickSend() {
            List<string> ids = new List<string>();
            ids.Add("00000000-0000-0000-0000-000000000001");
            ids.Add("00000000-0000-0000-0000-000000000002");
            Singleton<Core.PushNotification>.Instance.Send(ids, "Message From Android");
        }
    }
}
