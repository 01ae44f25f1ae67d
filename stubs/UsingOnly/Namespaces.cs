// Stand-ins for libraries that src/ names only in `using` lines (Crashlytics, DOTween, DemiLib, HOTween,
// Lean Touch, Unity's SceneManagement and Advertisements.Android): nothing of them is called, so each
// namespace holds one empty internal type, which is what lets another assembly's `using` find it.
namespace Fabric.Crashlytics { internal static class Namespace { } }
namespace DG.Tweening { internal static class Namespace { } }
namespace DG.DemiLib { internal static class Namespace { } }
namespace Holoville.HOTween { internal static class Namespace { } }
namespace Lean.Touch { internal static class Namespace { } }
namespace UnityEngine.SceneManagement { internal static class Namespace { } }
namespace UnityEngine.Advertisements.Android { internal static class Namespace { } }
