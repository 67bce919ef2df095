using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;
using MoonSharp.Interpreter;

/// <summary>
/// <para>
/// "EntityInfo" is the data representation of what an Entity "is". EntityInfo
/// objects have no bearing on visuals, merely holding onto and affording ways to access and change
/// presented data.
/// </para>
/// <para>
/// The EntityInfo class tracks what HasData component, if present, "represents" an Entity visually.
/// An instance of EntityInfo does NOT imply that a view exists, whereas HasData components lazily
/// create an EntityInfo instance when they start.
/// </para>
/// <para>
/// Very important to differentiate between the following operations:
/// * EntityInfo, DestroyEntity(): Sets current entity to be invalid and removes its data, but does not destroy the unity GameObject the user can see
/// * EntityInfo.Create(): Creates an Entity object for you, using the passed key or generating one if none is given.
/// * HasData, Destroy(gameObject): Generic Unity function that destroys a GameObject, it does not remove the underlying data.
/// * HasData, DestroyEntity(): Destroys the EntityInfo and then the GameObject.
/// </para>
/// </summary>
[Serializable]
public class EntityInfo {
    // PRIVATE
    private HasData view = null;
    private bool initialized = false;
    

    /// <summary>
    /// <c>_data</c> is the global data store for all entities. It is the data
    /// for "what something is" in our game, NOT how it is presented visually.
    /// The inner of the two dictionaries holds the datums of one entity. See:
    /// 
    /// EntityInfo._data[entityKey][datumName]
    /// </summary>
    static public Dictionary<string, Dictionary<string, string>> _data = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// <c>_GetValueInterrupts</c> is where all getter interrupts are stored, per entity key and datum name.
    /// </summary>
    static Dictionary<string, Dictionary<string, List<Delegate>>> _GetValueInterrupts = new Dictionary<string, Dictionary<string, List<Delegate>>>();
    /// <summary>
    /// <c>_SetValueInterrupts</c> is where all setter interrupts are stored, per entity key and datum name.
    /// They take the old and new value as floats.
    /// </summary>
    static Dictionary<string, Dictionary<string, List<Delegate>>> _SetValueInterrupts = new Dictionary<string, Dictionary<string, List<Delegate>>>();

    /// <summary>
    /// <c>_instances</c> maps entity keys to their EntityInfo instances.
    /// </summary>
    static public Dictionary<string, EntityInfo> _instances = new Dictionary<string, EntityInfo>();

    /// <summary>
    /// <c>DatumChanged</c> callback is setup like so: {Entity}{DatumChanged}{datum_key_name, callback}
    /// this way we can query on a more granular level.
    /// </summary>
    static Dictionary<string, Dictionary<string, DelegateVoidStringStringStringParam> >  _on_datum_changed_callbacks = new Dictionary<string,  Dictionary<string, DelegateVoidStringStringStringParam>>();

    /// <summary>
    /// <c>CleanUp</c> clears all known entity data, instances and interrupts from our central data structures.
    /// Helps between levels to make sure there is no pollution.
    /// </summary>
    static public void CleanUp() {
        // Only in-memory structures are emptied; player prefs keep every persisted value and list.
        EntityInfo._data.Clear();
        _instances.Clear();
        _GetValueInterrupts.Clear();
        _SetValueInterrupts.Clear();
        _on_datum_changed_callbacks.Clear();
    }

    /// <summary>
    /// Anything under to_key is overwritten. A missing from_key leaves the dictionary unchanged.
    /// </summary>
    static void MoveEntry<T>(Dictionary<string, T> dict, string from_key, string to_key) {
        if (dict.ContainsKey(from_key)) {
            dict[to_key] = dict[from_key];
            dict.Remove(from_key);
        }
    }

    //
    // INTERRUPTS MEMBERS
    //

    /// <summary>
    /// <c>RegisterGetValueInterrupt</c> always registers an interrupt callback _for_ THIS entity.
    /// This function wraps the static RegisterGetValueInterrupt taking specific callback.
    /// See details on that function below.
    /// </summary>
    public void RegisterGetValueInterrupt(string key, System.Delegate callback) {
        // GetEntityKey runs the lazy init, so the key is settled before it is used as the
        // registration key.
        RegisterGetValueInterrupt(GetEntityKey(), key, callback);
    }

    /// <summary>
    /// <c>UnregisterGetValueInterrupt</c> always unregisters an interrupt callback for THIS entity.
    /// This function wraps the static UnregisterGetValueInterrupt taking specific callback.
    /// See details on that function below.
    /// </summary>
    public void UnregisterGetValueInterrupt(string key, System.Delegate callback) {
        UnregisterGetValueInterrupt(GetEntityKey(), key, callback);
    }

    /// <summary>
    /// <c>RegisterGetValueInterrupt</c> allows for intercepting the result of a property. 
    /// Anything that is returned from an EntityInfo datum getter can be
    /// intercepted, adapted, and then the final result will be returned.
    /// </summary>
    /// <param name="entity_key">The entity to monitor for getters.</param>
    /// <param name="key">The name of the datum to apply the callback to.</param>
    /// <param name="callback">The callback to execute whenever a getter is performed on the requested entity for the given datum.</param>
    static public void RegisterGetValueInterrupt(string entity_key, string key, System.Delegate callback) {
        if (callback == null) {
            ArborDebug.LogError("[HasData.RegisterGetValueInterrupt] provided interrupt is null");
            return;
        }


        if (!_GetValueInterrupts.ContainsKey(entity_key)) {
            _GetValueInterrupts[entity_key] = new Dictionary<string, List<Delegate>>();
        }
        if (!_GetValueInterrupts[entity_key].ContainsKey(key)) {
            _GetValueInterrupts[entity_key][key] = new List<Delegate>();
        }
        // Duplicates are allowed and run once per registration, in registration order. List.Remove
        // takes out only the first match, so each registration needs its own unregister.
        _GetValueInterrupts[entity_key][key].Add(callback);

    }

