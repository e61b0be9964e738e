using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps run-speed requests by token; the frame rate is raised to 60 while any Realtime request is
/// held, and left at the platform default (-1) otherwise.
/// </summary>
public class FramerateManager
{
    public enum ApplicationRunSpeed
    {
        Normal,
        Realtime
    }

    public static readonly FramerateManager instance = new FramerateManager();

    private const int RealtimeFrameRate = 60;
    private const int NormalFrameRate = -1;

    private readonly Dictionary<int, ApplicationRunSpeed> requests = new Dictionary<int, ApplicationRunSpeed>();
    private int nextToken;

    public int RequestRunSpeed(ApplicationRunSpeed runSpeed)
    {
        int token = nextToken++;
        requests[token] = runSpeed;
        Apply();
        return token;
    }

    public void ReleaseRunSpeed(int token)
    {
        requests.Remove(token);
        Apply();
    }

    public void ReleaseAllRunSpeedRequests()
    {
        requests.Clear();
        Apply();
    }

    private void Apply()
    {
        Application.targetFrameRate = requests.ContainsValue(ApplicationRunSpeed.Realtime) ? RealtimeFrameRate : NormalFrameRate;
    }
}
