using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// <para>
/// "HasData" is one of the most commonly used Arbor classes. It typically functions as a sort of
/// "visual handle" for a given EntityInfo object. EntityInfo objects can exist without HasData
/// components, hanging around and being referenced by a key, but HasData is what puts them on-screen
/// and enables interactivity with the underlying data.
/// </para>
/// <para>
/// The EntityInfo can be thought of as a flat map structure, where keys and values are strings, that
/// holds settable/getable properties about what an Entity actually "is".
/// </para>
/// <para>
/// HasData is a simple component that can be slapped onto any GameObject and provides
/// scripts an easy way to access that object's EntityInfo via a reference contained within this class.
/// </para>
/// </summary>
public class HasData : MonoBehaviour {
    //
    // PRIVATE MEMBERS
    //
    private EntityInfo entity = null;

    /// <summary>
    /// <c>ClearInterrupts</c> removes ALL setter/getter interrupts for this EntityObject. Note that
    /// this is different than <c>UnregisterGetValueInterrupt</c> / <c>UnregisterSetValueInterrupt</c> as invoking
    /// those functions removes a <i>specific</i> interrupt rather than removing all interrupts for a given
    /// EntityObject.
    /// </summary>
    public void ClearInterrupts() {
        entity.ClearInterrupts();
    }

    //
    // ENTITY MEMBERS
    //

    /// <summary>
    /// <c>GetEntity</c> returns the EntityInfo object this HasData class is wrapping.
    /// </summary>
    public EntityInfo GetEntity() {
        return this.entity;
    }

    /// <summary>
    /// <c>SetEntity</c> assigns a specific EntityInfo to this HasData. If a different EntityInfo was
    /// assigned before, that one is destroyed.
    /// </summary>
    /// <param name="_entity"> An EntityInfo that this GameObject's HasData wrapper should reference from now on. </param>
    public void SetEntity(EntityInfo _entity) {
        if (this.entity == _entity) {
            if (this.entity != null)
                this.entity.SetView(this);
            return;
        }

        // alert an EntityInfo that its HasData wrapper has been destroyed if appropriate
        if (this.entity != null)
            this.entity.DestroyEntity();

        // update member variable
        this.entity = _entity;

        // make sure EntityInfo is aware of new view
        if (this.entity != null)
            this.entity.SetView(this);
    }

    /// <summary>
    /// <c>PrettyPrint</c> dumps the data of the entity held by this HasData to Console.
    /// </summary>
    public void PrettyPrint() {
        if (this.entity == null)
            return;
        this.entity.PrettyPrint();
    }

    /// <summary>
    /// <c>Start</c> just calls <c>InitializeIfNecessary</c>.
    /// </summary> 
    private void Start() {
        InitializeIfNecessary();
    }

    /// <summary>
    /// Lazily creates an Entity for this HasData if none has been assigned yet.
    /// </summary>
    public void InitializeIfNecessary() {
        if (this.entity == null)
            this.SetEntity(EntityInfo.Create(null, null));
    }

    /// <summary>
    /// <c>GetData</c> returns the map structure that is this HasData "object". Prefer
    /// <c>GetDatumString</c> / <c>SetDatum</c> over working on the returned map directly.
    /// Returns an empty map if no entity is assigned.
    /// </summary>
    public Dictionary<string, string> GetData() {
        if (this.entity == null)
            return new Dictionary<string, string>();
        return this.entity.GetData();
    }

    /// <summary>
    /// <c>HasDatum</c> returns true if the wrapped EntityInfo is aware of the specific key pass. It has no
    /// bearing on any returned value, numeric or otherwise, of that key. It merely determines if the key
    /// exists.
    /// </summary>
    /// <param name="key"> Any datum name.</param>
    /// <returns> Returns true if the entity knows of the passed key (assuming an entity is assigned). </returns>
    public bool HasDatum(string key) {
        if (this.entity == null)
            return false;
        return this.entity.HasDatum(key);
    }

