/// <summary>
/// Which kind of event a config describes: a race or a time trial.
/// </summary>
enum EventType
{
    Race,
    TimeTrial
}
