using System;
using System.Collections.Generic;
using System.Windows;

namespace dravevo
{
	/// <summary>
	/// Contains serialization methods.
	/// </summary>
	public class Serialization
	{
		/// <summary>
		/// Serialize object.
		/// If the file cannot be stored (file is locked), it will try repeatedly after 10 ms, 100 times (1sec).
		/// If the file cannot be stored even after 100 attempts, no more attempts will be made.
		/// </summary>
		/// <param name="dstFilepath">File path</param>
		/// <param name="obj">Object to serialize</param>
		public static void SerializeObject(string dstFilepath, object obj)
		{
			string errMsg = "";
			for (int i = 0; i < 100; i++)
			{
				if (_SerializeObject(dstFilepath, obj, out errMsg)) return;
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Serialize object.
		/// If no error has occurred, it returns true.
		/// </summary>
		/// <param name="dstFilepath">File path</param>
		/// <param name="obj">Object to serialize</param>
		/// <param name="errMsg">Error message</param>
		/// <returns>Returns if serialization was successfull</returns>
		private static bool _SerializeObject(string dstFilepath, object obj, out string errMsg)
		{
			// Create folder if doesn't exist
			try
			{
				string directory = System.IO.Path.GetDirectoryName(dstFilepath);
				if (!System.IO.Directory.Exists(directory))
					System.IO.Directory.CreateDirectory(directory);

				// Serialize object
				System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				System.IO.Stream stream = new System.IO.FileStream(dstFilepath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
				formatter.Serialize(stream, obj);

				// Close stream
				stream.Close();

				// All is OK
				errMsg = "";
				return true;
			}
			catch (Exception e)
			{
				errMsg = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Deserialize object.
		/// </summary>
		/// <typeparam name="T">Object type</typeparam>
		/// <param name="filepath">File path</param>
		/// <returns>Return deserialized file</returns>
		public static T DeserializeObject<T>(string filepath)
		{
			var readObject = new object();

			// Serialize object; the binder lets the file make only the types a settings file holds
			System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = new SettingsBinder() };
			System.IO.Stream stream = new System.IO.FileStream(filepath, System.IO.FileMode.Open,
				System.IO.FileAccess.Read, System.IO.FileShare.Read);
			try
			{
				readObject = (T)formatter.Deserialize(stream);

				// Close stream
				stream.Close();
			}
			catch
			{
				// Close stream
				stream.Close();

				// Invalid file format
				return default(T);
			}

			return (T)readObject;
		}

		/// <summary>
		/// Types a settings file may hold: the types of this library, enums, primitives, strings,
		/// dates, arrays and generic collections of these, and text encodings. Any other type
		/// stops the deserialization.
		/// </summary>
		private class SettingsBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || !IsSettingsType(type))
					throw new System.Runtime.Serialization.SerializationException("Type not allowed in a settings file: " + typeName);
				return type;
			}

			private static bool IsSettingsType(Type type)
			{
				if (type.IsArray) return IsSettingsType(type.GetElementType());
				if (type.IsEnum || type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)) return true;
				bool generic = type.IsGenericType && Array.TrueForAll(type.GetGenericArguments(), IsSettingsType);
				if (type.Assembly == typeof(Serialization).Assembly) return !type.IsGenericType || generic;
				if (type.Assembly != typeof(object).Assembly) return false;
				return type.Namespace == "System.Text" || (generic && (type.Namespace == "System.Collections.Generic" || type.GetGenericTypeDefinition() == typeof(Nullable<>)));
			}
		}

		/// <summary>
		/// Get Filename from link settings number.
		/// Example: Prefix = Settings, filename = Settings018
		/// </summary>
		/// <param name="mainData">Mainform function class</param>
		/// <param name="prefix">Prefix to link settings number</param>
		/// <returns>Filename</returns>
		public static string GetFilename(MainData mainData, string prefix)
		{
			// Get temp directory
			string tmpDir = System.IO.Path.Combine(mainData.mainDirectoryPath,
					mainData.LSTempFolder);

			// Get files from temp directory
			string[] files = System.IO.Directory.GetFiles(tmpDir);

			// Get last file index
			int lastFileIndex = 0;
			foreach (var file in files)
			{
				int number = 0;
				string filename = System.IO.Path.GetFileNameWithoutExtension(file);
				if (filename.Length > prefix.Length)
					if (int.TryParse(filename.Remove(0, prefix.Length), out number))
						if (number >= lastFileIndex)
							lastFileIndex = number + 1;
			}

			// Create filename with new index
			if (lastFileIndex < 10)
				return prefix + "00" + lastFileIndex.ToString() + ".cfg"; 
			else if (lastFileIndex < 100)
				return prefix + "0" + lastFileIndex.ToString() + ".cfg"; 
			else
				return prefix + lastFileIndex.ToString() + ".cfg"; 
		}

		/// <summary>
		/// Get files order by connection id.
		/// </summary>
		/// <param name="directory"></param>
		/// <returns></returns>
		public static string[] GetFilesOrderById(string directory)
		{
			// Directory doesn't exist...
			if (!System.IO.Directory.Exists(directory))
				return new string[0];

			// Get files from directory
			string[] files = System.IO.Directory.GetFiles(directory);
			if (files.Length == 0)
				return new string[0];

			// Get file list in specific connection order id
			List<string> fileList_unsorted = new List<string>();
			int maxId = -1;
			foreach (var file in files)
			{
				// Check connection order id
				string filename = System.IO.Path.GetFileNameWithoutExtension(file);
				if (filename.Length > 3)
				{
					int id = -1;												// Default connection id
					if (int.TryParse(filename.Remove(0, 3), out id))
					{
						// Add connection to unsorted list
						fileList_unsorted.Add(file);

						// Max id
						if (id > maxId) maxId = id;
					}
				}
			}

			// No files with ids
			if (maxId == -1)
				return new string[0];

			// Create list
			List<string> fileList_sorted = new List<string>();

			// Check every id
			for (int id = 0; id <= maxId; id++)
			{
				// Check every file
				foreach (var file in fileList_unsorted)
				{
					// Check connection order id
					string filename = System.IO.Path.GetFileNameWithoutExtension(file);
					int tmpId = int.Parse(filename.Remove(0, 3));
					if (tmpId == id)
					{
						// Connection with right id was found -> add connection to sorted list
						fileList_sorted.Add(file);
					}
				}
			}

			return fileList_sorted.ToArray();
		}