    /// <summary>
    /// <c>UnregisterGetValueInterrupt</c> is the opposite of <c>RegisterGetValueInterrupt</c>.
    /// </summary>
    static public void UnregisterGetValueInterrupt(string entity_key, string key, System.Delegate callback) {
        // Emptied lists and inner dictionaries are left in place; an empty list returns the input
        // unchanged.
        if (_GetValueInterrupts.ContainsKey(entity_key) && _GetValueInterrupts[entity_key].ContainsKey(key) && _GetValueInterrupts[entity_key][key].Contains(callback)) {
            _GetValueInterrupts[entity_key][key].Remove(callback);
        }
    }

    /// <summary>
    /// <c>RegisterSetValueInterrupt</c> always registers a setter interrupt callback for THIS entity.
    /// This function wraps the static RegisterSetValueInterrupt taking specific callback.
    /// </summary>
    /// <param name="key"> The name of the datum to apply the callback to.</param>
    /// <param name="callback"> The callback to execute whenever the datum is set.</param>
    public void RegisterSetValueInterrupt(string key, ScriptFunctionDelegate callback) {
        RegisterSetValueInterrupt(GetEntityKey(), key, callback);
    }

    /// <summary>
    /// <c>UnregisterSetValueInterrupt</c> always unregisters an interrupt callback for THIS entity.
    /// This function wraps the static UnregisterSetValueInterrupt taking specific callback.
    /// See details on that function below.
    /// </summary>
    /// <param name="key"> The name of the datum the callback was registered for.</param>
    /// <param name="callback"> The callback to remove.</param>
    public void UnregisterSetValueInterrupt(string key, ScriptFunctionDelegate callback) {
        UnregisterSetValueInterrupt(GetEntityKey(), key, callback);
    }

    /// <summary>
    /// <c>RegisterSetValueInterrupt</c> allows for intercepting a value being set on an entity's datum.
    /// The callback receives the old and the new value and its result is what will be set.
    /// </summary>
    /// <param name="entity_key">The entity to monitor for setters.</param>
    /// <param name="key">The name of the datum to apply the callback to.</param>
    /// <param name="callback">The callback to execute whenever a setter is performed on the requested entity for the given datum.</param>
    static public void RegisterSetValueInterrupt(string entity_key, string key, ScriptFunctionDelegate callback) {
        if (callback == null) {
            ArborDebug.LogError("[HasData.RegisterSetValueInterrupt] provided interrupt is null");
            return;
        }


        if (!_SetValueInterrupts.ContainsKey(entity_key)) {
            _SetValueInterrupts[entity_key] = new Dictionary<string, List<Delegate>>();
        }
        if (!_SetValueInterrupts[entity_key].ContainsKey(key)) {
            _SetValueInterrupts[entity_key][key] = new List<Delegate>();
        }
        ArborDebug.Log("SETTER requested! REGISTRATION");
        _SetValueInterrupts[entity_key][key].Add(callback);
    }

    /// <summary>
    /// <c>UnregisterSetValueInterrupt</c> is the opposite of <c>RegisterSetValueInterrupt</c>.
    /// </summary>
    static public void UnregisterSetValueInterrupt(string entity_key, string key, ScriptFunctionDelegate callback) {
        if (_SetValueInterrupts.ContainsKey(entity_key) && _SetValueInterrupts[entity_key].ContainsKey(key) && _SetValueInterrupts[entity_key][key].Contains(callback)) {
            _SetValueInterrupts[entity_key][key].Remove(callback);
        }
    }

    /// <summary>
    /// <c>QueryPresent</c> essentially finds all Entities with a key that exactly equals passed-in datum value.
    /// </summary>
    /// <param name="key"> A datum name.</param>
    /// <param name="value"> A datum value to match against all instantiated Entities.</param>
    /// <returns></returns>
    static public List<EntityInfo> QueryPresent(string key, string value) {

        List<EntityInfo> results = new List<EntityInfo>();
        foreach (string ek in _data.Keys) {
            // Values are compared ordinally as raw stored strings, without getter interrupts, so
            // "1.0" does not match "1". Keys with data but no instance are skipped.
            if (_data[ek].ContainsKey(key) && _data[ek][key] == value && _instances.ContainsKey(ek)) {
                results.Add(_instances[ek]);
            }
        }

        return results;
    }

    /// <summary>
    /// <c>DoesEntityExist</c> returns true for any entity key that has an entry
    /// within the Entity._data dictionary.
    /// </summary>
    /// <param name="entity_key"> An Entity's unique, locked key.</param>
    public static bool DoesEntityExist(string entity_key) {
        // Only data is checked, so a key with data but no registered instance still counts as
        // existing.
        return _data.ContainsKey(entity_key);
    }

    /// <summary>
    /// <c>GetInstance</c> returns the EntityInfo instance with a matching key, or null.
    /// </summary>
    /// <param name="entity_key"> An Entity's unique, locked key.</param>
    public static EntityInfo GetInstance(string entity_key) {
        if (_instances.ContainsKey(entity_key))
            return _instances[entity_key];
        return null;
    }

    /// <summary>
    /// <c>GetView</c> returns whatever HasData instance was last provided to SetView.
    /// </summary>
    public HasData GetView() {
        return this.view;
    }

    /// <summary>
    /// <c>SetView</c> provides the current HasData for the entity. Null views are ignored.
    /// </summary>
    /// <param name="v"> A HasData instance of a GameObject that is visually representing this Entity.</param>
    public void SetView(HasData v) {
        // A view cannot be cleared here; GetView keeps returning the last non-null view.
        if (v == null) {
            return;
        }
        this.view = v;
    }

    //
    // ENTITY MEMBERS
    //

