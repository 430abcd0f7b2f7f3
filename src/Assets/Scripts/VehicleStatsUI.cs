/*
 * Rebuilds the stats panel for a vehicle. Rows from the previous call are destroyed, then one
 * clone of the prototype row is made per stat under the prototype's parent.
 */
using System.Collections.Generic;
using UnityEngine;

internal class VehicleStatsUI : MonoBehaviour
{
    [SerializeField]
    private VehicleStatsRow _vehicleStatsRowPrototype;

    private List<VehicleStatsRow> _vehicleStatsRows = new List<VehicleStatsRow>();

    public void Setup(VehicleConfig vehicle)
    {
        foreach ( VehicleStatsRow row in _vehicleStatsRows )
        {
            Destroy(row.gameObject);
        }
        _vehicleStatsRows.Clear();

        foreach ( VehicleConfig.VehicleStatValue stat in vehicle.Stats )
        {
            VehicleStatsRow newRow = Instantiate(_vehicleStatsRowPrototype, _vehicleStatsRowPrototype.transform.parent);
            newRow.gameObject.SetActive(true);
            newRow.Setup(stat);
            _vehicleStatsRows.Add(newRow);
        }

        // The prototype itself is left inactive, so only the clones show.
        _vehicleStatsRowPrototype.gameObject.SetActive(false);
    }
}
