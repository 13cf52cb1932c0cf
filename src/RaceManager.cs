using UnityEngine;

/// <summary>
/// Hands each car of the race its player index and this manager. The scene creates it before the cars,
/// so this Awake runs before theirs and each car builds its key bindings from the index given here.
/// </summary>
public class RaceManager : MonoBehaviour
{
    [SerializeField] private AutoScrollCarController[] cars;

    private void Awake()
    {
        for (int i = 0; i < cars.Length; i++)
        {
            cars[i].SetPlayerIndex(i);
            cars[i].SetRaceManager(this);
        }
    }
}