    /// <summary>
    /// <c>Create</c> simple constructor wrapper, that handles supplying the most appropriate key to this Entity,
    /// applies the initial data and loads any persisted datums.
    /// </summary>
    /// <param name="_entity_key">An (unmanaged) key that a given Entity's data should be stored under.</param>
    /// <param name="_initial_data"> A map of initial datum keys with accompanying values. Values must be strings.</param>
    static public EntityInfo Create(string _entity_key, Dictionary<string, string> _initial_data) {
        // Null is turned into an empty map so that SetDataBatch does not log its null warning.
        if (_initial_data == null)
            _initial_data = new Dictionary<string, string>();


        // Actually instantiate
        EntityInfo entity = new EntityInfo();
        
        // keep track of provided key
        entity.entity_key = _entity_key;

        // initialize essential structures
        entity.InitIfNecessary();

        // set complex data structures
        entity.SetDataBatch(_initial_data);


        // load anything persisted, after initial data so that setters apply
        entity.persisted_datums = new HashSet<string>(entity.GetPersistedDatumsList());
        // Persisted values are applied after the initial data and go through SetDatum. They
        // overwrite initial values, and "max_" datums from the initial data clamp them.
        // persisted_datums is filled first, so each loaded value is also written back when it
        // changed.
        foreach (string persisted_datum_name in entity.persisted_datums) {
            entity.LoadPersistedDatum(persisted_datum_name);
        }


        // publish event
        ArborEventBus.Publish<EventEntityCreated>(new EventEntityCreated(entity));


        return entity;
    }

    /// <summary>
    /// <c>GetAllEntities</c> returns all EntityInfo instances that are currently active as a HashSet.
    /// </summary>
    /// <returns></returns>
    static public HashSet<EntityInfo> GetAllEntities() {
        // A fresh set is built on every call, so changing it does not affect _instances.
        return new HashSet<EntityInfo>(EntityInfo._instances.Values);
    }

    /// <summary>
    /// <c>SetAllEntities</c> sets the Dictionary of all EntityInfo objects.
    /// </summary>
    static public void SetAllEntities(Dictionary<string, EntityInfo> entities_data) {
        // Only the instance map object is replaced; _data is untouched. Data keys missing from the
        // new map become invisible to GetInstance and QueryPresent.
        EntityInfo._instances = entities_data;
    }

    /// <summary>
    /// <c>InitIfNecessary</c> only affords "laziness". On first use it makes sure this entity has a key
    /// (the view's GameObject instance ID, or a generated temporary key) and is registered in our
    /// central data structures.
    /// </summary>
    void InitIfNecessary() {
        if (this.initialized)
            return;

        // In the Create path no view is set yet, so an empty key there always becomes a "temp_"
        // GUID key. Unity instance IDs are not guaranteed to repeat across sessions, so persisted
        // keys built from them may not be found again.
        if (this.entity_key == "" || this.entity_key == null) {
            if (this.view != null) {
                this.entity_key = this.view.gameObject.GetInstanceID().ToString();
            } else {
                this.entity_key = "temp_" + System.Guid.NewGuid();
            }
        }
        
        // Existing data under the key is reused, not reset. Creating with a key that already has
        // data merges the initial data on top of it.
        if (!_data.ContainsKey(entity_key)) {
            _data[entity_key] = new Dictionary<string, string>();
        }

        // If another instance already owns this key, it stays registered and GetInstance keeps
        // returning it, not this object.
        if (!_instances.ContainsKey(entity_key)) {
            _instances[entity_key] = this;
        }


        this.is_valid = true;
        initialized = true;
    }

    //
    // ENTITY VARIABLES
    //

    /// <summary>
    /// "entity_key" identifies this Entity in our central data structures. It can be decided on by
    /// the object requesting an entity, derived from the view's GameObject instance ID, or generated.
    /// </summary>
    string entity_key = "";
    /// <summary>
    /// <c>persisted_datums</c> is a simple set of the keys for datum that are persisted in existing
    /// playerprefs. These names are completely unprefixed (see <c>GetPersistedDatumKey</c>).
    /// </summary>
    HashSet<string> persisted_datums = new HashSet<string>();
    /// <summary>
    /// Tracks whether the Entity is still valid. All Entities are presumed valid until destroyed
    /// by the <c>DestroyEntity</c> function.
    /// </summary>
    bool is_valid = true;

    /// <summary>
    /// <c>constructor</c> Do not call the constructor directly, instead call <c>Create</c>.
    /// </summary>
    EntityInfo() {
    }

    /// <summary>
    /// <c>ClearInterrupts</c> clears all setter and getter interrupts for your Entity. This does <b>NOT</b> clear out
    /// any underlying data.
    /// </summary>
    public void ClearInterrupts() {
        // Only interrupts are removed; datum change callbacks stay registered.
        InitIfNecessary();
        CheckIfValid();
        if (_SetValueInterrupts.ContainsKey(entity_key)) {
            _SetValueInterrupts.Remove(entity_key);
        }

        if (_GetValueInterrupts.ContainsKey(entity_key)) {
            _GetValueInterrupts.Remove(entity_key);
        }
    }


    //
    // ENTITY MEMBERS
    //

