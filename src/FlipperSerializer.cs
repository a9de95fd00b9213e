/*
 * Converts game objects to and from files in two formats: plain BSON through Newtonsoft's
 * BsonWriter and BsonReader, and JSON text that carries a type name on every object, optionally
 * passed through Crypt.SimpleXOREncryptionDecryption with the shared key. Each writer has its own
 * reader: SerializeToFile pairs with Deserialize<T>, and SerializeToFileWithPolyMorphism pairs
 * with DeserializePolymorphism<T>, which must be given the same useEncryption flag. On the JSON
 * read side, every type name goes through GameTypesBinder, which refuses anything outside a fixed
 * set of types. GetByteArrayFromFileStream turns a file stream into the byte array that both
 * readers take.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;

namespace Briteto
{
    /// <summary>
    /// Serialisation/Deserialisation methods
    /// </summary>
    public static class FlipperSerializer
    {
        /// <summary>
        /// The JSON writer and the JSON reader both use this value, so a file written with
        /// encryption reads back only while both sides share it.
        /// </summary>
        private const int ENCRYPTION_KEY = 130;

        /// <summary>
        /// Serialises an object to the stated file stream as BSON.
        /// </summary>
        /// <param name="fileStream">Stream of the target file</param>
        public static void SerializeToFile(object objectToSerialize, FileStream fileStream)
        {
            // Closing the BsonWriter also closes the caller's FileStream, because Newtonsoft's
            // CloseOutput is on by default, so the stream cannot be written again after this call.
            using (BsonWriter writer = new BsonWriter(fileStream))
            {
                JsonSerializer jSerializer = new JsonSerializer();

                // No type names are written, so reading the data back rebuilds only the declared
                // types of T and its members, not derived classes.
                jSerializer.Serialize(writer, objectToSerialize);
                writer.Close();
            }
        }

        /// <summary>
        /// Serialises an object to the stated file filestream as JSON including type names.
        /// </summary>
        public static void SerializeToFileWithPolyMorphism(object objectToSerialize, FileStream fileStream, bool useEncryption = false)
        {
            // Assume all Types are to be serialized
            JsonSerializerSettings jSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All
            };
            
            // TypeNameHandling.All adds a "$type" entry for every object and collection;
            // DeserializePolymorphism needs these entries to rebuild derived classes, and its
            // binder checks each one.
            string outputString = JsonConvert.SerializeObject(objectToSerialize, Formatting.None, jSettings);

            if(useEncryption)
            {
                // The whole JSON text is transformed before it is written, and the reader undoes
                // this only when it is called with useEncryption set to true.
                outputString = Crypt.SimpleXOREncryptionDecryption(outputString, ENCRYPTION_KEY);
            }

            // Closing the StreamWriter also closes fileStream; the text is written as UTF-8 by
            // default, which matches what the default StreamReader in DeserializePolymorphism
            // reads.
            using (StreamWriter sWriter = new StreamWriter(fileStream))
            {
                sWriter.Write(outputString);
                sWriter.Close();
            }
        }

        /// <summary>
        /// Deserialises a stream to an object. Typically BSON
        /// </summary>
        /// <param name="serializedData">Data that is already serialised (Byte Array)</param>
        public static T Deserialize<T>(byte[] serializedData)
        {
            T objectToDeserialise;

            using (MemoryStream mStream = new MemoryStream(serializedData))
            {
                using (BsonReader reader = new BsonReader(mStream))
                {
                    JsonSerializer jSerializer = new JsonSerializer();

                    // Data written by SerializeToFile round-trips here; JSON text, plain or
                    // XOR-transformed, does not, because BsonReader expects binary BSON.
                    objectToDeserialise = jSerializer.Deserialize<T>(reader);

                    reader.Close();
                }

                mStream.Close();
            }

            return objectToDeserialise;
        }

        /// <summary>
        /// Deserialises a fileStream to an object. Typically BSON
        /// </summary>
        /// <param name="serializedDataStream">Stream holding data that is already serialised</param>
        public static T Deserialize<T>(FileStream serializedDataStream)
        {
            // Reads from the stream's current position to its end, so a stream that has already
            // been read yields an empty array.
            byte[] serializedData = GetByteArrayFromFileStream(serializedDataStream);

            return Deserialize<T>(serializedData);
        }

       /// <summary>
       /// Deserialises an object using default Json System that allows derived Classes
       /// </summary>
       /// <param name="serializedData">Data that is already serialised (Byte Array)</param>
        public static T DeserializePolymorphism<T>(byte[] serializedData, bool useEncryption = false)
        {
            T objectToDeserialise;
            string fileString;
            using (MemoryStream mStream = new MemoryStream(serializedData))
            {
                using (StreamReader sReader = new StreamReader(mStream))
                {
                    // The whole byte array is decoded to text first, because both the XOR step and
                    // JsonConvert work on strings.
                    fileString = sReader.ReadToEnd();

                    if (useEncryption)
                    {
                        fileString = Crypt.SimpleXOREncryptionDecryption(fileString, ENCRYPTION_KEY);
                    }

                    // Uses the same TypeNameHandling as the writer, so "$type" entries are
                    // honoured, and each such name goes through GameTypesBinder before any
                    // instance is created.
                    JsonSerializerSettings jSettings = new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.All,
                        SerializationBinder = new GameTypesBinder()
                    };

                    objectToDeserialise = JsonConvert.DeserializeObject<T>(fileString, jSettings);

                    sReader.Close();
                }

                mStream.Close();
            }

            return objectToDeserialise;
        }

        /// <summary>
        /// Resolves only the types that the game's own files name: the game's classes, and arrays,
        /// lists and dictionaries of them or of built-in values. Any other type name is refused.
        /// </summary>
        private class GameTypesBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// Json.NET calls this for each "$type" name. A refused type throws
            /// JsonSerializationException, which ends the whole DeserializePolymorphism call rather
            /// than skipping that one value.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The default binder resolves the name first and throws on its own when no such
                // type can be loaded.
                Type type = base.BindToType(assemblyName, typeName);
                if (!IsGameType(type))
                {
                    throw new JsonSerializationException("Type '" + typeName + ", " + assemblyName + "' is not a type of the game's files.");
                }
                return type;
            }

            /// <summary>
            /// Recurses through array element types and generic arguments. For example,
            /// List&lt;Dictionary&lt;string, int&gt;&gt; passes, while HashSet&lt;int&gt;, int?
            /// (Nullable&lt;&gt;) and any other generic definition are refused, even generics
            /// declared in the game's own assembly.
            /// </summary>
            private static bool IsGameType(Type type)
            {
                if (type.IsArray)
                {
                    return IsGameType(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    return (definition == typeof(List<>) || definition == typeof(Dictionary<,>)) && type.GetGenericArguments().All(IsGameType);
                }
                // A leaf type passes when it is declared in the same assembly as
                // FlipperSerializer, is primitive (int, float, bool and so on), or is string;
                // decimal and DateTime are not primitive, so they fail.
                return type.Assembly == typeof(FlipperSerializer).Assembly || type.IsPrimitive || type == typeof(string);
            }
        }

        public static byte[] GetByteArrayFromFileStream(FileStream fileStream)
        {
            // Copies the stream in 16 KB chunks until Read returns 0 at the end of the stream; the
            // stream is neither rewound nor closed here.
            byte[] readBuffer = new byte[16384];
            using (MemoryStream ms = new MemoryStream())
            {
                int bytesRead;
                while ((bytesRead = fileStream.Read(readBuffer, 0, readBuffer.Length)) > 0)
                {
                    ms.Write(readBuffer, 0, bytesRead);
                }

                return ms.ToArray();
            }
        }
    }
}
