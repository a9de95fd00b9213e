using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Briteto
{
    /// <summary>
    /// Serialisation/Deserialisation methods
    /// </summary>
    public static class FlipperSerializer
    {
        private const int ENCRYPTION_KEY = 130;

        /// <summary>
        /// Serialises an object to the stated file stream as BSON.
        /// </summary>
        /// <param name="fileStream">Stream of the target file</param>
        public static void SerializeToFile(object objectToSerialize, FileStream fileStream)
        {
            using (BsonWriter writer = new BsonWriter(fileStream))
            {
                JsonSerializer jSerializer = new JsonSerializer();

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
            JsonSerializerSettings jSetions = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All
            };
            
            string outputString = JsonConvert.SerializeObject(objectToSerialize, Formatting.None, jSetions);

            if(useEncryption)
            {
                outputString = Crypt.SimpleXOREncryptionDecryption(outputString, ENCRYPTION_KEY);
            }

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
                    fileString = sReader.ReadToEnd();

                    if (useEncryption)
                    {
                        fileString = Crypt.SimpleXOREncryptionDecryption(fileString, ENCRYPTION_KEY);
                    }

                    JsonSerializerSettings jSetions = new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.All
                    };

                    objectToDeserialise = JsonConvert.DeserializeObject<T>(fileString, jSetions);

                    sReader.Close();
                }

                mStream.Close();
            }

            return objectToDeserialise;
        }

        public static byte[] GetByteArrayFromFileStream(FileStream fileStream)
        {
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
