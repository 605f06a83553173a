/*
 * Base for engine objects whose public read-write properties marked with GameObjectAttributes are
 * saved, copied and compared by scope. Per-type reflection data, including compiled getter and
 * setter delegates, is built into a static cache guarded by one lock. The same lock guards the
 * cache of default-constructed instances used to tell which values are still at default. Objects
 * link to MessageSystem.Singleton on Init, or on Reset when pooled, and unlink in Uninit. For
 * binary IO, BeginWrite and EndWrite back-patch a size field around the object's data, and
 * BeginRead and EndRead read that size and rebuild SerializedData by writing the object again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Attributes;
using CalteRia.BinaryContent;
using CalteRia.Context;
using CalteRia.Messaging;

using System.Xml.Serialization;
using Microsoft.Xna.Framework;

using System.ComponentModel;

namespace CalteRia
{
    [SyrirenSerializable]
    public class SyrirenObject
    {
        /// <summary>
        /// One cached entry per serialized property. It holds the scope and copy-paste flag from
        /// its GameObjectAttributes, plus delegates that read and write the property on an object
        /// passed as object.
        /// </summary>
        public class SyrirenPropertyInfo
        {
            public PropertyInfo Info;
            public GameObjectAttributes.PropertyScope Scope;
            public bool CopyPaste;
            public Action<object, object> SetValue;
            public Func<object, object> GetValue;
        }

        /// <summary>
        /// Per-type cache built by InitReflectionCache. PropertyInfos is ordered by property name,
        /// and PropertyLookup finds the same entries by name.
        /// </summary>
        public class ReflectionCache
        {
            public Dictionary<string, SyrirenPropertyInfo> PropertyLookup = new Dictionary<string, SyrirenPropertyInfo>();
            public List<SyrirenPropertyInfo> PropertyInfos = new List<SyrirenPropertyInfo>();
        }

        /// <summary>
        /// Static and shared by every object. EndRead swaps it to the scope an object was read with
        /// while it rebuilds that object's data, then puts it back.
        /// </summary>
        static private GameObjectAttributes.PropertyScope _serializingScope = GameObjectAttributes.PropertyScope.All;

        public static GameObjectAttributes.PropertyScope SerializingScope
        {
            get
            {
                return _serializingScope;
            }
            set
            {
                _serializingScope = value;
            }
        }

        private int _dataStartPos;

        /// <summary>
        /// Size read by BeginRead. It sizes the SerializedData buffer in EndRead and is the
        /// placeholder BeginWrite writes before EndWrite patches in the real size.
        /// </summary>
        protected int _dataSize;
        /// <summary>Set while the instance data of a scene's objects is read or written; the read-writers then take the instance properties.</summary>
        public static bool SerializingInstances { get; set; }

        /// <summary>Where the object's binary data starts in the stream being written, and its length once read.</summary>
        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public int DataStartPos { get; set; }

        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public int DataSize { get; set; }

        /// <summary>The read-writer the object was read with, which writes its SerializedData back.</summary>
        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public BinaryContent.BinaryReadWriter ReadWriter { get; set; }


        /// <summary>
        /// Bytes rebuilt by EndRead. Uninit clears them, so the next EndRead builds them again.
        /// </summary>
        [NonSerialized]
        public byte[] SerializedData;

        /// <summary>
        /// Scope in force when BeginRead ran. EndRead reuses it so the rebuilt bytes hold the same
        /// properties that were read.
        /// </summary>
        public GameObjectAttributes.PropertyScope SavedDataScope = GameObjectAttributes.PropertyScope.All;

        // Marks if this object is an original one in the level, as opposed
        // to an object added to the level.
        public bool IsBaseSceneObject { get; set; }

        /// <summary>
        /// Set false only by LoseFocus. Init, Reset and RegainFocus set it back to true.
        /// </summary>
        private bool _hasFocus = true;

        public bool HasFocus
        {
            get { return _hasFocus; }
        }

        protected static object _reflectionCacheLock = new object();
        protected static Dictionary<Type, ReflectionCache> _reflectionCache = new Dictionary<Type, ReflectionCache>();
        public bool Initialized { get; private set; }

        private bool isPoolObject = false;

        /// <summary>
        /// 'PoolObject' characteristic for objects instantiated from a pool.
        /// </summary>
        public bool PoolObject
        {
            get { return isPoolObject; }
            set { isPoolObject = value; }
        }

        public bool DisableInstancePropertyChange { get; set; }

        private List<string> _instanceProperties = new List<string>();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Browsable(false)]
        public string InstanceProperties
        {
            get 
            { 
                // Joins the names with commas: ["Pos", "Rot"] gives "Pos,Rot", and an empty list
                // gives an empty string.
                string ret = "";
                foreach (string property in _instanceProperties)
                {
                    if (ret.Length > 0)
                        ret += ",";

                    ret += property;
                }
                return ret;
            }
            set
            { 
                // Splitting an empty string gives a list holding one empty name, not an empty
                // list.
                _instanceProperties = value.Split(',').ToList();
            }
        }

        /// <summary>
        /// Does nothing unless SyrirenContentManager.RawDataMode is set, and does nothing for a
        /// type that is already cached.
        /// </summary>
        static public void InitReflectionCache(Type type)
        {
            if (!SyrirenContentManager.RawDataMode)
                return;

            bool containsKey;
            lock (_reflectionCacheLock)
                containsKey = _reflectionCache.ContainsKey(type);

            // The cache is built outside the lock, so two callers for the same new type may each
            // build one; the later store is the one kept.
            if (!containsKey)
            {
                ReflectionCache cache = new ReflectionCache();
                List<SyrirenPropertyInfo> infos = new List<SyrirenPropertyInfo>();
                foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
                {
                    GameObjectAttributes att = (GameObjectAttributes)Attribute.GetCustomAttribute(p, typeof(GameObjectAttributes), true);

                    // Only properties with a getter, a setter and the attribute are cached. The
                    // attribute lookup includes inherited attributes.
                    if (att != null && p.CanRead && p.CanWrite)
                    {
                        SyrirenPropertyInfo ppi = new SyrirenPropertyInfo();
                        ppi.Info = p;

                        if (att != null)
                        {
                            ppi.Scope = att.Scope;
                            ppi.CopyPaste = att.CopyPastePolicy == GameObjectAttributes.CopyPastePolicies.Included;
                        }
                        else
                        {
                            ppi.Scope = GameObjectAttributes.PropertyScope.Instance;
                            ppi.CopyPaste = false;
                        }

                        infos.Add(ppi);
                    }
                }

                // Both collections hold the same entry objects, so the delegates set in the loop
                // below are also seen through PropertyLookup.
                cache.PropertyInfos = infos.OrderBy(x => x.Info.Name).ToList();
                cache.PropertyLookup = infos.ToDictionary(k => k.Info.Name, v => v);
                foreach (SyrirenPropertyInfo p in cache.PropertyInfos)
                {
                    p.GetValue = GetGetMethod(p.Info);
                    p.SetValue = GetSetMethod(p.Info);
                }

                lock (_reflectionCacheLock)
                    _reflectionCache[type] = cache;
            }
        }

        /// <summary>
        /// Compiles, once per property, an expression that casts the object argument to the
        /// reflected type, reads the property and boxes the result. A static getter ignores the
        /// argument.
        /// </summary>
        static private System.Func<object, object> GetGetMethod(PropertyInfo propertyInfo)
        {
            if (!propertyInfo.CanRead)
                return null;

            var paramExpression = System.Linq.Expressions.Expression.Parameter(typeof(object), "instance");

            return System.Linq.Expressions.Expression.Lambda<Func<object, object>>
                (
                    System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(propertyInfo.GetGetMethod(true).IsStatic ? null : System.Linq.Expressions.Expression.Convert(paramExpression, propertyInfo.ReflectedType), propertyInfo), typeof(object)),
                    paramExpression
                ).Compile();
        }

        /// <summary>
        /// Compiles a setter taking (object, value) that casts both arguments, to the reflected
        /// type and to the property type, before calling the public set accessor. A value of
        /// another type throws InvalidCastException when the setter is called.
        /// </summary>
        static private Action<object, object> GetSetMethod(PropertyInfo prop)
        {
            var targetType = prop.ReflectedType;
            var propType = prop.PropertyType;
            var setMethod = prop.GetSetMethod();
            var objectParameter = System.Linq.Expressions.Expression.Parameter(typeof(object), "obj");
            var valParameter = System.Linq.Expressions.Expression.Parameter(typeof(object), "val");
            var unboxedObject = System.Linq.Expressions.Expression.Convert(objectParameter, targetType);
            var unboxedVal = System.Linq.Expressions.Expression.Convert(valParameter, propType);
            return System.Linq.Expressions.Expression.Lambda<Action<object, object>>(System.Linq.Expressions.Expression.Call(unboxedObject, setMethod, unboxedVal), objectParameter, valParameter).Compile();
        }

        //
        // Accessors
        //

        public List<PropertyData> GetProperties(GameObjectAttributes.PropertyScope category, bool forXMLSaving)
        {
            return GetProperties(category, forXMLSaving, false);
        }

        /// <summary>
        /// For copying, only properties whose policy is Included are kept, and values still at
        /// default are kept too.
        /// </summary>
        public List<PropertyData> GetPropertiesForCopy(GameObjectAttributes.PropertyScope category)
        {
            return GetProperties(category, false, true);
        }

        /// <summary>
        /// The values of the read-write properties marked with GameObjectAttributes whose scope
        /// meets the category, ordered by name. For saving, values still at their default are
        /// left out; for copy and paste, properties that copy and paste excludes are left out.
        /// </summary>
        public List<PropertyData> GetProperties(GameObjectAttributes.PropertyScope category, bool forXMLSaving, bool forCopyPaste)
        {
            List<PropertyData> properties = new List<PropertyData>();
            foreach (PropertyInfo p in GetSerializedProperties(GetType()))
            {
                GameObjectAttributes att = (GameObjectAttributes)Attribute.GetCustomAttribute(p, typeof(GameObjectAttributes), true);
                // Skips properties whose scope shares no flag bit with the requested category.
                if ((att.Scope & category) == 0)
                    continue;

                if (forCopyPaste && att.CopyPastePolicy != GameObjectAttributes.CopyPastePolicies.Included)
                    continue;

                object value = p.GetValue(this);
                // Only when saving are values equal to the recorded default or the type default
                // left out of the list.
                if (forXMLSaving && IsPropertyValueAtDefault(p, value))
                    continue;

                properties.Add(new PropertyData(p, value));
            }
            return properties;
        }

        /// <summary>
        /// Returns public instance properties, inherited ones included, that can be read and
        /// written, take no index and carry GameObjectAttributes. They are ordered by name with the
        /// default string comparer, and callers rely on the attribute being present.
        /// </summary>
        static IEnumerable<PropertyInfo> GetSerializedProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && Attribute.IsDefined(p, typeof(GameObjectAttributes), true))
                .OrderBy(p => p.Name);
        }

        /// <summary>
        /// Set by InitDefaultPropertyValues. While it is null, defaults come from a freshly
        /// constructed instance of the type.
        /// </summary>
        private Dictionary<string, object> _defaultPropertyValues;
        static Dictionary<Type, object> _defaultInstances = new Dictionary<Type, object>();

        /// <summary>
        /// Compares with the value recorded by InitDefaultPropertyValues, or else with the value a
        /// newly made object of the same type has.
        /// </summary>
        public bool IsPropertyValueAtDefault(PropertyInfo property, object value)
        {
            object defaultValue;
            if (_defaultPropertyValues != null)
            {
                // A property with no recorded default counts as changed.
                if (!_defaultPropertyValues.TryGetValue(property.Name, out defaultValue))
                    return false;
            }
            else
            {
                object defaultInstance = GetDefaultInstance(GetType());
                // Types without a public parameterless constructor, or whose constructor threw,
                // have no default instance, so every value counts as changed.
                if (defaultInstance == null)
                    return false;
                defaultValue = property.GetValue(defaultInstance);
            }
            // Uses object.Equals, so reference-typed values without their own Equals match only
            // when they are the same instance.
            return Equals(defaultValue, value);
        }

        static object GetDefaultInstance(Type type)
        {
            lock (_reflectionCacheLock)
            {
                // A construction that fails with TargetInvocationException is cached as null and
                // not retried. The constructor runs while the lock is held.
                if (!_defaultInstances.TryGetValue(type, out object instance))
                {
                    try
                    {
                        instance = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
                    }
                    catch (TargetInvocationException)
                    {
                        instance = null;
                    }
                    _defaultInstances[type] = instance;
                }
                return instance;
            }
        }

        public void SendMessage(SyrirenObject recipient, int messageType, MessageExtraInfo param)
        {
            // Shorthand that passes false for both sendOverNetwork and reliable.
            SendMessage(recipient, messageType, param, false, false);
        }

        public void SendMessage(SyrirenObject recipient, int messageType, MessageExtraInfo param, bool sendOverNetwork, bool reliable)
        {
            MessageSystem.Singleton.SendMessageTo(this, recipient, messageType, param, sendOverNetwork, reliable);
        }

        /// <summary>
        /// Broadcasts through MessageSystem instead of sending to one recipient. This overload
        /// passes false for network and reliability.
        /// </summary>
        public void SendMessageAll(int messageType, MessageExtraInfo param)
        {
            MessageSystem.Singleton.SendMessage(this, messageType, param, false, false);
        }

        public void SendMessageAll(int messageType, MessageExtraInfo param, bool sendOverNetwork, bool reliable)
        {
            MessageSystem.Singleton.SendMessage(this, messageType, param, sendOverNetwork, reliable);
        }

        public virtual bool ShouldProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
        {
            return true;
        }

        public virtual void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
        {

        }

        /// <summary>
        /// Pooled objects skip linking here because Reset links them; every other object links on
        /// each Init.
        /// </summary>
        public virtual void Init()
        {
            _hasFocus = true;
            Initialized = true;

            if (!PoolObject)
                AddMessageLinks();
        }

        /// <summary>
        /// For pooled objects, each Reset links messages again. Uninit's UnlinkAll is what removes
        /// those links.
        /// </summary>
        public virtual void Reset()
        {
            _hasFocus = true;

            if (PoolObject)
                AddMessageLinks();
        }

        protected virtual void AddMessageLinks()
        {
        }

        public virtual void Uninit()
        {
            // Removes every message link, then drops the rebuilt bytes so the next EndRead makes
            // them again.
            UnlinkAllMessages();

            SerializedData = null;
            Initialized = false;
        }

        protected void LinkMessage(int messageType)
        {
            MessageSystem.Singleton.Link(messageType, this);
        }

        protected void UnlinkMessage(int messageType)
        {
            MessageSystem.Singleton.Unlink(messageType, this);
        }

        protected void UnlinkAllMessages()
        {
            MessageSystem.Singleton.UnlinkAll(this);
        }

        public virtual void RegainFocus()
        {
            _hasFocus = true;
        }

        /// <summary>
        /// Called by the BGraphEncounterSlot this brick is in once the player is
        /// back within a the slot. Use this instead of RegainFocus where a call
        /// to GetCurrent will not point to the correct slot.
        /// </summary>
        public virtual void PostRegainFocus()
        {
        }

        public virtual void LoseFocus()
        {
            _hasFocus = false;
        }

        public virtual void ValidateSetup(ContextValidator validator)
        {
        }

        // IO
        public void BeginRead(BinaryReader reader)
        {
            // Captures the current static scope along with the size, so EndRead can rebuild under
            // it even if the scope changes in between.
            SavedDataScope = SerializingScope;

            _dataSize = reader.ReadInt32();
        }

        public void EndRead(BinaryReader reader)
        {
            // If the data isn't there yet, get it.
            if (SerializedData == null)
            {
                // The buffer is fixed at _dataSize. The MemoryStream over it can't grow, so
                // writing more bytes than that throws.
                SerializedData = new byte[_dataSize];

                if (_dataSize > 0)
                {
                    // SerializingScope is static, so it is swapped to this object's read scope for
                    // the write and restored afterwards.
                    GameObjectAttributes.PropertyScope storeScope = SerializingScope;
                    SerializingScope = SavedDataScope;

                    using (BinaryWriter tempWriter = new BinaryWriter(new MemoryStream(SerializedData)))
                    {
                        // The read-writer registered for the object's runtime type writes it into
                        // the buffer and then finishes the write.
                        BinaryReadWriter classReadWriter = BinaryContentManager.Singleton.FindReadWriterForClassType(GetType());
                        classReadWriter.Write(tempWriter, this, false);
                        classReadWriter.EndWrite(tempWriter, this);
                    }

                    SerializingScope = storeScope;
                }
            }
        }

        /// <summary>
        /// Must be paired with EndWrite on the same writer over a seekable stream.
        /// </summary>
        public void BeginWrite(BinaryWriter writer)
        {
            // Save position of size data so we can fix it later
            _dataStartPos = (int)writer.BaseStream.Position;

            // Write default size to stream
            writer.Write(_dataSize);
        }

        /// <summary>
        /// Example: BeginWrite at position 100 writes a 4-byte placeholder, 60 bytes of data
        /// follow, and the stream is at 164. sz is then 64, which counts the size field. It is
        /// written at 100, and the position returns to 164.
        /// </summary>
        public void EndWrite(BinaryWriter writer)
        {
            // Record size we've written and put it back in the stream
            int sz = (int)writer.BaseStream.Position - _dataStartPos;

            writer.BaseStream.Position = _dataStartPos;
            writer.Write(sz);
            writer.BaseStream.Position = _dataStartPos + sz;
        }

        /// <summary>
        /// Records the current property values as this object's defaults (a base scene's object:
        /// a scene built on it then saves only what it changed). Without forceResetValues, values
        /// already recorded are kept.
        /// </summary>
        public void InitDefaultPropertyValues(bool forceResetValues)
        {
            // Without forceResetValues, the first recording is kept, so later edits still show as
            // changes.
            if (_defaultPropertyValues != null && !forceResetValues)
                return;

            _defaultPropertyValues = new Dictionary<string, object>();
            foreach (PropertyInfo p in GetSerializedProperties(GetType()))
            {
                _defaultPropertyValues[p.Name] = p.GetValue(this);
            }
        }
    }
}
