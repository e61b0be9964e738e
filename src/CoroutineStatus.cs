using System.Collections;

/// <summary>Wraps a coroutine so callers can tell when it, with everything it yields to, has finished.</summary>
public class CoroutineStatus
{
    private readonly IEnumerator routine;

    public bool IsComplete { get; private set; }

    public CoroutineStatus(IEnumerator routine)
    {
        this.routine = routine;
    }

    public IEnumerator RunCoroutine()
    {
        yield return routine;
        IsComplete = true;
    }
}
