using System;
using System.Collections.Generic;

namespace Briteto
{
    /// <summary>
    /// A dictionary that the save and data files can hold: Json.NET reads and writes it as a
    /// plain JSON object of key/value pairs (with "$type" first when type names are written), so
    /// ItemSets.json is { "set_001": { ... }, "set_002": { ... } }.
    /// Derive a concrete class from it (CharacterCustomisationItemSets, SoundDictionary) so the
    /// type has a name in those files.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
