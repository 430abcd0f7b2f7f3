/// <summary>
/// Marker interface with no members to implement.
/// </summary>
interface ISteerableVehicle
{
}
