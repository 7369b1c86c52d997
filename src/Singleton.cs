/// <summary>
/// A plain object made on first use and kept for the whole game.
/// </summary>
public class Singleton<T> where T : new()
{
    private static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new T();
            }

            return s_instance;
        }
    }
}