    /// <summary>
    /// <c>SetEntityKey</c> directly sets the entity key, moving its instance, data and persisted datums
    /// to the new key. Use with caution as you are manipulating how every reference to this Entity works.
    /// </summary>
    /// <param name="k"> The target GUID/string to use, should be unique.</param>
    public void SetEntityKey(string k) {
        // Same-key calls return early. Otherwise the copy-then-delete steps below would write each
        // persisted value onto its own key and then delete it.
        if (k == entity_key)
            return;

        // Record ahead of changing entity_key
        string my_used_entity_key = this.entity_key;

        // entity_key changes before anything is moved. Every helper call below must therefore pass
        // the old key explicitly, because the "" default of the key builders resolves to the new
        // key.
        this.entity_key = k;

        // Move instances in structure and alter the key
        if (_instances.ContainsKey(my_used_entity_key)) {
            _instances.Remove(my_used_entity_key);
            // Any instance already stored under the new key is overwritten.
            _instances[this.entity_key] = this;
        }
        
        // Move data in structure
        if (_data.ContainsKey(my_used_entity_key)) {
            Dictionary<string, string> entity_data_backup = _data[my_used_entity_key];
            // If the new key already has data, that data is kept and this entity's previous data
            // is dropped.
            if (!_data.ContainsKey(this.entity_key)) {
                _data[this.entity_key] = entity_data_backup;
            }
            _data.Remove(my_used_entity_key);
        }


        // Alter persistence keys for each which are gate via the entity primary key
        foreach (string persisted_datum_name in persisted_datums) {
            string persisted_key_old = GetPersistedDatumKey(persisted_datum_name, my_used_entity_key);
            string persisted_key_new = GetPersistedDatumKey(persisted_datum_name, this.entity_key);
            if (ArborPlayerPrefs.HasKey(persisted_key_old)) {
                // Player prefs have no rename, so each value is copied to the new key and the old
                // key is deleted.
                ArborPlayerPrefs.SetString(persisted_key_new, ArborPlayerPrefs.GetString(persisted_key_old, null));
                ArborPlayerPrefs.DeleteKey(persisted_key_old);
            }
        }

        // Move the persisted datums list to the new key
        string list_key_old = GetPersistedDatumsListKey(my_used_entity_key);
        // When the old key was "", GetPersistedDatumsListKey would substitute this.entity_key,
        // which is already the new key. Without this check the list would be copied onto itself
        // and then deleted.
        if (my_used_entity_key != "" && ArborPlayerPrefs.HasKey(list_key_old)) {
            ArborPlayerPrefs.SetString(GetPersistedDatumsListKey(this.entity_key), ArborPlayerPrefs.GetString(list_key_old, null));
            ArborPlayerPrefs.DeleteKey(list_key_old);
        }

        // Move interrupts and change callbacks to the new key
        MoveEntry(_GetValueInterrupts, my_used_entity_key, this.entity_key);
        MoveEntry(_SetValueInterrupts, my_used_entity_key, this.entity_key);
        MoveEntry(_on_datum_changed_callbacks, my_used_entity_key, this.entity_key);
    }

    /// <summary>
    /// <c>GetEntityKey</c> returns the Entity key being used to reference a given Entity at this point in time.
    /// </summary>
    public string GetEntityKey() {
        InitIfNecessary();
        return entity_key;
    }

    /// <summary>
    /// "GetData" returns the underlying map structured data for an Entity. Always
    /// better to call EntityInfo.GetDatumString() or EntityInfo.SetDatum().
    /// </summary>
    public Dictionary<string, string> GetData() {
        InitIfNecessary();
        CheckIfValid();
        // This is the live dictionary. Writes to it bypass interrupts, clamps, change callbacks
        // and persistence.
        return EntityInfo._data[GetEntityKey()];
    }

    /// <summary>
    /// <c>CheckIfValid</c> merely outputs a Warning for the given EntityInfo in question if this class is no longer valid.
    /// </summary>
    void CheckIfValid() {
        if (!this.is_valid) {
            // This only warns; the caller carries on with the operation.
            ArborDebug.LogWarning("[HasData] EntityInfo is currently invalid, but we're trying to use it anyway... [" + this.entity_key + "]");
        }
    }

    /// <summary>
    /// <c>HasDatum</c> returns true if this EntityInfo is aware of the specific key pass. It has no
    /// bearing on any returned value, numeric or otherwise, of that key. It merely determines if the key
    /// exists.
    /// </summary>
    /// <param name="key"> Any datum name.</param>
    /// <returns> Returns true if the entity knows of the passed key. </returns>
    public bool HasDatum(string key) {

        InitIfNecessary();
        CheckIfValid();
        if (!_data.ContainsKey(this.GetEntityKey())) {
            return false;
        }

        return _data[this.GetEntityKey()].ContainsKey(key);
    }

    /// <summary>
    /// <c>RegisterForDatumChangeCallback</c> allows you to respond when certain datum change. If the datum already
    /// exists, the callback is invoked once immediately with its current value.
    /// </summary>
    /// <param name="datum_name"> A datum name to monitor changes for.</param>
    /// <param name="callback"> A delegate taking two values and the entity key.</param>
    public void RegisterForDatumChangeCallback(string datum_name, DelegateVoidStringStringStringParam callback) {
        InitIfNecessary();
        CheckIfValid();
        if (callback == null) {
            return;
        }

        if (!_on_datum_changed_callbacks.ContainsKey(this.entity_key)) {
            _on_datum_changed_callbacks[this.entity_key] = new Dictionary<string, DelegateVoidStringStringStringParam>();
        }

        if (!_on_datum_changed_callbacks[entity_key].ContainsKey(datum_name)) {
            _on_datum_changed_callbacks[entity_key][datum_name] = callback;
        } else {
            // Multicast delegates are used, so += appends and all handlers run in order. Adding
            // the same delegate twice makes it fire twice.
            _on_datum_changed_callbacks[entity_key][datum_name] += callback;
        }

        // The immediate call goes through the instance registered under the key and passes the
        // current getter-adjusted value as both new and old.
        EntityInfo me = EntityInfo.GetInstance(this.entity_key);
        if (me != null && me.HasDatum(datum_name))
            callback(me.GetDatumString(datum_name), me.GetDatumString(datum_name), this.entity_key);
    }

