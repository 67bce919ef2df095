using UnityEngine;

/// <summary>
/// "HasDesiredPosition" is a trivial component that stores a world-space position an object
/// would like to move to, with helpers to get rounded grid versions of it and the remaining distance.
/// </summary>
[DisallowMultipleComponent]
public class HasDesiredPosition : MonoBehaviour {
    /// <summary>
    /// (-999, -999, -999) marks "no desired position". A real target at exactly that point is
    /// therefore treated as unset.
    /// </summary>
    public Vector3 desired_position = Vector3.one * -999.0f;
    public bool is_living_target = false;
    float bug_timer = 0.5f;

    #region GETTERS / SETTERS

    /// <summary>
    /// <c>SetDesiredPosition</c> merely sets the member variable.
    /// </summary>
    /// <param name="pos"> A world-space coordinate to move to.</param>
    public void SetDesiredPosition(Vector3 pos) {

        // Passing the marker value puts the component back into the unset state.
        this.desired_position = pos;
    }

    /// <summary>
    /// <c>GetDesiredPosition</c> provides a safe way for scripts to grab the desired
    /// position. If no desired position was set yet, the current position is returned.
    /// </summary>
    /// <returns>Our position in world-space.</returns>
    public Vector3 GetDesiredPosition() {
        // If no desired position was set, signal to the caller that we are where we want to go.
        if (this.desired_position == Vector3.one * -999.0f)
            return this.transform.position;

        return this.desired_position;
    }

    /// <summary>
    /// <c>GetDesiredGridPosition</c> returns a 2D (x, z) version of GetDesiredPosition that is just rounded.
    /// For the full 3 coordinate system use GetDesiredGridPosition3D.
    /// </summary>
    /// <returns> A Vector2Int rounded version of this.GetDesiredPosition().</returns>
    public Vector2Int GetDesiredGridPosition() {
        Vector3 tmp = this.GetDesiredPosition();
        // Mathf.RoundToInt rounds halves to even: 2.5 gives 2 and 3.5 gives 4. Height (y) is
        // dropped.
        return new Vector2Int(Mathf.RoundToInt(tmp.x), Mathf.RoundToInt(tmp.z));
    }
    /// <summary>
    /// <c>GetDesiredGridPosition</c> returns a 2D (x, z) rounded version of a supplied Vector3.
    /// </summary>
    /// <param name="p"> A Vector3 you'd like to obtain a 2D/integer based position version of.</param>
    /// <returns> A Vector2Int rounded version of p.</returns>
    public static Vector2Int GetDesiredGridPosition(Vector3 p) {
        return new Vector2Int(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z));
    }

    /// <summary>
    /// <c>GetDesiredGridPosition3D</c> returns a rounded version of GetDesiredPosition.
    /// </summary>
    /// <returns> A Vector3Int rounded version of this.GetDesiredPosition().</returns>
    public Vector3Int GetDesiredGridPosition3D() {
        Vector3 tmp = this.GetDesiredPosition();
        return new Vector3Int(Mathf.RoundToInt(tmp.x), Mathf.RoundToInt(tmp.y), Mathf.RoundToInt(tmp.z));
    }
    /// <summary>
    /// <c>GetDesiredGridPosition3D</c> returns a rounded version of a supplied Vector3.
    /// </summary>
    /// <returns> A Vector3Int rounded version of p.</returns>
    public static Vector3Int GetDesiredGridPosition3D(Vector3 p) {
        return new Vector3Int(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.z));
    }


    #endregion

    /// <summary>
    /// <c>GetRemainingDistance</c> returns the straight-line distance between the current
    /// position and the desired position.
    /// </summary>
    /// <returns> A float distance value.</returns>
    public float GetRemainingDistance() {
        // This returns 0 while no desired position is set, because the current position stands in
        // for it.
        return Vector3.Distance(this.transform.position, this.GetDesiredPosition());
    }


    #region GAME FLOW METHODS
    void Start() {
    }

    void LateUpdate() {
		bug_timer -= ArborTimeManager.GetDeltaArborTime();
    }


    void OnDrawGizmos() {
    }

    #endregion

}
