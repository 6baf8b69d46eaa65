// Stand-in for Stan's Assets' native plugins (Android Native / iOS Native): the result types and the Twitter
// manager that TwitterManager's plugin callbacks name. This build shares through an Android intent instead, so no
// plugin login is ever made: the manager is never authorised.
public class ISN_Result
{
    public ISN_Result(bool isSucceeded) { IsSucceeded = isSucceeded; }

    public bool IsSucceeded { get; private set; }
}

public class TWResult : ISN_Result
{
    public TWResult(bool isSucceeded) : base(isSucceeded) { }
}

/// <summary>One shared instance of T, made on first use.</summary>
public class SA_Singleton<T> where T : new()
{
    static T s_instance;

    public static T instance
    {
        get
        {
            if (s_instance == null) { s_instance = new T(); }
            return s_instance;
        }
    }
}

public class AndroidTwitterManager
{
    public bool IsAuthed { get { return false; } }
}
