/*
 * Converts objects to and from JSON text through DataContractJsonSerializer, using UTF-8 both
 * ways. Serialization swallows errors and returns an empty string; deserialization lets them reach
 * the caller.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace TSALDIPriceUpload.Utils
{
    public class JsonHelper
    {
        /// <summary>
        /// 将相应的数据转换为具体实体的Json格式字符串
        /// </summary>
        public string DataConvertToJson<T>(T obj)
        {
            string result = string.Empty;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The serializer is built for the runtime type of obj, so a null obj throws
                    // here and the result stays empty.
                    DataContractJsonSerializer dataContract = new DataContractJsonSerializer(obj.GetType());
                    dataContract.WriteObject(stream, obj);
                    result = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception)
            {

            }
            return result;

        }

        /// <summary>
        ///将Json格式字符串转换为相应的实体
        /// </summary>
        public T JsonConvertToData<T>(string json)
        {
            // This instance only supplies the type for the serializer and is then dropped; T needs
            // a public parameterless constructor or this throws.
            T data = Activator.CreateInstance<T>();
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                DataContractJsonSerializer dataContract = new DataContractJsonSerializer(data.GetType());
                return (T)dataContract.ReadObject(stream);

            }
        }
    }
}
