using UnityEngine;

/// <summary>
/// Sits on a trigger collider; a ball that may collect gems collects it on touch.
/// </summary>
public class Gem : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        var ball = other.GetComponent<Ball>();
        if (ball != null && ball.canCollectGem)
        {
            BallController.Instance.OnGemCollected(this);
            Destroy(gameObject);
        }
    }
}
