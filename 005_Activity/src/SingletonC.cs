/// <summary>
/// Creates one shared T the first time Instance is read, and Reset replaces it with a new T.
/// </summary>
public abstract class SingletonC<T> where T : SingletonC<T>, new()
{
    private static T _instance;
    public static T Instance => _instance ??= new T();

    public static void Reset()
    {
        _instance = new T();
    }
}
