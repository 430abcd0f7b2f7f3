/// <summary>
/// The two directions a race can run in.
/// </summary>
enum RaceDirection
{
    Forwards,
    Backwards
}
