/*
 * Writes, reads and deletes one binary PlayerData snapshot per slot, at
 * persistentDataPath/SaveData/<slot>.sav. A save serializes to a .tmp file first and then moves it
 * over the slot file. A load passes every type named in the file through a whitelist binder before
 * the formatter creates it. Each method logs and swallows its exceptions; LoadPlayer returns null
 * for a missing, empty or unreadable file.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class SaveSystem
{
    /// <summary>
    /// This flag is shared by every call to SavePlayer. A call made while it is set returns without
    /// saving.
    /// </summary>
    private static bool isSaving = false;

    public static void SavePlayer(string slotName)
    {
        if (isSaving) return;
        isSaving = true;

        try
        {
            // For example, slot "slot1" gives SaveData/slot1.sav, with SaveData/slot1.sav.tmp used
            // as the temporary file.
            string folder = Path.Combine(Application.persistentDataPath, "SaveData");
            string finalPath = Path.Combine(folder, slotName + ".sav");
            string tempPath = finalPath + ".tmp";

            // A file named "data" directly under persistentDataPath is deleted on every save
            // attempt.
            string oldPath = Path.Combine(Application.persistentDataPath, "data");
            if (File.Exists(oldPath))
            {
                File.Delete(oldPath);
                Debug.Log("Old wrong save file deleted: " + oldPath);
            }

            // The folder must exist before the temp stream is opened, or FileStream throws
            // DirectoryNotFoundException.
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            PlayerData data = new PlayerData();
            BinaryFormatter formatter = new BinaryFormatter();

            // FileMode.Create truncates any .tmp left by an earlier failed save. The using block
            // closes the stream before the file is moved.
            using (FileStream stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(stream, data);
                stream.Flush();
            }

            // File.Move throws when the destination exists, so the old slot file is deleted first.
            // Between the delete and the move, only the .tmp holds the save.
            if (File.Exists(finalPath))
                File.Delete(finalPath);

            File.Move(tempPath, finalPath);

            Debug.Log("SAVE OK → " + finalPath);
        }
        catch (System.Exception e)
        {
            Debug.LogError("SAVE FAILED → " + e.Message);
        }
        finally
        {
            // Clearing the flag in finally means an exception does not block later saves.
            isSaving = false;
        }
    }

    public static PlayerData LoadPlayer(string slotName)
    {
        try
        {
            string folder = Path.Combine(Application.persistentDataPath, "SaveData");
            string path = Path.Combine(folder, slotName + ".sav");

            if (!File.Exists(path))
            {
                Debug.LogWarning("No save file found.");
                return null;
            }

            FileInfo info = new FileInfo(path);
            // Only zero-length files are deleted. A truncated non-empty file reaches Deserialize,
            // fails into the catch and is left in place.
            if (info.Length == 0)
            {
                Debug.LogWarning("Corrupted save file. Deleting.");
                File.Delete(path);
                return null;
            }

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder runs for each type name the stream asks for, before the formatter
                // creates that type.
                formatter.Binder = new PlayerDataBinder();
                // The as cast yields null if the root object is another allowed type, such as one
                // of the nested records.
                PlayerData data = formatter.Deserialize(stream) as PlayerData;
                Debug.Log("LOAD OK");
                return data;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("LOAD FAILED → " + e.Message);
            return null;
        }
    }

    public static void EraseData(string slotName)
    {
        try
        {
            string folder = Path.Combine(Application.persistentDataPath, "SaveData");
            string path = Path.Combine(folder, slotName + ".sav");

            if (File.Exists(path))
            {
                File.Delete(path);
                Debug.Log("SAVE DELETED → " + path);
            }
            else
            {
                Debug.LogWarning("No save file to delete.");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("ERASE FAILED → " + e.Message);
        }
    }

    private sealed class PlayerDataBinder : SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType returns null for a name it cannot resolve. IsAllowedType rejects null,
            // so an unknown type also ends the load with a SerializationException.
            System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
            if (!IsAllowedType(type))
                throw new SerializationException("Unexpected type in save file: " + typeName);
            return type;
        }

        /// <summary>
        /// Checks arrays by their element type and generic types by each of their arguments. For
        /// example, Dictionary&lt;byte, List&lt;short&gt;&gt; passes the namespace check,
        /// Dictionary&lt;,&gt; is a known definition, byte is primitive, and List&lt;short&gt;
        /// passes the same way.
        /// </summary>
        private static bool IsAllowedType(System.Type type)
        {
            if (type == null) return false;
            if (type.IsArray) return IsAllowedType(type.GetElementType());
            if (type.IsPrimitive || type == typeof(string)) return true;
            // Only classes declared directly in PlayerData or DataWarsManager pass this check;
            // deeper nesting does not.
            if (type == typeof(PlayerData) || type.DeclaringType == typeof(PlayerData) || type.DeclaringType == typeof(PlayerData.DataWarsManager))
                return true;
            if (type.Namespace != "System.Collections.Generic") return false;

            if (type.IsGenericType)
            {
                System.Type definition = type.GetGenericTypeDefinition();
                bool knownCollection = definition == typeof(List<>) || definition == typeof(Dictionary<,>)
                    || definition == typeof(HashSet<>) || definition == typeof(KeyValuePair<,>);
                // Comparer types are accepted because Dictionary and HashSet serialize their
                // comparer alongside their items.
                if (!knownCollection && !definition.Name.Contains("EqualityComparer"))
                    return false;
                foreach (System.Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowedType(argument)) return false;
                }
                return true;
            }

            // Non-generic types from System.Collections.Generic pass only if their name contains
            // EqualityComparer.
            return type.Name.Contains("EqualityComparer");
        }
    }
}
