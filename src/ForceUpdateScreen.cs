/*
 * Lets UI elements open the store page through ForceUpdate.
 */
using Core;
using UnityEngine;

public class ForceUpdateScreen : MonoBehaviour
{
    public void NavigateToStore()
    {
        Singleton<ForceUpdate>.Instance.NavigateToStore();
    }
}
