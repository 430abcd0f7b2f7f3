// Something in the garage that a tap picks (GarageInteractionHandler raycasts the "Pickable" layer for it).
public interface IPickable {
    void OnPicked();
}
