// Stand-in: the scripts only import this namespace.
namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global, FriendsOnly }
}
