using System;
using UnityEngine;

/// <summary>
/// A table pocket on a trigger collider: a ball that enters it is potted and removed.
/// </summary>
public class Pocket : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        var ball = other.GetComponent<Ball>();
        if (ball == null)
            return;

        // The gray material, or any other that names no colour, counts as None.
        ballType type;
        if (!Enum.TryParse(ball.sharedMaterial.name, out type))
            type = ballType.None;

        BallController.Instance.BallPot(type);
        Destroy(ball.gameObject);
    }
}
