using UnityEngine;

/// <summary>
/// Holds the hurdles of levels 11 to 20, all inactive at the start.
/// </summary>
public class HurdlesParent : MonoBehaviour
{
    public GameObject[] hurdles;

    public void ActiveHurdle(int index, bool active)
    {
        hurdles[index].SetActive(active);
    }
}