		/// <summary>
		/// Copy object data.
		/// </summary>
		/// <typeparam name="T">Object type</typeparam>
		/// <param name="obj">Object to copy</param>
		/// <returns>Return copied object</returns>
		public static T CopyObject<T>(object obj)
		{
			try
			{
				// Serialize object
				System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

				// Create memory stream
				System.IO.Stream stream = new System.IO.MemoryStream();

				// Serialize obj in memory stream
				formatter.Serialize(stream, obj);

				// Rewind memort stream postion
				stream.Seek(0, System.IO.SeekOrigin.Begin);

				// Deserialize and return object
				return (T)formatter.Deserialize(stream);
			}
			catch (Exception)
			{
				return default(T);
			}
		}

		/// <summary>
		/// Compare objects data.
		/// </summary>
		/// <param name="obj1">Object 1</param>
		/// <param name="obj2">Object 2</param>
		/// <returns>Return true if objects are the same, otherwise false</returns>
		public static bool CompareObjects(object obj1, object obj2)
		{
			try
			{
				// Check null
				if (obj1 == null && obj2 == null) return true;
				if (obj1 == null || obj2 == null) return false;

				// Serialize object
				System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

				// Create memory stream
				System.IO.Stream stream1 = new System.IO.MemoryStream();
				System.IO.Stream stream2 = new System.IO.MemoryStream();

				// Serialize obj in memory stream
				formatter.Serialize(stream1, obj1);
				formatter.Serialize(stream2, obj2);

				// Compare streams
				return CompareStreams(stream1, stream2);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				return false;
			}
		}

		private static bool CompareStreams(System.IO.Stream a, System.IO.Stream b)
		{
			if (a == null && b == null) return true;
			if (a == null || b == null) return false;
			if (a.Length != b.Length) return false;

			// Rewind memort stream postion
			a.Seek(0, System.IO.SeekOrigin.Begin);
			b.Seek(0, System.IO.SeekOrigin.Begin);

			for (int i = 0; i < a.Length; i++)
			{
				if (a.CanRead != b.CanRead) return false;
				if (a.CanRead && b.CanRead)
				{
					int byteA = a.ReadByte();
					int byteB = b.ReadByte();

					if (byteA.CompareTo(byteB) != 0)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Serialize object to XLM in Unicode coding.
		/// </summary>
		/// <typeparam name="T">Used type format</typeparam>
		/// <param name="dstFilepath">File path</param>
		/// <param name="obj">Object to serialize</param>
		public static void SerializeToXmlUnicode<T>(string dstFilepath, object obj)
		{
			// Create xml serializer
			var xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(T));
			
			// Serialize to file
			using (System.IO.TextWriter writer = new System.IO.StreamWriter(dstFilepath, false,
				System.Text.Encoding.Unicode))
			{
				xmlSer.Serialize(writer, obj);
			}
		}

		/// <summary>
		/// Serialize object to XLM in chosen coding.
		/// </summary>
		/// <typeparam name="T">Used type format</typeparam>
		/// <param name="dstFilepath">File path</param>
		/// <param name="obj">Object to serialize</param>
		/// <param name="encoding">Coding</param>
		public static void SerializeToXml<T>(string dstFilepath, object obj, System.Text.Encoding encoding)
		{
			// Create xml serializer
			var xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(T));

			// Serialize to file
			using (System.IO.TextWriter writer = new System.IO.StreamWriter(dstFilepath, false,
				encoding))
			{
				xmlSer.Serialize(writer, obj);
			}
		}

		/// <summary>
		/// Deserialize object to XML in Unicode coding.
		/// </summary>
		/// <typeparam name="T">Used type format</typeparam>
		/// <param name="srcFilepath">File path</param>
		/// <returns>Retrun deserialized object</returns>
		public static T DeSerializeFromXmlUnicode<T>(string srcFilepath)
		{
			var readObject = new object();

			// Create xml serializer
			var xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(T));

			// Serialize object
			System.IO.TextReader reader = new System.IO.StreamReader(srcFilepath, System.Text.Encoding.Unicode);
			try
			{
				readObject = xmlSer.Deserialize(reader);

				// Close stream
				reader.Close();
			}
			catch
			{
				// Close stream
				reader.Close();

				// Invalid file format
				return default(T);
			}

			return (T)readObject;
		}

		/// <summary>
		/// Deserialize object to XML in ASCII coding.
		/// </summary>
		/// <typeparam name="T">Used type format</typeparam>
		/// <param name="srcFilepath">File path</param>
		/// <returns>Retrun deserialized object</returns>
		public static T DeSerializeFromXml<T>(string srcFilepath)
		{
			var readObject = new object();

			// Create xml serializer
			var xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(T));

			// Serialize object
			System.IO.TextReader reader = new System.IO.StreamReader(srcFilepath);
			try
			{
				readObject = xmlSer.Deserialize(reader);

				// Close stream
				reader.Close();
			}
			catch
			{
				// Close stream
				reader.Close();

				// Invalid file format
				return default(T);
			}

			return (T)readObject;
		}
	}
}
