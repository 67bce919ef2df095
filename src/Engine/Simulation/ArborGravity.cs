using UnityEngine;

public class ArborRigidbody : MonoBehaviour {
    public Vector3 velocity;
    public Vector3 angular_velocity;
    public Vector3 gravity = Vector3.zero;

    // True = use gameplay tick. So, if we're in arbor time, this object will respect it. 
    // If false, then it ignores arbor world time, and will always move normally
    public bool arbortime_gameplay_update = true; 

    private Rigidbody rb;
    private Subscription<EventGameplayTick> sub;
    private void Start() {
        rb = GetComponent<Rigidbody>();

        if (rb == null) {
            rb = gameObject.AddComponent<Rigidbody>();
            rb.isKinematic = true;
        }

        if (arbortime_gameplay_update) {
            sub = ArborEventBus.Subscribe<EventGameplayTick>(GameplayTick);
        }
    }

    private void GameplayTick(EventGameplayTick event_data) {
        ProcessPhysicsUpdate();
    }

    private void OnDestroy() {
        if (arbortime_gameplay_update) {
            ArborEventBus.Unsubscribe<EventGameplayTick>(sub);
        }
    }

    private void Update() {
        if (arbortime_gameplay_update) {
            return;
        }
        ProcessPhysicsUpdate();
    }


    private void ProcessPhysicsUpdate() {
        if (!enabled) {
            return;
        }
        velocity += gravity;
        transform.position += velocity;
        transform.Rotate(angular_velocity);
    }
}
