// Stand-in for Stan's Assets common code (SA.Common): the scene singleton base and the result of a native call.
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }
    }
}

namespace SA.Common.Models
{
    public class Result
    {
        public bool IsSucceeded { get; private set; }
        public Result(bool succeeded) { IsSucceeded = succeeded; }
    }
}