    /// <summary>
    /// <c>UnregisterForDatumChangeCallback</c> is effectively the opposite of <c>RegisterForDatumChangeCallback</c>.
    /// <see cref="RegisterForDatumChangeCallback"/> 
    /// </summary>
    /// <param name="datum_name"> The datum key the callback was set against.</param>
    /// <param name="callback"> A callback that should be removed from our execution lists.</param>
    public void UnregisterForDatumChangeCallback(string datum_name, DelegateVoidStringStringStringParam callback) {
        string key = GetEntityKey();
        if (!_on_datum_changed_callbacks.ContainsKey(key) || !_on_datum_changed_callbacks[key].ContainsKey(datum_name))
            return;
        // Removing the last handler leaves a null entry, which SetDatum checks for before
        // invoking.
        _on_datum_changed_callbacks[key][datum_name] -= callback;
    }

    /// <summary>
    /// <c>SetData</c> copies every datum of the passed HasData's entity onto this entity.
    /// </summary>
    /// <param name="hd"> A HasData object whose data you'd like to consume.</param>
    public void SetData(HasData hd) {
        InitIfNecessary();
        CheckIfValid();
        // The indexer throws unless the key returned by hd.GetEntityKey has an entry in _data. Raw
        // values are read without the source's getter interrupts. Each one is then passed through
        // this entity's SetDatum, so its interrupts, clamps, callbacks and persistence apply.
        Dictionary<string, string> target = _data[hd.GetEntityKey()];

        foreach (string key in target.Keys) {
            SetDatum(key, target[key]);
        }
    }


    /// <summary>
    /// <c>ApplySetterBuffs</c> will afford interrupts to wrapped Entity. This likely should not be called
    /// manually.
    /// </summary>
    /// <param name="datum_key"> What datum is being processed for any interrupts.</param>
    /// <param name="old_value"> The value before the change.</param>
    /// <param name="new_value"> The value, before _any_ setter interrupts. This value may be affected by other interrupts.</param>
    public string ApplySetterBuffs(string datum_key, string old_value, string new_value) {
        InitIfNecessary();
        CheckIfValid();
        // A valid setter always RETURNS a value, that is what we're going to set in the end.
        string value = new_value;
        if (_SetValueInterrupts.ContainsKey(this.GetEntityKey()) && _SetValueInterrupts[this.GetEntityKey()].ContainsKey(datum_key)) {
            List<Delegate> setBehaviors = _SetValueInterrupts[this.GetEntityKey()][datum_key];

            // Interrupts are chained in registration order. Each one receives the result of the
            // previous one as its new value, while the old value stays fixed. Example: old "10",
            // new "15", and the first interrupt returns 12, so the second receives (10, 12).
            foreach (var behave in setBehaviors) {
                if (behave != null) {

                    // Script delegates take their arguments wrapped in an array
                    object result =
                    behave.DynamicInvoke(new object[] { new object[] {
                        float.Parse(old_value, CultureInfo.InvariantCulture),
                        float.Parse(value, CultureInfo.InvariantCulture)
                    } });


                    // A null result keeps the value from the previous step and is only logged.
                    if (result != null) {
                        value = result.ToString();
                    } else {
                        if (this.view != null) {
                            ArborDebug.LogError("[HasData.ApplySetterBuffs] Interrupt of [" + datum_key + "] on [" + this.view.gameObject.name + "] returned null.");
                        } else {
                            ArborDebug.LogError("[HasData.ApplySetterBuffs] Interrupt of [" + datum_key + "] on [" + this.entity_key + "] returned null.");
                        }
                    }
                }
            }
        }

        // "What it is now".
        return value;
    }

    /// <summary>
    /// <c>ApplyGetterBuffs</c> will afford interrupts to wrapped Entity. This likely should not be called
    /// manually.
    /// </summary>
    /// <param name="datum_key"> What datum is being processed for any interrupts.</param>
    /// <param name="old_value"> The value, before _any_ getter interrupts. This value may be affected by other interrupts.</param>
    /// <returns> returns the value after all getter interrupts.</returns>
    public string ApplyGetterBuffs(string datum_key, string old_value) {
        InitIfNecessary();
        CheckIfValid();
        if (_GetValueInterrupts.ContainsKey(this.GetEntityKey()) && _GetValueInterrupts[this.GetEntityKey()].ContainsKey(datum_key)) {
            List<Delegate> getBehaviors = _GetValueInterrupts[this.GetEntityKey()][datum_key];


            // A valid getter always RETURNS a value, that is what we're going to send out.
            string value = old_value;
            foreach (var behave in getBehaviors) {
                try {
                    // Script delegates take their arguments wrapped in an array
                    if (behave.GetType().Name == "ScriptFunctionDelegate") {
                        object[] data = new object[] { new object[] { value } };
                        // A throwing interrupt, or one returning null (which makes ToString
                        // throw), is caught below and logged. The value stays as it was before
                        // that interrupt, and the remaining interrupts still run.
                        value = (string)behave.DynamicInvoke(data).ToString();
                    } else {
                        object data = (object)value;
                        value = (string)behave.DynamicInvoke(data).ToString();
                    }

                } catch (Exception ex) {
                    ArborDebug.LogError("[HasData.ApplyGetterBuffs] Issue for interrupt [" + behave + "] processing [" + value + "] " + ex.Message);
                }

            }


            // "What you get".
            return value;
        }
        return old_value;
    }

