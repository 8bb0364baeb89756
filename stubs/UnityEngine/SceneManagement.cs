// Stand-in for the UnityEngine.SceneManagement namespace (Unity is not on these machines): Soldier.cs imports it and
// uses none of its members; scenes load through Application.LoadLevel.
namespace UnityEngine.SceneManagement
{
    internal static class SceneManagementNamespace { }
}
