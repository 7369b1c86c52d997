using UnityEngine;

namespace Data
{
    /// <summary>
    /// A settings asset loaded from Resources under its type's name on first use, then initialized once.
    /// </summary>
    public class CustomScriptableObject<T> : ScriptableObject where T : CustomScriptableObject<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = Resources.Load<T>(typeof(T).Name);
                    s_instance.Initialize();
                }

                return s_instance;
            }
        }

        public virtual void Initialize()
        {
        }
    }
}
