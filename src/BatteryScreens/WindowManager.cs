/// <summary>
/// The desktop window of the app. This platform has none, so Instance stays null.
/// </summary>
public class WindowManager
{
    public static WindowManager Instance { get; private set; }

    public bool DesiredFullscreen { get; set; }
}

public interface IUserReport
{
    void SaveIfNecessary();
}

/// <summary>
/// The report of the current user that a report screen is filling, if any.
/// </summary>
public static class UserAdapter
{
    public static IUserReport currentReport;
}
