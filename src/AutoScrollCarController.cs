/*
 * Each physics step, reads a 2D move input and turns its vertical axis into a speed value kept
 * between minSpeed and maxSpeed, and its horizontal axis into sideways acceleration on the
 * Rigidbody, with any sideways velocity damped. FixedUpdate runs the steps in a fixed order: score
 * particles, two sphere-cast grounding checks, speed delta, extra gravity while airborne, input
 * read, then speed, lateral force, model tilt, wheels, ground effects and engine pitch, so later
 * steps read the grounding and input fields set earlier in the same step. The speed value is not
 * applied to the Rigidbody here; it drives wheel spin, engine pitch, lateral strength and the
 * public getters. Car-to-car hits compare an effort score from each side to size a decaying offset
 * and raise OnCarCollision, which landings also raise.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class AutoScrollCarController : MonoBehaviour
{
    [Header("Speed Settings")]
    [SerializeField] private float minSpeed = 10f;
    [SerializeField] private float maxSpeed = 40f;
    /// <summary>
    /// Awake overwrites this with minSpeed, so the inspector value has no effect once the game
    /// starts.
    /// </summary>
    [SerializeField] private float currentSpeed = 10f;
    
    [Header("Acceleration/Deceleration")]
    [SerializeField] private float accelerationRate = 5f;
    [SerializeField] private float decelerationRate = 3f;
    /// <summary>
    /// Rate at which speed falls back toward minSpeed while the vertical input sits inside the ±0.1
    /// dead zone.
    /// </summary>
    [SerializeField] private float passiveDecayRate = 1f;
    
    [Header("Lateral Movement")]
    [SerializeField] private float lateralSpeed = 15f;
    [SerializeField] private float lateralDamping = 5f;
    [SerializeField] private float maxLateralOffset = 5f;
    /// <summary>
    /// Fraction of lateralSpeed available at minSpeed; it rises linearly to the full lateralSpeed
    /// at maxSpeed.
    /// </summary>
    [SerializeField] private float minSpeedLateralMultiplier = 0.5f;
    
    [Header("Car References")]
    [SerializeField] private Rigidbody carRigidbody;
    [SerializeField] private Transform carTransform;
    [SerializeField] private Transform carModelTransform;
    
    [Header("Model Rotation")]
    [SerializeField] private float maxBankAngle = 25f;
    [SerializeField] private float maxYawAngle = 15f;
    [SerializeField] private float bankSmoothSpeed = 5f;
    
    [Header("Wheel System")]
    [SerializeField] private Transform[] wheelTransforms;
    [SerializeField] private float wheelRadius = 0.3f;
    [SerializeField] private float maxSteerAngle = 30f;
    [SerializeField] private float groundCheckDistance = 2f;
    [SerializeField] private float wheelYOffset = 0.1f;
    /// <summary>
    /// Local wheel height used, together with wheelYOffset, when a wheel's ground ray misses.
    /// </summary>
    [SerializeField] private float wheelYOffsetOffGround = 0.1f;
    /// <summary>
    /// groundLayer decides grounding, slope alignment and wheel placement; realGroundLayer only
    /// decides whether ground particles and trails run and where they snap. The value -1 sets every
    /// bit, so both start out matching all layers.
    /// </summary>
    [SerializeField] private LayerMask groundLayer = -1;
    [SerializeField] private LayerMask realGroundLayer = -1;
    
    [Header("Visual Effects")]
    [SerializeField] private ParticleSystem[] groundParticles;
    [SerializeField] private TrailRenderer[] groundTrails;
    [SerializeField] private GameObject collisionParticlePrefab;
    [SerializeField] private ParticleSystem collisionWithGroundParticle;
    [SerializeField] private ParticleSystem viewsDownParticle;
    [SerializeField] private ParticleSystem viewsUpParticle;
    /// <summary>
    /// Its Score is read every fixed step with no null check, so this reference must be assigned.
    /// </summary>
    [SerializeField] private PointComparer pointsCalc;
    
    [Header("Collision & Bouncing")]
    [SerializeField] private float bounceForce = 5f;
    [SerializeField] private float initiatorBounceMultiplier = 0.4f;
    [SerializeField] private float bounceDecaySpeed = 5f;
    [SerializeField] private float collisionSimilarityThreshold = 0.1f;
    [SerializeField] private float similarityReductionFactor = 0.5f;
    
    [Header("Air Physics & Landing Juice")]
    [SerializeField] private float extraGravity = 20f;
    [SerializeField] private float groundCheckRadius = 0.5f;
    [SerializeField] private float groundCheckOffset = 0.5f;
    [SerializeField] private float groundCheckZOffset = 1.2f;
    [SerializeField] private float alignmentSmoothSpeed = 10f;
    [SerializeField] private float landingSquashIntensity = 0.05f;
    [SerializeField] private float maxSquash = 0.3f;
    [SerializeField] private float squashSmoothSpeed = 10f;

    [Header("Camera Control")]
    [SerializeField] private bool useCameraRelativeControls = true;
    [SerializeField] private Transform camTransform;
    
    [Header("Multiplayer")]
    [SerializeField] private int playerIndex = 0;
    /// <summary>
    /// While the stored value is negative, UpdateUpDownParticles only records the score and
    /// returns, so the first step never starts a particle effect.
    /// </summary>
    private float lastScore = -100f;
    
    [Header("Input System")]
    [SerializeField] private InputAction moveInput;
    
    [Header("Sounds")]
    [SerializeField] private AudioClip carIdleAudioClip;
    [SerializeField] private AudioClip[] hitSounds;
    [SerializeField] private float minPitch = 0.8f;
    [SerializeField] private float maxPitch = 1.5f;
    [SerializeField] private float hitSoundCooldown = 0.2f;

    // Private state variables
    private AudioSource engineAudioSource;
    private float scoreDelta;
    /// <summary>
    /// Counts down every frame in Update and is reset to hitSoundCooldown when a hit sound plays; a
    /// sound can play only once it has reached zero or below.
    /// </summary>
    private float hitSoundCooldownTimer = 0f;
    private Vector2 currentInput = Vector2.zero;
    private Vector3 lateralVelocity = Vector3.zero;
    private Vector3 startPosition;
    private float currentBankAngle = 0f;
    private float currentYawAngle = 0f;
    private Vector3 targetScale = Vector3.one;
    /// <summary>
    /// Sum of push vectors from car collisions, pulled back toward zero every fixed step; this
    /// class only exposes it through GetCollisionOffset.
    /// </summary>
    private Vector3 collisionOffset = Vector3.zero;
    private RaceManager raceManager;
    private float wheelRotationAngle = 0f;
    private float previousSpeed = 0f;
    /// <summary>
    /// Change of currentSpeed per second, measured against the previous fixed step.
    /// </summary>
    private float currentSpeedDelta = 0f;
    private bool isGrounded = false;
    private bool isGroundedToRealGround = false;
    /// <summary>
    /// Written only while airborne, so when landing is detected it still holds the fall speed from
    /// the last airborne step.
    /// </summary>
    private float lastVerticalVelocity = 0f;
    private Vector3 frontHitPoint = Vector3.zero;
    private Vector3 backHitPoint = Vector3.zero;
    private Vector3 frontNormal;
    private Vector3 backNormal;
    private Vector3 groundNormal = Vector3.up;
    private bool isFrontGrounded = false;
    private bool isBackGrounded = false;
    private Quaternion currentAlignmentRotation = Quaternion.identity;

    /// <summary>
    /// When set, input is read as zero, so speed decays passively toward minSpeed and no steering
    /// force is applied.
    /// </summary>
    public bool InputDisabled = false;
    /// <summary>
    /// Raised with the bump strength on car collisions and with the absolute fall speed on landing.
    /// </summary>
    public event Action<float> OnCarCollision;
    public Transform CameraFocusTransform;

    private void Awake()
    {
        if (camTransform == null && Camera.main != null)
        {
            camTransform = Camera.main.transform;
        }
        startPosition = carTransform.position;
        // Awake runs before OnEnable on the same component, so the action built here exists when
        // OnEnable enables it.
        SetupPlayerInput();
        currentSpeed = minSpeed;
        if (carModelTransform != null)
        {
            currentAlignmentRotation = carModelTransform.rotation;
        }
        SetupEngineSound();
    }

    private void UpdateUpDownParticles()
    {
        // The first call only records a baseline score, so no delta is computed against the
        // sentinel.
        if (lastScore < 0f)
        {
            lastScore = pointsCalc.Score;
            return;
        }
        scoreDelta = pointsCalc.Score - lastScore;
        lastScore = pointsCalc.Score;
        float epsilon = 0.000001f;
        // A score change this small counts as none, and both effects stop.
        if (Mathf.Abs(scoreDelta) < epsilon)
        {
            if (viewsUpParticle.isPlaying) viewsUpParticle.Stop();
            if (viewsDownParticle.isPlaying) viewsDownParticle.Stop();
            return;
        }
        // Player 0 shows the up effect when the score falls and player 1 when it rises; for
        // example a delta of -2 plays viewsUp for player 0 but viewsDown for player 1. Any other
        // player index always gets viewsDown on a nonzero change.
        if ((playerIndex == 0 && scoreDelta < 0f) || (playerIndex == 1 && scoreDelta > 0f))
        {
            if (!viewsUpParticle.isPlaying) viewsUpParticle.Play();
            if (viewsDownParticle.isPlaying) viewsDownParticle.Stop();
        }
        else
        {
            if (!viewsDownParticle.isPlaying) viewsDownParticle.Play();
            if (viewsUpParticle.isPlaying) viewsUpParticle.Stop();
        }
    }

    private void SetupEngineSound()
    {
        if (carIdleAudioClip == null) return;

        // The source is fully 3D with a looping idle clip; only its pitch changes later, in
        // UpdateEngineSound.
        engineAudioSource = gameObject.AddComponent<AudioSource>();
        engineAudioSource.clip = carIdleAudioClip;
        engineAudioSource.loop = true;
        engineAudioSource.playOnAwake = false;
        engineAudioSource.spatialBlend = 1f;
        engineAudioSource.minDistance = 5f;
        engineAudioSource.maxDistance = 50f;
        engineAudioSource.volume = 0.5f;
        engineAudioSource.Play();
    }

    private void SetupPlayerInput()
    {
        // Default bindings are built only when no action, or an action without bindings, was
        // assigned; they depend on playerIndex as it stands at Awake.
        if (moveInput == null || moveInput.bindings.Count == 0)
        {
            moveInput = new InputAction("Move", expectedControlType: "Vector2");

            if (playerIndex == 0)
            {
                moveInput.AddCompositeBinding("2DVector")
                    .With("Up", "<Keyboard>/w")
                    .With("Down", "<Keyboard>/s")
                    .With("Left", "<Keyboard>/a")
                    .With("Right", "<Keyboard>/d");

                moveInput.AddCompositeBinding("2DVector")
                    .With("Up", "<Keyboard>/upArrow")
                    .With("Down", "<Keyboard>/downArrow")
                    .With("Left", "<Keyboard>/leftArrow")
                    .With("Right", "<Keyboard>/rightArrow");

                // Player 0 accepts WASD, the arrow keys and a gamepad left stick on the same
                // action; player 1 gets only IJKL, and any other index gets an action with no
                // bindings that reads zero.
                moveInput.AddBinding("<Gamepad>/leftStick");
            }
            else if (playerIndex == 1)
            {
                moveInput.AddCompositeBinding("2DVector")
                    .With("Up", "<Keyboard>/i")
                    .With("Down", "<Keyboard>/k")
                    .With("Left", "<Keyboard>/j")
                    .With("Right", "<Keyboard>/l");
            }
        }
    }

    private void OnEnable()
    {
        moveInput.Enable();
    }

    private void OnDisable()
    {
        moveInput.Disable();
    }

    private void FixedUpdate()
    {
        UpdateUpDownParticles();
        CheckGrounding();
        // Example: speed going from 10 to 10.1 with a fixed step of 0.02 gives a delta of 5 per
        // second; collisions use its magnitude as part of the effort score.
        currentSpeedDelta = (currentSpeed - previousSpeed) / Time.fixedDeltaTime;
        previousSpeed = currentSpeed;

        if (!isGrounded)
        {
            // Acceleration mode ignores mass, so the extra pull is the same for any Rigidbody
            // mass.
            carRigidbody.AddForce(Vector3.down * extraGravity, ForceMode.Acceleration);
            lastVerticalVelocity = carRigidbody.linearVelocity.y;
        }

        if (InputDisabled)
        {
            currentInput = Vector2.zero;
        }
        else
        {
            currentInput = moveInput.ReadValue<Vector2>();
        }

        HandleSpeedControl();
        HandleLateralMovement();
        UpdateCarModelRotation();
        UpdateWheels();
        UpdateVisualEffects();
        UpdateEngineSound();

        // With bounceDecaySpeed 5 and a 0.02 step the factor is 0.1, so each step removes 10% of
        // the remaining offset.
        collisionOffset = Vector3.Lerp(collisionOffset, Vector3.zero, bounceDecaySpeed * Time.fixedDeltaTime);
    }

    private void UpdateEngineSound()
    {
        if (engineAudioSource == null) return;
        float speedPercentage = GetSpeedPercentage();
        // Pitch is linear in speed; at speed 25 with the defaults the percentage is (25-10)/30 =
        // 0.5, giving pitch 1.15.
        engineAudioSource.pitch = Mathf.Lerp(minPitch, maxPitch, speedPercentage);
    }

    /// <summary>
    /// Both cars receive this callback and each runs it, so each computes its own push from its own
    /// view of the two scores.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        AutoScrollCarController other = collision.gameObject.GetComponent<AutoScrollCarController>();
        if (other != null)
        {
            Vector3 pushDir = (transform.position - other.transform.position).normalized;
            // The direction points from the other car to this one and is flattened to the
            // horizontal plane, then renormalized so height differences do not shorten it.
            pushDir.y = 0;
            pushDir = pushDir.normalized;

            // Effort score is steering magnitude plus speed change rate; the car with the higher
            // score counts as the one that hit.
            float myScore = Mathf.Abs(currentInput.x) + Mathf.Abs(currentSpeedDelta);
            float theirScore = Mathf.Abs(other.GetLateralInput()) + Mathf.Abs(other.GetSpeedDelta());

            float initiatorMultiplier = 1f;
            if (myScore > theirScore)
            {
                // The car that hit is pushed less than the car that was hit.
                initiatorMultiplier = initiatorBounceMultiplier;
            }

            float strength = bounceForce * initiatorMultiplier;
            float intensity = 1f + (myScore + theirScore) * 0.5f;
            // Example with defaults: scores 1.0 vs 0.2 give 5 × 0.4 = 2, times intensity 1 + 0.6 =
            // 1.6, so strength 3.2; the other car gets 5 × 1.6 = 8.
            strength *= intensity;

            if (Mathf.Abs(myScore - theirScore) < collisionSimilarityThreshold)
            {
                // Near-equal scores, within the threshold, halve the push with the default factor.
                strength *= similarityReductionFactor;
            }

            collisionOffset += pushDir * strength;
            Debug.Log($"Car {playerIndex} collided with Car {other.playerIndex} with strength {strength} (Score: {myScore:F2} vs {theirScore:F2})");

            OnCarCollision?.Invoke(strength);

            // Only the higher-scoring car plays the sound and spawns the effect, so one hit gives
            // one sound; with equal scores neither side plays.
            if (myScore > theirScore && hitSoundCooldownTimer <= 0 && hitSounds != null && hitSounds.Length > 0)
            {
                hitSoundCooldownTimer = hitSoundCooldown;
                SoundManager.Instance.PlaySound(hitSounds, transform, false, 0.4f, 1f);
                if (collisionParticlePrefab != null)
                {
                    ContactPoint contact = collision.GetContact(0);
                    Instantiate(collisionParticlePrefab, contact.point, Quaternion.LookRotation(contact.normal));
                }
            }
        }
    }

    private void Update()
    {
        if (carModelTransform != null)
        {
            // Eases any landing squash back to unit scale each frame, independent of the physics
            // step.
            carModelTransform.localScale = Vector3.Lerp(carModelTransform.localScale, Vector3.one, squashSmoothSpeed * Time.deltaTime);
        }
        hitSoundCooldownTimer -= Time.deltaTime;
    }

    private void CheckGrounding()
    {
        bool wasGrounded = isGrounded;
        
        Vector3 forward = GetForwardDirection();
        // Probe origins sit groundCheckZOffset ahead of and behind the pivot, raised by
        // groundCheckOffset, along the same forward used for steering.
        Vector3 frontOrigin = transform.position + forward * groundCheckZOffset + Vector3.up * groundCheckOffset;
        Vector3 backOrigin = transform.position - forward * groundCheckZOffset + Vector3.up * groundCheckOffset;

        RaycastHit frontHit;
        // Cast length is groundCheckOffset + 0.2 from a raised origin, so the sphere reaches 0.2
        // plus its radius below the pivot height.
        isFrontGrounded = Physics.SphereCast(frontOrigin, groundCheckRadius, Vector3.down, out frontHit, groundCheckOffset + 0.2f, groundLayer);
        if (isFrontGrounded)
        {
            frontHitPoint = frontHit.point;
            frontNormal = frontHit.normal;
        }

        RaycastHit backHit;
        isBackGrounded = Physics.SphereCast(backOrigin, groundCheckRadius, Vector3.down, out backHit, groundCheckOffset + 0.2f, groundLayer);
        if (isBackGrounded)
        {
            backHitPoint = backHit.point;
            backNormal = backHit.normal;
        }

        // These casts use realGroundLayer and only feed the particle and trail switch, not
        // isGrounded.
        bool frontRealGround = Physics.SphereCast(frontOrigin, groundCheckRadius, Vector3.down, out _, groundCheckOffset + 0.2f, realGroundLayer);
        bool backRealGround = Physics.SphereCast(backOrigin, groundCheckRadius, Vector3.down, out _, groundCheckOffset + 0.2f, realGroundLayer);
        isGroundedToRealGround = frontRealGround || backRealGround;

        isGrounded = isFrontGrounded || isBackGrounded;

        if (isGrounded)
        {
            if (isFrontGrounded && isBackGrounded)
            {
                // With both probes touching, the two normals are averaged; a 0° and a 20° slope
                // give roughly a 10° normal.
                groundNormal = (frontNormal + backNormal).normalized;
            }
            else if (isFrontGrounded)
            {
                groundNormal = frontNormal;
            }
            else
            {
                groundNormal = backNormal;
            }
        }
        else
        {
            // In the air the normal eases back toward world up instead of snapping, so lateral
            // force and model alignment change smoothly.
            groundNormal = Vector3.Slerp(groundNormal, Vector3.up, 5f * Time.fixedDeltaTime);
        }

        // Landing is detected only on the step where grounding goes from false to true.
        if (isGrounded && !wasGrounded)
        {
            OnLanding();
        }
    }

    private void OnLanding()
    {
        // Example: a fall speed of 4 gives 0.2, so scale becomes (1.2, 0.8, 1.2); a fall speed of
        // 10 would give 0.5 but is capped at maxSquash 0.3.
        float impact = Mathf.Abs(lastVerticalVelocity) * landingSquashIntensity;
        impact = Mathf.Min(impact, maxSquash);

        if (carModelTransform != null)
        {
            carModelTransform.localScale = new Vector3(1f + impact, 1f - impact, 1f + impact);
        }

        OnCarCollision?.Invoke(Mathf.Abs(lastVerticalVelocity));

        if (collisionWithGroundParticle != null)
        {
            collisionWithGroundParticle.Play();
        }
    }

    private void HandleSpeedControl()
    {
        if (currentInput.y > 0.1f)
        {
            // Rate scales with stick deflection; full input at rate 5 and a 0.02 step adds 0.1 per
            // step, so 10 to 40 takes 6 seconds.
            currentSpeed = Mathf.MoveTowards(currentSpeed, maxSpeed, accelerationRate * currentInput.y * Time.fixedDeltaTime);
        }
        else if (currentInput.y < -0.1f)
        {
            currentSpeed = Mathf.MoveTowards(currentSpeed, minSpeed, decelerationRate * Mathf.Abs(currentInput.y) * Time.fixedDeltaTime);
        }
        else
        {
            currentSpeed = Mathf.MoveTowards(currentSpeed, minSpeed, passiveDecayRate * Time.fixedDeltaTime);
        }

        // MoveTowards cannot pass maxSpeed, and this keeps speed from sitting below minSpeed, so
        // the speed percentage stays between 0 and 1.
        currentSpeed = Mathf.Max(currentSpeed, minSpeed);
    }

    private void HandleLateralMovement()
    {
        Vector3 rightDirection;
        if (useCameraRelativeControls && camTransform != null)
        {
            rightDirection = Vector3.ProjectOnPlane(camTransform.right, Vector3.up).normalized;
        }
        else
        {
            rightDirection = carTransform.right;
        }

        float speedRange = maxSpeed - minSpeed;
        // Example: speed 25 gives 0.5, multiplier 0.75 and a lateral speed of 11.25 with the
        // defaults.
        float speedPercentage = (currentSpeed - minSpeed) / speedRange;
        float lateralMultiplier = Mathf.Lerp(minSpeedLateralMultiplier, 1f, speedPercentage);
        
        float currentLateralSpeed = lateralSpeed * lateralMultiplier;
        float targetLateralAcceleration = currentInput.x;

        if (Mathf.Abs(targetLateralAcceleration) > 0.01f)
        {
            // The push is projected onto the ground plane so it follows slopes rather than
            // pressing into them.
            Vector3 lateralMove = Vector3.ProjectOnPlane(rightDirection, groundNormal).normalized * targetLateralAcceleration * currentLateralSpeed;
            carRigidbody.AddForce(lateralMove, ForceMode.Acceleration);
        }

        Vector3 velocity = carRigidbody.linearVelocity;
        Vector3 forwardComponent = Vector3.Project(velocity, GetForwardDirection());
        // Everything not along the flat forward direction counts as lateral here, vertical
        // velocity included, so the damping below also resists rising and falling.
        lateralVelocity = velocity - forwardComponent;

        Vector3 lateralDampingForce = -lateralVelocity * lateralDamping;
        carRigidbody.AddForce(lateralDampingForce, ForceMode.Acceleration);
    }

    private Vector3 GetForwardDirection()
    {
        // Camera forward is flattened to the horizontal plane; the grounding probes, damping,
        // model alignment and gizmos all use this direction, so switching modes moves all of them
        // together.
        if (useCameraRelativeControls && camTransform != null)
        {
            return Vector3.ProjectOnPlane(camTransform.forward, Vector3.up).normalized;
        }
        return carTransform.forward;
    }

    private void UpdateCarModelRotation()
    {
        if (carModelTransform == null) return;
        
        // Steering right (x = 1) banks the model by -25° and yaws it by +15° with the defaults.
        float targetBank = -currentInput.x * maxBankAngle;
        float targetYaw = currentInput.x * maxYawAngle;

        currentBankAngle = Mathf.Lerp(currentBankAngle, targetBank, bankSmoothSpeed * Time.fixedDeltaTime);
        currentYawAngle = Mathf.Lerp(currentYawAngle, targetYaw, bankSmoothSpeed * Time.fixedDeltaTime);

        Quaternion alignment;
        Vector3 forward = GetForwardDirection();
        
        // With both probes touching, the model points from the back contact to the front contact,
        // so it pitches with the slope between them.
        if (isFrontGrounded && isBackGrounded)
        {
            Vector3 backToFront = (frontHitPoint - backHitPoint).normalized;
            Vector3 up = (frontNormal + backNormal).normalized;
            alignment = Quaternion.LookRotation(backToFront, up);
        }
        else if (isGrounded)
        {
            alignment = Quaternion.LookRotation(Vector3.ProjectOnPlane(forward, groundNormal).normalized, groundNormal);
        }
        else
        {
            alignment = Quaternion.LookRotation(forward, Vector3.up);
        }

        // Alignment is eased rather than set, so switching between the three cases does not jump.
        currentAlignmentRotation = Quaternion.Slerp(currentAlignmentRotation, alignment, alignmentSmoothSpeed * Time.fixedDeltaTime);

        Quaternion yawRotation = Quaternion.Euler(0, currentYawAngle, 0);
        // Bank is applied about the model's own forward axis, inside the alignment and yaw, so the
        // model tilts around the direction it points.
        Quaternion bankRotation = Quaternion.AngleAxis(currentBankAngle, Vector3.forward);
        
        // Order matters: alignment first, then yaw about the aligned up axis, then bank about the
        // yawed forward axis.
        carModelTransform.rotation = currentAlignmentRotation * yawRotation * bankRotation;
    }

    private void UpdateVisualEffects()
    {
        foreach (var particle in groundParticles)
        {
            if (particle == null) continue;
            var emission = particle.emission;
            // Effects follow realGroundLayer contact only, so surfaces in groundLayer alone keep
            // them off.
            emission.enabled = isGroundedToRealGround;
            if (isGroundedToRealGround)
            {
                SnapVisualEffectToGround(particle.transform);
            }
        }

        foreach (var trail in groundTrails)
        {
            if (trail == null) continue;
            trail.emitting = isGroundedToRealGround;
            if (isGroundedToRealGround)
            {
                SnapVisualEffectToGround(trail.transform);
            }
        }
    }

    private void SnapVisualEffectToGround(Transform target)
    {
        float raycastHeight = 1.5f;
        // The ray starts 1.5 above the effect and runs 3 units, so it finds ground up to 1.5 below
        // it; on a miss the position is left unchanged.
        if (Physics.Raycast(target.position + Vector3.up * raycastHeight, Vector3.down, out RaycastHit hit, 3f, realGroundLayer))
        {
            // The effect sits 0.02 above the surface along its normal so it does not sink into it.
            target.position = hit.point + hit.normal * 0.02f;
        }
    }

    private void UpdateWheels()
    {
        if (wheelTransforms == null || wheelTransforms.Length == 0) return;

        float distanceTraveled = currentSpeed * Time.fixedDeltaTime;
        float circumference = 2f * Mathf.PI * wheelRadius;
        // Example: speed 10 and a 0.02 step cover 0.2 units; circumference 2π × 0.3 ≈ 1.885, so
        // the wheels turn about 38.2° per step.
        float rotationAngle = (distanceTraveled / circumference) * 360f;
        wheelRotationAngle += rotationAngle;

        float steerAngle = currentInput.x * maxSteerAngle;

        for (int i = 0; i < wheelTransforms.Length; i++)
        {
            if (wheelTransforms[i] == null) continue;

            Transform wheel = wheelTransforms[i];
            Vector3 localPos = wheel.localPosition;

            RaycastHit hit;
            // The ray starts at local height 2 in the parent's space above the wheel's own x and z
            // and runs groundCheckDistance × 2, which is 4 with the defaults.
            if (Physics.Raycast(wheel.parent.TransformPoint(new Vector3(localPos.x, 2f, localPos.z)), Vector3.down, out hit, groundCheckDistance * 2f, groundLayer))
            {
                Vector3 localHitPoint = wheel.parent.InverseTransformPoint(hit.point);
                wheel.localPosition = new Vector3(localPos.x, localHitPoint.y + wheelYOffset, localPos.z);
            }
            else
            {
                wheel.localPosition = new Vector3(localPos.x, wheelYOffsetOffGround + wheelYOffset, localPos.z);
            }

            Quaternion targetRotation;
            // The first two array entries steer; array order decides which wheels are the front
            // ones.
            if (i < 2)
            {
                Quaternion steerRotation = Quaternion.Euler(0, steerAngle, 0);
                Quaternion wheelRotationToApply = Quaternion.Euler(wheelRotationAngle, 0, 0);
                // Spin is applied about the axle first, then the spun wheel is turned by the steer
                // angle.
                targetRotation = steerRotation * wheelRotationToApply;
            }
            else
            {
                targetRotation = Quaternion.Euler(wheelRotationAngle, 0, 0);
            }

            wheel.localRotation = targetRotation;
        }
    }

    private void OnDrawGizmos()
    {
        // Draws only in play mode, when grounding state exists.
        if (!Application.isPlaying) return;

        Gizmos.color = Color.blue;
        Gizmos.DrawRay(transform.position, GetForwardDirection() * 3f);

        Gizmos.color = Color.red;
        Gizmos.DrawRay(transform.position, lateralVelocity);

        Gizmos.color = Color.green;
        Vector3 speedIndicator = GetForwardDirection() * (currentSpeed / maxSpeed) * 5f;
        Gizmos.DrawRay(transform.position + Vector3.up, speedIndicator);

        Vector3 forward = GetForwardDirection();
        // These origins repeat the ones in CheckGrounding and must match them for the spheres to
        // show the real probes.
        Vector3 frontOrigin = transform.position + forward * groundCheckZOffset + Vector3.up * groundCheckOffset;
        Vector3 backOrigin = transform.position - forward * groundCheckZOffset + Vector3.up * groundCheckOffset;

        Gizmos.color = isFrontGrounded ? Color.green : Color.red;
        Gizmos.DrawWireSphere(frontOrigin, groundCheckRadius);
        
        Gizmos.color = isBackGrounded ? Color.green : Color.red;
        Gizmos.DrawWireSphere(backOrigin, groundCheckRadius);

        if (isFrontGrounded && isBackGrounded)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(frontHitPoint, backHitPoint);
        }
    }

    public float GetCurrentSpeed() => currentSpeed;
    /// <summary>
    /// Returns 0 at minSpeed and 1 at maxSpeed; engine pitch reads it each step.
    /// </summary>
    public float GetSpeedPercentage() => (currentSpeed - minSpeed) / (maxSpeed - minSpeed);
    public float GetLateralInput() => currentInput.x;
    public float GetSpeedDelta() => currentSpeedDelta;
    public Vector3 GetCollisionOffset() => collisionOffset;

    public void SetRaceManager(RaceManager manager)
    {
        raceManager = manager;
    }

    /// <summary>
    /// Changes the particle direction rule at once, but input bindings built in Awake are not
    /// rebuilt.
    /// </summary>
    public void SetPlayerIndex(int index)
    {
        playerIndex = index;
    }
}