    /// <summary>
    /// <c>UnregisterForDatumChangeCallback</c> removes any callbacks that were setup through
    /// <c>RegisterForDatumChangeCallback</c> with the same values (that can be passed to this function).
    /// </summary>
    /// <param name="datum_name"> The name of the datum who changes you'd like to unregister from.</param>
    /// <param name="callback"> A callback that should be in a list of callbacks to remove from the list.</param>
    public void UnregisterForDatumChangeCallback(string datum_name, DelegateVoidStringStringStringParam callback) {
        if (this.entity == null)
            return;
        this.entity.UnregisterForDatumChangeCallback(datum_name, callback);
    }

    /// <summary>
    /// <c>SetData</c> assigns every datum of the passed instance to the wrapped entity.
    /// </summary>
    /// <param name="hd"> A HasData object whose data you'd like to consume.</param>
    public void SetData(HasData hd) {
        this.InitializeIfNecessary();
        this.entity.SetData(hd);
    }

    /// <summary>
    /// <c>GetEntityKey</c> returns the key of the wrapped entity, or null if no entity is assigned.
    /// </summary>
    public string GetEntityKey() {
        if (this.entity == null)
            return null;
        return this.entity.GetEntityKey();
    }

    /// <summary>
    /// <c>ApplySetterBuffs</c> will afford interrupts to wrapped Entity. This likely should not be called
    /// manually.
    /// </summary>
    /// <param name="datum_key"> What datum is being processed for any interrupts.</param>
    /// <param name="old_value"> The value before the change.</param>
    /// <param name="new_value"> The value, before _any_ setter interrupts. This value may be affected by other interrupts.</param>
    string ApplySetterBuffs(string datum_key, string old_value, string new_value) {
        this.InitializeIfNecessary();
        return this.entity.ApplySetterBuffs(datum_key, old_value, new_value);
    }

    /// <summary>
    /// <c>ApplyGetterBuffs</c> will afford interrupts to wrapped Entity. This likely should not be called
    /// manually.
    /// </summary>
    /// <param name="datum_key"> What datum is being processed for any interrupts.</param>
    /// <param name="old_value"> The value, before _any_ getter interrupts. This value may be affected by other interrupts.</param>
    string ApplyGetterBuffs(string datum_key, string old_value) {
        this.InitializeIfNecessary();
        return this.entity.ApplyGetterBuffs(datum_key, old_value);
    }

    /// <summary>
    /// <c>SetDatum</c> simply sets a string datum on the underlying EntityInfo.
    /// </summary>
    /// <param name="datum_key"> The name of the datum we'd like to set. Could be "walk_speed" for example.</param>
    /// <param name="value"> The value we'd like to associate with passed key.</param>
    /// <param name="only_if_datum_null"> Setting this to true will not override the value if a datum at the requested key already exists.</param>
    public void SetDatum(string datum_key, string value, bool only_if_datum_null = false) {
        // Required for all "SETTER" functions
        this.InitializeIfNecessary();

        this.entity.SetDatum(datum_key, value, only_if_datum_null);
    }

    /// <summary>
    /// <c>SetDatum</c> simply sets a float datum on the underlying EntityInfo.
    /// </summary>
    /// <param name="datum_key"> The name of the datum we'd like to set. Could be "walk_speed" for example.</param>
    /// <param name="value"> The value we'd like to associate with passed key.</param>
    public void SetDatum(string datum_key, float value) {
        // Required for all "SETTER" functions
        this.InitializeIfNecessary();

        this.entity.SetDatum(datum_key, value);
    }

    /// <summary>
    /// Easy check to see if we are in a valid state.
    /// If we are destroyed or were made invalid via script then this will be false.
    /// </summary>
    public bool IsValid() {
        if (entity == null)
            return false;
        return entity.IsValid();
    }


    /// <summary>
    /// <c>SetDatum</c> simply sets an int datum on the underlying EntityInfo.
    /// </summary>
    /// <param name="datum_key"> The name of the datum we'd like to set. Could be "walk_speed" for example.</param>
    /// <param name="value"> The value we'd like to associate with passed key.</param>
    public void SetDatum(string datum_key, int value) {
        // Required for all "SETTER" functions
        this.InitializeIfNecessary();

        this.entity.SetDatum(datum_key, value);
    }

