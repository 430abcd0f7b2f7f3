// The goals follow RaceEventConfig's goal times in order: goal i + 1 is beaten within time i.
enum TimeTrialGoal
{
    None = 0,
    Bronze,
    Silver,
    Gold,
    Free = None // a run with no goal and no ghost
}
