using UnityEngine;

public class Ball : MonoBehaviour
{
    /// <summary>
    /// Time before which this ball takes part in no merge. Each merge sets it slightly ahead of
    /// Time.time, and a collision merges only when both balls are past their own value.
    /// </summary>
    [HideInInspector] public float mergeAfter;
    public bool merged;
    [HideInInspector] public bool canCollide = true;

    public float minVelocity = 2f;
    public float baseMass = 1f;

    /// <summary>
    /// Velocity after this physics step's damping. A merge gives the surviving ball the faster of
    /// the two stored values, and RestoreVelocity puts it back.
    /// </summary>
    private Vector3 lastVelocity;
    private Vector3 vel;
    /// <summary>
    /// Count of balls combined into this one. A merge adds the other ball's count, and at 2 or more
    /// the ball bursts instead of growing.
    /// </summary>
    private int size = 1;
    /// <summary>
    /// Scale recorded in Start or by UpdateInitialScale. Merge growth is computed from this value,
    /// not from the current grown scale.
    /// </summary>
    private float initialScale;

    [HideInInspector] public Material sharedMaterial;
    Color startColor;
    bool wasStatic;

    [HideInInspector] public bool stoned, shouldStone, canCollectGem;
    bool special;
    /// <summary>
    /// Reads the shared material captured in Start, so it must not be used before Start has run.
    /// </summary>
    public Color color => sharedMaterial.GetColor("_Color");
    public Vector3 defaultPosition;
    int colorRotateTween = -1;
    int pulseTweenId = -1;

    private void Start()
    {
        initialScale = transform.localScale.x;
        // Mass grows linearly with the x scale; for example, baseMass 1 and scale 0.8 give mass
        // 0.8.
        GetComponent<Rigidbody>().mass = baseMass * transform.localScale.x;
        sharedMaterial = GetComponentInChildren<Renderer>().sharedMaterial;
        // Reading through .material gives this renderer its own material instance, so colour
        // writes stay on this ball. The sharedMaterial kept above is what OnCollisionEnter
        // compares to decide whether two balls share a colour group.
        startColor = GetComponentInChildren<Renderer>().material.GetColor("_OutlineColor");

        wasStatic = GetComponent<Rigidbody>().velocity.magnitude < 0.01f;
    }

    public void UpdateInitialScale()
    {
        initialScale = transform.localScale.x;
    }

    public void UpdateMass()
    {
        GetComponent<Rigidbody>().mass = baseMass * transform.localScale.x;
    }

    public float previousSize = 1f;

    public void RandomizeViewRotation()
    {
        GetComponentInChildren<Renderer>().transform.rotation = Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
    }

    /// <summary>
    /// Fades colour and rim colour toward randomly chosen pool entries over 0.1 seconds, then calls
    /// itself on completion, so the colours keep cycling until OnDestroy cancels the tween. The
    /// pool must be non-empty for Random.Range to yield a valid index.
    /// </summary>
    void RotateColors(Material[] materialPool)
    {
        Color from = GetComponentInChildren<Renderer>().material.GetColor("_Color");
        Color to = materialPool[Random.Range(0, materialPool.Length)].GetColor("_Color");

        Color rimFrom = GetComponentInChildren<Renderer>().material.GetColor("_RimColor");
        Color rimTo = materialPool[Random.Range(0, materialPool.Length)].GetColor("_RimColor");

        colorRotateTween = LeanTween.value(0f, 1f, 0.1f).setOnUpdate((float value) =>
        {
            if (gameObject != null)
            {
                GetComponentInChildren<Renderer>().material.SetColor("_Color", Color.Lerp(from, to, value));
                GetComponentInChildren<Renderer>().material.SetColor("_RimColor", Color.Lerp(rimFrom, rimTo, value));
            }
        }).setOnComplete(() =>
        {
            if (gameObject != null)
                RotateColors(materialPool);
        }).uniqueId;
    }

    public void MakeItSpecial(Material[] materialPool)
    {
        // A non-special ball may merge with a special one even when their shared materials differ,
        // by the material check in OnCollisionEnter.
        special = true;

        RotateColors(materialPool);
    }