    /// <summary>
    /// <c>SetDatum</c> simply sets a bool datum on the underlying EntityInfo.
    /// </summary>
    /// <param name="datum_key"> The name of the datum we'd like to set. Could be "walk_speed" for example.</param>
    /// <param name="value"> The value we'd like to associate with passed key.</param>
    public void SetDatum(string datum_key, bool value) {
        this.InitializeIfNecessary();

        this.entity.SetDatum(datum_key, value);
    }

    /// <summary>
    /// <c>SetDataBatch</c> merely wraps the underlying EntityInfo's batch setter function. No extra processing is done here.
    /// </summary>
    /// <param name="batch_data"> A simple mapping of keys and values.</param>
    /// <param name="only_if_datum_null"> Setting this to true will not override the value if a datum at the requested key already exists.</param>
    public void SetDataBatch(Dictionary<string, string> batch_data, bool only_if_datum_null = false) {
        this.InitializeIfNecessary();
        this.entity.SetDataBatch(batch_data, only_if_datum_null);
    }

    /// <summary>
    /// <c>GetDatumString</c> simply returns whatever the datum value is for the passed key, after
    /// any "getter" interrupts have been applied.
    /// </summary>
    /// <param name="datum_key"> What datum we'd like to return.</param>
    /// <returns> Returns the datum value, "" if none exists, or null if no entity is assigned.</returns>
    public string GetDatumString(string datum_key) {
        if (this.entity == null)
            return null;
        return this.entity.GetDatumString(datum_key);
    }

    /// <summary>
    /// <c>GetDatumFloat</c> simply returns whatever the datum value is for the passed key, after
    /// any "getter" interrupts have been applied.
    /// </summary>
    /// <param name="datum_key"> What datum we'd like to return.</param>
    /// <returns> Returns the datum value, or 0.0f if none exists.</returns>
    public float GetDatumFloat(string datum_key) {
        if (this.entity == null) {
            Debug.Log("GET DATUM FLOAT NON EXIST");
            return 0.0f;
        }
        return this.entity.GetDatumFloat(datum_key);
    }

    /// <summary>
    /// <c>GetDatumInt</c> simply returns whatever the datum value is for the passed key, after
    /// any "getter" interrupts have been applied.
    /// </summary>
    /// <param name="datum_key"> What datum we'd like to return.</param>
    /// <returns> Returns the datum value, or 0 if none exists.</returns>
    public int GetDatumInt(string datum_key) {
        if (this.entity == null)
            return 0;
        return this.entity.GetDatumInt(datum_key);
    }

    /// <summary>
    /// <c>GetDatumBool</c> simply returns whatever the datum value is for the passed key, after
    /// any "getter" interrupts have been applied.
    /// </summary>
    /// <param name="datum_key"> What datum we'd like to return.</param>
    /// <returns> Returns the datum value, or false if none exists.</returns>
    public bool GetDatumBool(string datum_key) {
        if (this.entity == null)
            return false;
        return this.entity.GetDatumBool(datum_key);
    }

    /// <summary>
    /// <c>DestroyEntity</c> _permenantly_ destroys the underlying EntityInfo and wrapping GameObject. This GameObject
    /// will cease to be functional. *VERY* important that you call this when destroying (vs a simple GameObject.Destroy())
    /// for invalid key reasons and orphaned entity reasons.
    /// </summary>
    public void DestroyEntity() {
        // Focus on our Entity first
        if (this.entity == null) {
            return;
        }

        // Destroy the underlying data as well
        this.entity.DestroyEntity();

        // Clean up now
        Destroy(this.gameObject);
    }

    /// <summary>
    /// <c>OnDestroy</c> merely routes into an EntityInfo function for communication sakes.
    /// </summary>
    private void OnDestroy() {
        // Alert our EntityInfo this object is being destroyed.
        if (this.entity == null) {
            return;
        }

        this.entity.OnViewDestroyed();
    }
}
