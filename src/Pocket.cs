using System;
using UnityEngine;

/// <summary>
/// A table pocket on a trigger collider: a ball of the table that enters it is potted and removed.
/// </summary>
public class Pocket : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        // Explosion debris carries its own copy of a material and passes over; the balls of the
        // table carry the controller's colours or its gray. A merged ball bursts and a stoned one
        // is removed where it is.
        var ball = other.GetComponent<Ball>();
        var controller = BallController.Instance;
        if (ball == null || ball.merged || ball.stoned || (Array.IndexOf(controller.materials, ball.sharedMaterial) < 0 && ball.sharedMaterial != controller.grayMaterial))
            return;

        // The gray material, or any other that names no colour, counts as None.
        ballType type;
        if (!Enum.TryParse(ball.sharedMaterial.name, out type))
            type = ballType.None;

        controller.BallPot(type);
        Destroy(ball.gameObject);
    }
}