    /// <summary>
    /// <c>SetDatum</c> simply sets a string datum on the underlying EntityInfo, applying setter interrupts,
    /// "max_" limits, change callbacks and persistence.
    /// </summary>
    /// <param name="datum_key"> The name of the datum we'd like to set. Could be "walk_speed" for example.</param>
    /// <param name="value"> The value we'd like to associate with passed key.</param>
    /// <param name="only_if_datum_null"> Setting this to true will not override the value if a datum at the requested key already exists.</param>
    public void SetDatum(string datum_key, string value, bool only_if_datum_null = false) {
        InitIfNecessary();
        CheckIfValid();
        // A missing data entry is recreated, for example after DestroyEntity or CleanUp. Setting a
        // datum then brings back the data even though the instance stays unregistered.
        if (!_data.ContainsKey(GetEntityKey())) {
            _data[GetEntityKey()] = new Dictionary<string, string>();
        }

        // Record our "old-value" before setter interrupts change what value we're getting ready to set.
        string original_old_value = null;
        if (_data[GetEntityKey()].ContainsKey(datum_key)) {
            // The old value reported to change callbacks is read through GetDatumString, so getter
            // interrupts shape it. ApplySetterBuffs instead receives the raw stored string.
            original_old_value = GetDatumString(datum_key);             
        }
        
        // "whatever we're going to set now"
        string set_to_value = value;

        // Call our setter interrupts
        if (_data[GetEntityKey()].ContainsKey(datum_key) && _SetValueInterrupts.ContainsKey(GetEntityKey()) && _SetValueInterrupts[GetEntityKey()].ContainsKey(datum_key)) {

            // Setter interrupts run only when the datum already exists, so a first-time set stores
            // the value exactly as given. The old value passed in is the raw stored string,
            // without getter interrupts.
            set_to_value = ApplySetterBuffs(datum_key, _data[GetEntityKey()][datum_key], value);
        }


        // Alert data_change callbacks but only if we're allowed to actually change the values based on
        // the rules of the call here to SetDatum
        bool values_changed = false;
        // With only_if_datum_null and an existing datum, nothing is stored and values_changed
        // stays false. No change callback fires and nothing is persisted.
        if (only_if_datum_null) {
            // We can only alert about things changing if we were allowed to override any previous value.
            if (!_data[GetEntityKey()].ContainsKey(datum_key)) {
                _data[GetEntityKey()][datum_key] = set_to_value;
                values_changed = true;
            }
        } else {
            
            // The comparison is ordinal on strings after interrupts, so replacing "1" with "1.0"
            // counts as a change.
            values_changed = (!_data[GetEntityKey()].ContainsKey(datum_key) || _data[GetEntityKey()][datum_key] != set_to_value);
            _data[GetEntityKey()][datum_key] = set_to_value;
        }

        // Check Min/Max specifically here for autodetermined MAX tags
        float set_val_as_float = -1.0f;
        // Only an upper bound is applied, and only when this datum is set; changing "max_" later
        // does not re-clamp stored values. Datum names containing "max_" anywhere are never
        // clamped. Example: hp set to "150" with max_hp "100" stores "100".
        if (!datum_key.Contains("max_") && _data[this.GetEntityKey()].ContainsKey("max_" + datum_key) && float.TryParse(set_to_value, NumberStyles.Any, CultureInfo.InvariantCulture, out set_val_as_float)) {
            // The max datum must parse as an invariant float, or this throws.
            float parsed = float.Parse(_data[this.GetEntityKey()]["max_" + datum_key], CultureInfo.InvariantCulture);
            if (set_val_as_float > parsed) {
                _data[this.GetEntityKey()][datum_key] = _data[this.GetEntityKey()]["max_" + datum_key];
                set_to_value = _data[this.GetEntityKey()][datum_key];
            }
        }

        // Only send out "on change" events for things that actually did change.
        if (values_changed && _on_datum_changed_callbacks.ContainsKey(GetEntityKey()) && _on_datum_changed_callbacks[GetEntityKey()].ContainsKey(datum_key) && _on_datum_changed_callbacks[GetEntityKey()][datum_key] != null) {
            // The arguments are (new, old, entity key). old is null when the datum did not exist
            // before this call.
            _on_datum_changed_callbacks[GetEntityKey()][datum_key](set_to_value, original_old_value, entity_key);
        }

        // Auto persist changes
        if (this.persisted_datums.Contains(datum_key) && values_changed) {
            // The persisted string is the post-interrupt, post-clamp value.
            string new_key = GetPersistedDatumKey(datum_key);
            ArborPlayerPrefs.SetString(new_key, set_to_value);
        }
    }