    private void FixedUpdate()
    {
        Vector3 vel = GetComponent<Rigidbody>().velocity;
        // Speed loss is proportional to speed, at 1.3 per second above speed 1 and 0.3 below it.
        // For example, speed 4 with deltaTime 0.02 becomes 4 - 4 × 0.02 × 1.3 = 3.896. Stoned or
        // stone-bound balls use 70% of that rate and coast longer.
        float damping = vel.magnitude >= 1f ? 1.3f : 0.3f;
        if (stoned || shouldStone)
            damping *= 0.7f;
        // The clamp at zero keeps a large step from reversing the ball's direction.
        float magnitude = Mathf.Max(0, vel.magnitude - (vel.magnitude * Time.deltaTime * damping));
        GetComponent<Rigidbody>().velocity = vel.normalized * magnitude;
        lastVelocity = GetComponent<Rigidbody>().velocity;

        if (!GetComponent<Rigidbody>().isKinematic)
        {
            Vector3 position = transform.position;
            // Half the y scale is the highest the ball may sit, and any position above it is
            // pulled down. This keeps non-kinematic balls from rising off the plane.
            position.y = transform.localScale.y * 0.5f;
            if (transform.position.y > position.y)
            {
                transform.position = position;
            }
        }
    }

    private void Update()
    {
        // A stone-bound ball is removed once it slows under 2 units per second. Below that speed,
        // every ball also loses gem collection and its trail.
        if (shouldStone)
        {
            if (GetComponent<Rigidbody>().velocity.magnitude < 2f)
                BallController.Instance.RemoveBall(this, false);
        }

        if (GetComponent<Rigidbody>().velocity.magnitude < 2f)
        {
            canCollectGem = false;
            Destroy(GetComponent<TrailRenderer>());
        }
    }

    void StartPulsing()
    {
        pulseTweenId = LeanTween.value(0, 0.4f, 0.1f).setLoopPingPong().setOnUpdate((float value) =>
        {
            GetComponentInChildren<Renderer>().material.SetColor("_RimColor", Color.Lerp(startColor, Color.black, value));
        }).uniqueId;
    }

    public void CancelPulsing()
    {
        LeanTween.cancel(pulseTweenId);
        pulseTweenId = -1;
    }

    private void OnDestroy()
    {
        CancelPulsing();
        LeanTween.cancel(colorRotateTween);
    }

    public void RestoreVelocity()
    {
        GetComponent<Rigidbody>().velocity = lastVelocity;
    }

    public bool IsMovingFast()
    {
        return GetComponent<Rigidbody>().velocity.magnitude > minVelocity;
    }

