// Each value names the language term "Track Difficulty <value>", as TrackConfig.TrackDifficulty does.
enum EventDifficulty
{
    Easy,
    Medium,
    Hard
}
