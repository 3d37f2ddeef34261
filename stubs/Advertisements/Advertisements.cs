// Stand-in for Unity Ads (UnityEngine.Advertisements): the game only imports the namespace, so only the class
// that gives it a name is here.
namespace UnityEngine.Advertisements
{
    public static class Advertisement { }
}
