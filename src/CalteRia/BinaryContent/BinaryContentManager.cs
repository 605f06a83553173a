/*
 * Turns objects into binary files and back by dispatching to BinaryReadWriter instances, each
 * cached once per read/writer type. Read expects the data to begin with a read/writer type name.
 * It resolves that name through ReadTypeReader and FindCreateReadWriter, then runs Read and
 * EndRead on the chosen instance. Saving takes the read/writer either from an explicit read/writer
 * type or from the object's class via the linked-type map. That map is filled from scanned
 * assemblies and, for closed generic types, from read/writers built on demand out of
 * SyrirenSerializers.dll. Load and the file Save switch SyrirenObject.SerializingScope to Template
 * and restore it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CalteRia.Context;
using CalteRia.Attributes;
using CalteRia.Helper;
using System.Linq;

namespace CalteRia.BinaryContent
{
	/// <summary>
	/// Keeps one shared BinaryReadWriter instance per read/writer type, and maps each content type
	/// to the read/writer type that handles it. Read/writers in SyrirenSerializers.dll are loaded on
	/// the first lookup.
	/// </summary>
	public class BinaryContentManager
	{
		/// <summary>
		/// Stays null until SyrirenSerializers.dll loads; LoadSyrirenSerializers treats null as the
		/// signal to try again.
		/// </summary>
		Assembly								_syrirenSerializerAssembly = null;
		static BinaryContentManager				_singleton;
		Dictionary<Type, BinaryReadWriter>		_readWriters					= new Dictionary<Type, BinaryReadWriter>();
		/// <summary>
		/// Maps a content type, as reported by a read/writer's LinkedType, to the read/writer type
		/// whose cached instance in _readWriters handles it.
		/// </summary>
		Dictionary<Type, Type>					_readWriterTypesByLinkedType	= new Dictionary<Type, Type>();

		public BinaryContentManager()
		{
			// Only editor mode registers read/writers from the whole assembly list up front.
			// Otherwise they come from SyrirenSerializers.dll or are created on demand.
			if (ContextManager.Singleton.EditorMode)
			{
				foreach (Assembly asm in ContextManager.GetAssemblyList())
				{					
					AddAssemblyReadWriters(asm);
				}
			}
		}

		/// <summary>
		/// Created on first access, so the value of ContextManager.Singleton.EditorMode at that
		/// moment decides whether every listed assembly is scanned up front.
		/// </summary>
		public static BinaryContentManager Singleton
		{
			get
			{
				
				if(_singleton == null)
				{
					_singleton = new BinaryContentManager();
				}
				return _singleton;
			}
		}

		/// <summary>
		/// Forwards Reset to every cached instance; the instances themselves stay registered.
		/// </summary>
		public void Reset()
		{
			foreach(BinaryReadWriter readWriter in _readWriters.Values)
			{
				readWriter.Reset();
			}
		}

		/// <summary>
		/// Builds one instance with the parameterless constructor for each concrete, non-generic
		/// BinaryReadWriter subclass not yet cached. Scanning the same assembly twice adds nothing,
		/// and generic read/writers are left to FindReadWriterForClassType.
		/// </summary>
		private void AddAssemblyReadWriters(Assembly asm)
		{
			foreach ( Type t in Helpers.GetLoadableTypes(asm) )
			{
				if (_readWriters.ContainsKey(t) == false && t.IsSubclassOf(typeof(BinaryReadWriter)) && !t.IsGenericType && !t.IsAbstract)
				{
					BinaryReadWriter readWriter	= (BinaryReadWriter)Activator.CreateInstance(t);
					_readWriters[t] = readWriter;
					
					Type linkedType = readWriter.LinkedType();
					if(linkedType != null)
					{
						// If two read/writers report the same linked type, the one registered last
						// wins the mapping.
						_readWriterTypesByLinkedType[linkedType] = t;
					}
				}
			}
		}

		/// <summary>
		/// Runs at the start of every lookup. When loading fails the field stays null, so each
		/// later lookup reads the file again and prints the error again.
		/// </summary>
		private void LoadSyrirenSerializers()
		{
			if (_syrirenSerializerAssembly == null)
			{
				try
				{
					// The relative path is resolved against the process's current directory.
					byte[] data		= File.ReadAllBytes("SyrirenSerializers.dll");					
					_syrirenSerializerAssembly = AppDomain.CurrentDomain.Load(data);
					AddAssemblyReadWriters(_syrirenSerializerAssembly);
				}
				catch (Exception e)
				{
                    Console.Write("Could not load SyrirenSerializers.dll: {0}", e);
				}
			}
		}

		public object Load(Stream stream)
		{
			object obj = null;

			// Disposing this BinaryReader also closes the stream passed in, so callers cannot
			// reuse it after Load returns.
			using (BinaryReader reader = new BinaryReader(stream))
			{
				GameObjectAttributes.PropertyScope origScope = SyrirenObject.SerializingScope;
				SyrirenObject.SerializingScope = GameObjectAttributes.PropertyScope.Template;
				obj = Read(reader);
				SyrirenObject.SerializingScope = origScope;
			}
			return obj;
		}

		/// <summary>
		/// The result is whatever object the read/writer assigned through the ref parameter, or
		/// null if it assigned none.
		/// </summary>
		public object Read(BinaryReader reader)
		{
			object obj = null;
			BinaryReadWriter readWriter = ReadTypeReader(reader);
			readWriter.Read(reader, ref obj);
			readWriter.EndRead(reader, ref obj);
			return obj;
		}

        /// <summary>
        /// Returns null when nothing is mapped for t and t is not a closed generic type marked with
        /// SyrirenSerializedGenericAttribute. In that case the file Save throws and the writer Save
        /// writes nothing.
        /// </summary>
        public BinaryReadWriter FindReadWriterForClassType(Type t)
        {
			LoadSyrirenSerializers();

            BinaryReadWriter readWriter = null;
			Type readWriterType;
            _readWriterTypesByLinkedType.TryGetValue(t, out readWriterType);
            if (readWriterType != (Type)null)
            {
                _readWriters.TryGetValue(readWriterType, out readWriter);
            }

            if (readWriterType == (Type)null && t.IsGenericType && !t.IsGenericTypeDefinition)
            {
                // For a closed generic type with no registered read/writer, the name is built from
                // the type name and arity. Example: Pair`2 maps to
                // SyrirenSerializer.PairReadWriter`2, closed over the same type arguments and then
                // cached.
                SyrirenSerializedGenericAttribute attr = t.GetCustomAttributes(typeof(SyrirenSerializedGenericAttribute), false).FirstOrDefault() as SyrirenSerializedGenericAttribute;                
                if (attr != null)
                {
                    string[] genericParams = t.Name.Split(new char[] { '`' });
                    string serializerTypeName = "SyrirenSerializer." + genericParams[0] + "ReadWriter`"+ genericParams[1];
                    Type staticGenericDef = _syrirenSerializerAssembly.GetType(serializerTypeName);

                    Type[] genericTypeParams = t.GetGenericArguments();
                    Type concreteSerializerType = staticGenericDef.MakeGenericType(genericTypeParams);

                    readWriter = (BinaryReadWriter)Activator.CreateInstance(concreteSerializerType);
                    
                    Type linkedType = readWriter.LinkedType();
                    // Both maps are filled, so the next lookup for the same closed type takes the
                    // direct path above.
                    _readWriterTypesByLinkedType[linkedType] = concreteSerializerType;
                    _readWriters[concreteSerializerType] = readWriter;
                }
                
            }

            return readWriter;
        }

		/// <summary>
		/// Reads the length-prefixed read/writer type name and returns the shared instance for it.
		/// A name that Helpers.GetType does not resolve is looked up in SyrirenSerializers.dll, and
		/// a name still unresolved throws.
		/// </summary>
		public BinaryReadWriter ReadTypeReader(BinaryReader reader)
		{
			LoadSyrirenSerializers();

			string s = reader.ReadString();
			Type type = Helpers.GetType(s);
            if (type == null && _syrirenSerializerAssembly != null)
            {
                type = _syrirenSerializerAssembly.GetType(s);
            }

            if (type != null)
			{
				return FindCreateReadWriter(type);
			}

			throw new NotImplementedException(String.Format(string.Format("Reader for type {0} not found. {1} readers loaded. Assembly present={2}", s, _readWriters.Count, _syrirenSerializerAssembly!=null)));
		}

        /// <summary>
        /// Writes to a file with the same directory and base name but the extension .pbn, so
        /// data/level1.xml becomes data/level1.pbn. Returns the dependency strings the read/writer
        /// reports, with empty entries removed.
        /// </summary>
        public List<string> Save(string filename, object obj, Type binaryWriterType)
        {
            string saveFileName = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + ".pbn");
            
            // A missing directory is created. An existing file is deleted because File.OpenWrite
            // does not truncate, so a shorter new file would otherwise keep the old file's
            // trailing bytes.
            if(!string.IsNullOrEmpty(Path.GetDirectoryName(saveFileName)) && !Directory.Exists(Path.GetDirectoryName(saveFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(saveFileName));
            }
            else if(File.Exists(saveFileName))
            {
                File.Delete(saveFileName);
            }

            
            BinaryReadWriter readWriter = null;
            List<string> itemDependancies = new List<string>();
            if (binaryWriterType == null)
			{
                readWriter = FindReadWriterForClassType(obj.GetType());
            }
            else
            {
                readWriter = FindCreateReadWriter(binaryWriterType);
            }

            if (readWriter != null)
            {
                GameObjectAttributes.PropertyScope origScope = SyrirenObject.SerializingScope;
                SyrirenObject.SerializingScope = GameObjectAttributes.PropertyScope.Template;

                using (BinaryWriter writer = new BinaryWriter(File.OpenWrite(saveFileName)))
                {
                    readWriter.Write(writer, obj, true);
                    readWriter.EndWrite(writer, obj);
                    itemDependancies = readWriter.GetDependencies(obj);
                    itemDependancies.RemoveAll(x => x == "");
                }

                SyrirenObject.SerializingScope = origScope;
            }
			else
            {
                throw new NotSupportedException(obj.GetType().ToString() + " no way to binarize.");
            }
			return itemDependancies;
        }

		/// <summary>
		/// Same dispatch as the file Save but into the caller's writer, without changing
		/// SerializingScope and without an error when no read/writer is found.
		/// </summary>
		public void Save(BinaryWriter writer, object obj, Type binaryWriterType)
		{
			BinaryReadWriter readWriter = null;
			if (binaryWriterType == null)
			{
				readWriter = FindReadWriterForClassType(obj.GetType());
			}
			else
			{
				readWriter = FindCreateReadWriter(binaryWriterType);
			}

			if (readWriter != null)
			{
				readWriter.Write(writer, obj, true);
				readWriter.EndWrite(writer, obj);
			}
		}

        /// <summary>
        /// Creates the instance on first request. Unlike AddAssemblyReadWriters, this adds nothing
        /// to the linked-type map, so a read/writer created here is not found by
        /// FindReadWriterForClassType.
        /// </summary>
        public BinaryReadWriter FindCreateReadWriter(Type binaryWriterType)
        {
			LoadSyrirenSerializers();

			if (!_readWriters.ContainsKey(binaryWriterType))
            {
                _readWriters.Add(binaryWriterType, (BinaryReadWriter)Activator.CreateInstance(binaryWriterType));
            }

            if (_readWriters.ContainsKey(binaryWriterType))
            {
                return _readWriters[binaryWriterType];
            }
            throw new NotImplementedException(string.Format("Type {0} not found. {1} readers loaded. Assembly present={2}", binaryWriterType.FullName, _readWriters.Count, _syrirenSerializerAssembly != null));
		}
	}
}
