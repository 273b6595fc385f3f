using System.IO;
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
			using (MemoryStream memStream = new MemoryStream())
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(memStream, instance);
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
                        obj = formatter.Deserialize(fs) as object;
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

    }
}
