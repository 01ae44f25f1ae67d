// Stand-in for Firebase's task extension (Firebase.Extensions, shipped in Firebase.App): a continuation
// runs on the main loop, where Unity's APIs may be called, whatever thread finished the task.
using System;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            return task.ContinueWith(continuation, UnityEngine.Engine.MainThread);
        }

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return task.ContinueWith(continuation, UnityEngine.Engine.MainThread);
        }
    }
}
