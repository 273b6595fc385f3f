/*
 * Binary serialization helpers built on BinaryFormatter. CloneManager makes a deep copy by
 * round-tripping an object through memory. SerializeManager writes an object to a file and reads
 * it back, accepting only the types DataTypesBinder allows. Both file methods report failure as
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace CommonData
{
	public static class CloneManager
	{
		/// <summary>
		/// Clone a new instance of same object 
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="instance"></param>
		/// <returns></returns>
		public static T Clone<T>(T instance) where T : class
		{
			// Every object in the graph must be serializable; otherwise the exception reaches the
			// caller. Unlike Deserialize, this copy applies no type binder.
			using (MemoryStream memStream = new MemoryStream())
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(memStream, instance);
				// Rewinds the stream so Deserialize reads what was just written from its start.
				memStream.Seek(0, SeekOrigin.Begin);
				return binaryFormatter.Deserialize(memStream) as T;
			}
		}


	}

    /// <summary>
    /// classisch serialisation / deserialisation.
    /// 
    /// 
    /// </summary>
    public class SerializeManager
    {
        /// <summary>
        /// FileMode.Create truncates an existing file first. A null obj or a failed serialization
        /// therefore leaves an empty or partial file and returns false.
        /// </summary>
        public static bool Serialize(object obj, string filename)
        {
            bool retVal = false;

            try
            {
                using (FileStream fs =
                    new FileStream(filename, FileMode.Create))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    try
                    {
                        if (obj != null)
                        {
                            formatter.Serialize(fs, obj);
                            retVal = true;
                        }
                    }
                    catch { }
                    finally { fs.Close(); }

                }
            }
            catch { }
            return retVal;
        }

        /// <summary>
        /// Returns true only when a non-null object came back. A missing file, unreadable data or a
        /// refused type all give false with obj null.
        /// </summary>
        public static bool Deserialize(string filename, out object obj)
        {
            bool retVal = false;
            obj = null;
            try
            {
                using (FileStream fs =
                  new FileStream(filename, FileMode.Open))
                {

                    try
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new DataTypesBinder();
                        obj = formatter.Deserialize(fs);
                        if (obj != null)
                            retVal = true;
                    }
                    catch { }
                    finally { fs.Close(); }
                }
            }
            catch { }
            return retVal;
        }

        /// <summary>
        /// A file may be replaced, so only data types are bound: primitives, strings, enums,
        /// arrays and System.Collections.Generic collections of them, and the types of this
        /// assembly. Any other type refuses the whole file.
        /// </summary>
        private sealed class DataTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the type from its assembly-qualified name. Throwing here stops the whole
            /// deserialization, so one disallowed type rejects the entire file.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsDataType(type))
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }

            /// <summary>
            /// Recurses through array element types and generic arguments. List&lt;int[]&gt; is
            /// checked as int[] and then int, and finally as the open List&lt;&gt;. The two
            /// assembly checks accept System.Collections.Generic only from the assemblies that hold
            /// List&lt;&gt; and LinkedList&lt;&gt;.
            /// </summary>
            private static bool IsDataType(Type type)
            {
                if (type.IsArray)
                    return IsDataType(type.GetElementType());
                if (type.IsGenericType)
                {
                    foreach (Type argument in type.GetGenericArguments())
                        if (!IsDataType(argument))
                            return false;
                    type = type.GetGenericTypeDefinition();
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan)
                    || (type.Namespace == "System.Collections.Generic"
                        && (type.Assembly == typeof(List<>).Assembly || type.Assembly == typeof(LinkedList<>).Assembly))
                    || type.Assembly == typeof(SerializeManager).Assembly;
            }
        }
    }
}
