using UnityEngine;

// A slot on a track's starting grid: vehicles are placed on the slots in order of Position.
class VehicleSpawnPoint : MonoBehaviour
{
    [SerializeField]
    private int _position;

    public int Position => _position;
}
