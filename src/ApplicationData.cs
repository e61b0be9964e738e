/// <summary>
/// Facts about this application that the servers are told.
/// </summary>
public static class ApplicationData
{
    public const string Name = "AssessmentApp";
}
