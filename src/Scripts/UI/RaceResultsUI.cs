/*
 * Rebuilds the standings on each Setup. It hides the template row and destroys the rows made by
 * the previous call. It then clones the template once per vehicle in the order held by
 * RaceController's RaceRankings, so the rows follow that order.
 */
using System.Collections.Generic;
using UnityEngine;

/**
* Shows the place at which the player came in the race, and the standings.
*/
class RaceResultsUI : MonoBehaviour
{
    [SerializeField] private RaceResultsRow _raceResultsRow;

    private List<GameObject> _raceResultsRows = new List<GameObject>();

    public void Setup()
    {
        _raceResultsRow.gameObject.SetActive(false);

        foreach (GameObject raceResultsRow in _raceResultsRows)
        {
            Destroy(raceResultsRow);
        }

        RaceRankings raceRankings = SingletonBehaviour<RaceController>.Instance.RaceRankings;

        _raceResultsRows.Clear();

        foreach (Vehicle vehicle in raceRankings.RankedVehicles)
        {
            // Each clone is placed under the template's parent, so each one becomes a sibling
            // added after the ones before it.
            RaceResultsRow instance = Instantiate(_raceResultsRow, _raceResultsRow.transform.parent, false);
            _raceResultsRows.Add(instance.gameObject);
            instance.gameObject.SetActive(true);
            instance.Setup(vehicle);
        }
    }
}