    /// <summary>
    /// <c>SetDatum</c> simply sets a float datum on the underlying EntityInfo.
    /// </summary>
    /// <param name="datum_key"> The name of the datum we'd like to set. Could be "walk_speed" for example.</param>
    /// <param name="value"> The value we'd like to associate with passed key.</param>
    public void SetDatum(string datum_key, float value) {
        // The invariant culture keeps "1.5" from becoming "1,5", matching the invariant parsing in
        // GetDatumFloat and the setter interrupts.
        SetDatum(datum_key, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// <c>SetDatum</c> simply sets an int datum on the underlying EntityInfo.
    /// </summary>
    /// <param name="datum_key"> The name of the datum we'd like to set. Could be "walk_speed" for example.</param>
    /// <param name="value"> The value we'd like to associate with passed key.</param>
    public void SetDatum(string datum_key, int value) {
        SetDatum(datum_key, value.ToString());
    }

    /// <summary>
    /// <c>SetDatum</c> simply sets a bool datum on the underlying EntityInfo.
    /// </summary>
    /// <param name="datum_key"> The name of the datum we'd like to set. Could be "walk_speed" for example.</param>
    /// <param name="value"> The value we'd like to associate with passed key.</param>
    public void SetDatum(string datum_key, bool value) {
        SetDatum(datum_key, value.ToString());
    }

    /// <summary>
    /// <c>SetDataBatch</c> setters a bundle of datums on an entity.
    /// </summary>
    /// <param name="batch_data"> A simple mapping of keys and values.</param>
    /// <param name="only_if_datum_null"> Setting this to true will not override the value if a datum at the requested key already exists.</param>
    public void SetDataBatch(Dictionary<string, string> batch_data, bool only_if_datum_null = false) {
        if (batch_data == null) {
            ArborDebug.LogWarning("[HasData.SetDataBatch] Null batch data provided. Skipping.");
            return;
        }
        // A limited datum set before its "max_" datum in the same batch is not clamped. Example:
        // "hp"="150" followed by "max_hp"="100" leaves hp at 150.
        foreach (string key in batch_data.Keys) {
            SetDatum(key, batch_data[key], only_if_datum_null);
        }
    }



    /// <summary>
    /// <c>GetDatumString</c> simply returns whatever the datum value is for the passed key, after
    /// any "getter" interrupts have been applied.
    /// </summary>
    /// <param name="datum_key"> What datum we'd like to return.</param>
    /// <returns> Returns EntityInfo[entity_key][datum_key], or "" if none exists.</returns>
    public string GetDatumString(string datum_key) {
        InitIfNecessary();
        CheckIfValid();

        // KEY EXISTENCE FAILURE PATH
        if (!_data.ContainsKey(this.GetEntityKey())) {
            Debug.LogWarning("KEY FAIL ALPHA [" + datum_key + "] entity key [" + GetEntityKey() + "] on gameobject [" + (view != null ? view.gameObject.name : "") + "]");
            return "";
        }

        // A missing datum returns "" without running getter interrupts.
        if (!_data[GetEntityKey()].ContainsKey(datum_key)) {
            ArborDebug.LogWarning("[HasData] No datum with key [" + datum_key + "] exists. Returning default value.");
            return "";
        }


        string value = _data[GetEntityKey()][datum_key];


        // Finally we can apply getter buffs
        value = ApplyGetterBuffs(datum_key, value);


        return value;
    }

    /// <summary>
    /// <c>GetDatumFloat</c> simply returns whatever the datum value is for the passed key, after
    /// any "getter" interrupts have been applied.
    /// </summary>
    /// <param name="datum_key"> What datum we'd like to return.</param>
    /// <returns> Returns EntityInfo[entity_key][datum_key], or 0.0f if none exists.</returns>
    public float GetDatumFloat(string datum_key) {
        InitIfNecessary();
        CheckIfValid();

        // KEY EXISTENCE FAILURE PATH
        if (!_data[GetEntityKey()].ContainsKey(datum_key)) {
            ArborDebug.LogWarning("[HasData] No datum with key [" + datum_key + "] exists. Returning default value.");
            return 0.0f;
        }


        return float.Parse(GetDatumString(datum_key), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// <c>GetDatumInt</c> simply returns whatever the datum value is for the passed key, after
    /// any "getter" interrupts have been applied.
    /// </summary>
    /// <param name="datum_key"> What datum we'd like to return.</param>
    /// <returns> Returns EntityInfo[entity_key][datum_key], or 0 if none exists.</returns>
    public int GetDatumInt(string datum_key) {
        InitIfNecessary();
        CheckIfValid();

        // KEY EXISTENCE FAILURE PATH
        if (!_data[GetEntityKey()].ContainsKey(datum_key)) {
            ArborDebug.LogWarning("[HasData] No datum with key [" + datum_key + "] exists. Returning default value.");
            return 0;
        }


        // int.Parse rejects fractions. Example: SetDatum("x", 2.5f) stores "2.5", and reading it
        // back here throws FormatException.
        return int.Parse(GetDatumString(datum_key), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// <c>GetDatumBool</c> simply returns whatever the datum value is for the passed key, after
    /// any "getter" interrupts have been applied.
    /// </summary>
    /// <param name="datum_key"> What datum we'd like to return.</param>
    /// <returns> Returns EntityInfo[entity_key][datum_key], or false if none exists.</returns>
    public bool GetDatumBool(string datum_key) {
        InitIfNecessary();
        CheckIfValid();

        // KEY EXISTENCE FAILURE PATH
        if (!_data.ContainsKey(GetEntityKey()) || !_data[GetEntityKey()].ContainsKey(datum_key)) {
            ArborDebug.LogWarning("[HasData] No datum with key [" + datum_key + "] exists. Returning default value.");
            return false;
        }


        // bool.Parse accepts "True" or "true" case-insensitively, matching the bool overload's
        // output, but rejects "1".
        return bool.Parse(GetDatumString(datum_key));
    }

    /// <summary>
    /// <c>DestroyEntity</c> removes the data, interrupts and instance entry of this EntityInfo and marks it invalid.
    /// It does not destroy any GameObject.
    /// </summary>
    public void DestroyEntity() {
        // Kill data
        if (_data.ContainsKey(GetEntityKey()))
            _data.Remove(GetEntityKey());

        // Kill getter interrupts
        if (EntityInfo._GetValueInterrupts.ContainsKey(GetEntityKey()))
            EntityInfo._GetValueInterrupts.Remove(GetEntityKey());


        // Kill setter interrupts
        if (EntityInfo._SetValueInterrupts.ContainsKey(GetEntityKey()))
            EntityInfo._SetValueInterrupts.Remove(GetEntityKey());

        // Kill change callbacks
        if (_on_datum_changed_callbacks.ContainsKey(GetEntityKey()))
            _on_datum_changed_callbacks.Remove(GetEntityKey());

        // Kill our instance
        if (_instances.ContainsKey(this.entity_key))
            _instances.Remove(this.entity_key);

        // Indicate our EntityInfo is no longer valid for anyone who didn't get the memo.
        is_valid = false;
    }

    /// <summary>
    /// <c>IsValid</c> returns false once this EntityInfo has been destroyed.
    /// </summary>
    public bool IsValid() {
        // Only DestroyEntity sets this to false. CleanUp leaves existing objects reporting valid.
        return is_valid;
    }

    /// <summary>
    /// <c>OnViewDestroyed</c> is called when the wrapping HasData is destroyed. It does not change whether
    /// the EntityInfo is still valid.
    /// </summary>
    public void OnViewDestroyed() {
    }

    /// <summary>
    /// <c>PrettyPrint</c> dumps entity data to Console, in natural engine form with no wrapped indirection.
    /// </summary>
    public void PrettyPrint() {
        if (this.view != null)
            ArborDebug.Log("Printing HasData of [" + this.view.gameObject.name + "]");
        // Raw stored values are printed, without getter interrupts.
        foreach (string s in EntityInfo._data[this.GetEntityKey()].Keys) {
            ArborDebug.Log("[" + s + "] = [" + EntityInfo._data[this.GetEntityKey()][s] + "]");
        }
        ArborDebug.Log("DONE");
    }

    #region Persistent
    /// <summary>
    /// <c>GetPersistedDatumKey</c> returns our unique key used to store a persisted datum in playerprefs. There is a single
    /// key for each datum that persists, built from the entity key and the datum name.
    /// </summary>
    /// <param name="datum_key"> The name of the datum we are championing.</param>
    /// <param name="used_entity_key"> The entity key to use; defaults to this entity's key.</param>
    /// <returns></returns>
    string GetPersistedDatumKey(string datum_key, string used_entity_key = "") {
        // "" stands for this entity's key, so an empty entity key cannot be passed explicitly.
        if (used_entity_key == "") {
            used_entity_key = this.entity_key;
        }

        // Example: key "temp_x" and datum "hp" give "__entity_persisted_datum_temp_x_hp".
        return "__entity_persisted_datum_" + used_entity_key + "_" + datum_key;
    }


    /// <summary>
    /// <c>GetPersistedDatumsListKey</c> returns the playerprefs key under which the list of persisted datum names
    /// for an entity is stored.
    /// </summary>
    /// <param name="used_entity_key"> The entity key to use; defaults to this entity's key.</param>
    /// <returns></returns>
    string GetPersistedDatumsListKey(string used_entity_key = "") {
        if (used_entity_key == "") {
            used_entity_key = this.entity_key;
        }

        // Example: key "42" gives "__entity_persisted_data_list__42".
        return "__entity_persisted_data_list__" + used_entity_key;


    }

    /// <summary>
    /// <c>GetPersistedDatumsList</c> reads the comma separated list of persisted datum names from playerprefs.
    /// </summary>
    List<string> GetPersistedDatumsList() {
        string my_key = GetPersistedDatumsListKey();
        if (!ArborPlayerPrefs.HasKey(my_key)) {
            return new List<string>();
        }

        // A stored empty string splits into a single "" entry. Names are not escaped, so a datum
        // name containing a comma comes back as two names.
        return new List<string>(ArborPlayerPrefs.GetString(my_key, "").Split(new char[] { ',' }));
    }

    /// <summary>
    /// <c>PersistPersistedDatumsList</c> stores the list of persisted datum names as a comma separated string.
    /// </summary>
    /// <param name="datums_list"> A list of datum names.</param>
    void PersistPersistedDatumsList(List<string> datums_list) {
        string json_key = GetPersistedDatumsListKey();
        string combined_str = "";
        foreach (string d in datums_list) {
            combined_str += d + ",";
        }

        // The trailing separator is trimmed, so "a,b," becomes "a,b".
        if (combined_str[combined_str.Length - 1] == ',') {
            combined_str = combined_str.Substring(0, combined_str.Length - 1);
        }

        ArborPlayerPrefs.SetString(GetPersistedDatumsListKey(), combined_str);
    }

    /// <summary>
    /// <c>SetPersistDatum</c> marks a datum as persisted. A new key is added to the list we persist into playerprefs,
    /// then the persisted value is loaded and, if the Entity has this datum, written back to playerprefs.
    /// </summary>
    /// <param name="datum_key"> The name of the datum to persist.</param>
    public void SetPersistDatum(string datum_key) {
        InitIfNecessary();
        // Keep a running list of persisted keys
        if (!this.persisted_datums.Contains(datum_key)) {
            this.persisted_datums.Add(datum_key);

            // The stored list is re-read and appended to, not rebuilt from the in-memory set.
            List<string> current_list = this.GetPersistedDatumsList();
            current_list.Add(datum_key);
            this.PersistPersistedDatumsList(current_list);
        }

        // Get our keys now for our persisted key and our original key.
        string persisted_used_key = GetPersistedDatumKey(datum_key);
        // Loading first means a value saved earlier replaces the current one through SetDatum and
        // is then written back unchanged. Only when nothing was saved does the current value get
        // written.
        string persisted_value = LoadPersistedDatum(datum_key);

        // Only rewrite the persisted value if the Entity has this value present.
        if (_data[this.entity_key].ContainsKey(datum_key)) {
            // This requires the entity's data entry to exist under entity_key.
            ArborPlayerPrefs.SetString(persisted_used_key, persisted_value != null ? persisted_value : _data[this.entity_key][datum_key]);
        }
    }

    /// <summary>
    /// <c>LoadPersistedDatum</c> reads a persisted value from playerprefs and, if present, calls SetDatum with it.
    /// The value is returned either way (null if nothing was persisted).
    /// </summary>
    /// <param name="datum_name"> The name of the persisted datum.</param>
    /// <returns></returns>
    string LoadPersistedDatum(string datum_name) {
        string persisted_key = GetPersistedDatumKey(datum_name);
        string value = null;
        if (ArborPlayerPrefs.HasKey(persisted_key)) {
            value = ArborPlayerPrefs.GetString(persisted_key, null);
        }
        if (value != null) {
            // This goes through SetDatum, so interrupts, clamps and change callbacks apply to
            // loaded values.
            SetDatum(datum_name, value);
        }
        return value;
    }
    #endregion
}

/// <summary>
/// <c>EventEntityCreated</c> is published through ArborEventBus when an EntityInfo is created.
/// </summary>
public class EventEntityCreated {
    public EntityInfo entity_info;

    public EventEntityCreated(EntityInfo new_entity) {
        this.entity_info = new_entity;
    }
}

/// <summary>
/// <c>EventEntityDestroyed</c> carries an EntityInfo that has been destroyed.
/// </summary>
public class EventEntityDestroyed {
    public EntityInfo entity_info;

    public EventEntityDestroyed(EntityInfo destroyed_entity) {
        this.entity_info = destroyed_entity;
    }
}
