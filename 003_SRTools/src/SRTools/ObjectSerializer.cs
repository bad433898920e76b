/*
 * Writes one object to a file and reads it back, with each call opening the file only for its own
 * duration.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SRTools
{
    // Zapis i odczyt obiektów [Serializable] do pliku (BinaryFormatter)
    public class ObjectSerializer<T>
    {
        public void SaveSerializedObject(T obj, string path)
        {
            // FileMode.Create overwrites any existing file at path.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        public T GetSerializedObject(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // The cast throws InvalidCastException if the file holds an object of another
                // type.
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
