/*
 * Treats only the scenes named "levelTier1" and "levelHarbour" as level scenes.
 */
using UnityEngine.SceneManagement;

public class Utility 
{
    public static bool IsLevelScene()
    {
        return IsLevelScene(SceneManager.GetActiveScene().name);
    }

    public static bool IsLevelScene(string levelName)
    {
        return levelName == "levelTier1" || levelName == "levelHarbour";
    }
}
