using System.Collections.Generic;
using System.Linq;

/**
* Work out which Vehicles are winning.
*/
class RaceRankings
{
    private List<Vehicle> _vehicles;

    public RaceRankings(IEnumerable<Vehicle> vehicles)
    {
        _vehicles = vehicles.ToList();
    }

    public IList<Vehicle> RankedVehicles
    {
        get { return _vehicles; }
    }

    public void Update()
    {
        _vehicles.Sort(Comparison);
    }

    // returns negative if a is in an earlier position than b
    private int Comparison(Vehicle a, Vehicle b)
    {
        // If they've both finished, order by finish time
        if (a.RaceState.HasFinished && b.RaceState.HasFinished)
        {
            float raceTime = a.RaceState.RaceTime;
            return raceTime.CompareTo(b.RaceState.RaceTime);
        }

        // If a's finished and b hasn't, a wins
        if (a.RaceState.HasFinished)
        {
            return -1;
        }

        // If b's finished and a hasn't, b wins
        if (b.RaceState.HasFinished)
        {
            return 1;
        }

        // Both unfinished - rank by progression
        return b.RaceState.Progression.CompareTo(a.RaceState.Progression);
    }

    public int GetRank(Vehicle vehicle)
    {
        // An extremely inefficient way of doing this, but it has the
        // distinct advantage of being easy to understand and work on, and
        // gives us a centralised way of getting your rank, which is super-
        // important.
        return _vehicles.IndexOf(vehicle) + 1;
    }
}