    private void OnCollisionEnter(Collision collision)
    {
        gameObject.layer = LayerMask.NameToLayer("Ball");

        if (collision.collider.GetComponent<Ball>() == null)
            return;

        if (!collision.collider.GetComponent<Ball>().canCollide)
            return;
        // Only a ball whose count is still below 2 can absorb another.
        if (size >= 2)
            return;
        if (!BallController.CanMerge)
            return;

        // A stone-bound ball that hits a ball not yet stoned reports that ball as failed and
        // removes itself. It then clears the flag so the report is made once.
        if (shouldStone && !collision.collider.GetComponent<Ball>().stoned)
        {
            BallController.Instance.FailedBall(collision.collider.GetComponent<Ball>());
            BallController.Instance.RemoveBall(this, false);
            shouldStone = false;
        }

        if (collision.relativeVelocity.magnitude > minVelocity)
        {
            // The other ball may be at most 0.05 larger than this one, so the larger or equal ball
            // is the survivor.
            if (collision.collider.transform.localScale.x < transform.localScale.x + 0.05f)
            {
                if (sharedMaterial == collision.collider.GetComponent<Ball>().sharedMaterial || (!special && collision.collider.GetComponent<Ball>().special))
                {
                    // A kinematic partner is normally already being absorbed, since absorption
                    // makes it kinematic and disables its collider. This check keeps a second
                    // merge from consuming the same ball.
                    if (!collision.collider.GetComponent<Rigidbody>().isKinematic && Time.time > collision.collider.GetComponent<Ball>().mergeAfter && Time.time > mergeAfter)
                    {
                        UpdateMass();
                        collision.collider.GetComponent<Ball>().UpdateMass();
                        collision.collider.GetComponent<Rigidbody>().isKinematic = true;
                        collision.collider.enabled = false;
                        GetComponent<Rigidbody>().velocity = lastVelocity.magnitude > collision.collider.GetComponent<Ball>().lastVelocity.magnitude ? lastVelocity : collision.collider.GetComponent<Ball>().lastVelocity;
                        size += collision.collider.GetComponent<Ball>().size;
                        // Target scale grows as count to the power 0.65 times 0.8. For example,
                        // initialScale 1 with size 2 gives 1 × 1.569 × 0.8 ≈ 1.255.
                        float scale = initialScale * Mathf.Pow(size, 0.65f) * 0.8f;
                        // Cancels any running scale tween so the new one starts from the current
                        // scale.
                        LeanTween.cancel(gameObject);

                        if (size >= 2)
                        {
                            try
                            {
                                // A bursting ball is no longer merged into others, which would
                                // destroy it before its flash removes it.
                                canCollide = false;
                                LeanTween.cancel(gameObject);
                                BallController.Instance.OnPreExplode(this);
                                CancelPulsing();
                                Color from = GetComponentInChildren<Renderer>().material.GetColor("_Color");
                                // Captured before the tween so the completion callback can still
                                // report whether the absorbed ball was special after that ball is
                                // destroyed.
                                bool special = collision.collider.GetComponent<Ball>().special;
                                // Colour reaches white at the midpoint of the 0.3-second tween,
                                // because value / 0.5 is clamped at 1, and holds until removal at
                                // completion.
                                LeanTween.value(0, 1, 0.3f).setOnUpdate((float value) =>
                                 {
                                     try
                                     {
                                         if (gameObject != null)
                                             GetComponentInChildren<Renderer>().material.SetColor("_Color", Color.Lerp(from, Color.white, Mathf.Clamp01(value / 0.5f)));
                                     }
                                     catch (System.Exception ex)
                                     {
                                         Debug.Log("Accessing lean destroyed game object");
                                     }
                                 })
                                .setOnComplete(() =>
                                {
                                    BallController.Instance.RemoveBall(this, special);
                                });
                                // The absorbed ball goes at once, while this ball lives until its
                                // flash completes.
                                Destroy(collision.collider.gameObject);
                            }
                            catch (System.Exception ex)
                            {
                                Debug.Log("Accessing destroyed game object");
                            }
                        }
                        else
                        {
                            BallController.Instance.OnMerge(this);
                            // Overshoots to 110% of the target for 0.1 seconds, sets mass to match
                            // the new scale, then settles at the target.
                            LeanTween.scale(gameObject, new Vector3(scale, scale, scale) * 1.1f, 0.1f).setOnComplete(() =>
                            {
                                GetComponent<Rigidbody>().mass = baseMass * scale;
                                LeanTween.scale(gameObject, new Vector3(scale, scale, scale), 0.1f);
                                if (size == 4)
                                {
                                    StartPulsing();
                                }
                            });

                            // The absorbed ball slides into the survivor's centre over 0.05
                            // seconds and is destroyed afterwards. The null checks stop updates
                            // once either object is gone.
                            GameObject absorbedObject = collision.collider.gameObject;
                            Vector3 from = collision.collider.transform.position;
                            LeanTween.value(0, 1, 0.05f).setOnUpdate((float value) =>
                            {
                                if (this != null && absorbedObject != null)
                                    absorbedObject.transform.position = Vector3.Lerp(from, transform.position, value);
                            }).setOnComplete(() =>
                            {
                                Destroy(absorbedObject);
                            });
                        }

                        // A 0.01-second delay before this ball can merge again.
                        mergeAfter = Time.time + 0.01f;
                        merged = true;
                        return;
                    }
                }
            }
        }

        // Reached only when no merge happened. Hits between different colour groups above 5 units
        // of relative speed are reported to the controller.
        if (sharedMaterial != collision.collider.GetComponent<Ball>().sharedMaterial)
        {
            if (collision.relativeVelocity.magnitude > 5)
            {
                BallController.Instance.OnCollision();
            }
        }
    }

    /// <summary>
    /// Adds to the running previousSize. At a total of 2 the scale drops to two thirds, and at 3 it
    /// is halved and other balls can no longer merge into this one. For example, starting at 1,
    /// SetSize(1) gives 2 and a scale divided by 1.5.
    /// </summary>
    public void SetSize(float previousSize)
    {
        this.previousSize += previousSize;
        if (this.previousSize == 2)
        {
            transform.localScale = transform.localScale / 1.5f;
        }
        else if (this.previousSize == 3)
        {
            transform.localScale = transform.localScale / 2f;
            canCollide = false;
            Debug.Log("Size 2");
        }
    }
}
