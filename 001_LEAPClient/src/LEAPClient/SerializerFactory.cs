/*
 * Chooses the serializer for a value: NullSerializer for null, otherwise an entry looked up by the
 * value's short type name, falling back to ObjectSerializer.
 */
using System;
using System.Collections;

namespace LEAPClient
{
    /// <summary>
    /// serializers is never filled in this code, so every non-null value gets ObjectSerializer.
    /// </summary>
    public  class SerializerFactory
    {
        /// <summary>
        /// Keyed by Type.Name, so types with the same short name in different namespaces would
        /// share one entry.
        /// </summary>
        static Hashtable serializers = new Hashtable();
        static ISerializer nullSerializer;
        static ISerializer defaultSerializer;
	
        /// <summary>
        /// Both shared instances are created once and reused for every call; neither keeps any
        /// fields.
        /// </summary>
        static SerializerFactory()
        {
            nullSerializer = new NullSerializer();
		    defaultSerializer = new ObjectSerializer();
        }
	
        public static ISerializer getSerializer(Object obj)
        {
            if(obj==null){return nullSerializer;}
            if (serializers.ContainsKey(obj.GetType().Name))
            {
                return serializers[obj.GetType().Name] as ISerializer;
            }
            return defaultSerializer;
        }
	
    }
}
