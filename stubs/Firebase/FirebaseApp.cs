// Stand-in for the Firebase core SDK (Firebase.FirebaseApp) and its editor helper
// (Firebase.Unity.Editor): dependencies are always available; the log level and the editor database URL
// change nothing, since every URL leads to the one local database (see FirebaseDatabase.cs).
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public enum LogLevel
    {
        Verbose
    }

    public sealed class FirebaseApp
    {
        static FirebaseApp defaultInstance;

        FirebaseApp()
        {
        }

        public static FirebaseApp DefaultInstance
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new FirebaseApp();
                }
                return defaultInstance;
            }
        }

        public static DependencyStatus CheckDependencies()
        {
            return DependencyStatus.Available;
        }

        public static Task<DependencyStatus> FixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }

        public static void SetLogLevel(LogLevel level)
        {
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url)
        {
        }
    }
}
