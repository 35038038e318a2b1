using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// What the game saves: the city and the figures of its panel.
/// </summary>
[Serializable]
public class SavedCity {
	public engine.City city;
	public CityStats stats;
}

/// <summary>
/// Files, serialisation and sharing for the game. The save is GZip-compressed; the bundled
/// StartingCity is the same data uncompressed.
/// </summary>
public class StorageManager {
	public static readonly StorageManager fsm = new StorageManager();

	public bool FileExists(string path) {
		return File.Exists(path);
	}

	public void FileDelete(string path) {
		File.Delete(path);
	}

	public Stream FileCreate(string path) {
		return File.Create(path);
	}

	public Stream FileOpen(string path) {
		return File.OpenRead(path);
	}

	public void serialize<T>(T data, Stream stream) {
		using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress, true)) {
			new BinaryFormatter().Serialize(zip, data);
		}
	}

	public T deserialize<T>(Stream stream, bool compressed) {
		if (compressed) {
			using (GZipStream zip = new GZipStream(stream, CompressionMode.Decompress, true)) {
				return (T) new BinaryFormatter().Deserialize(zip);
			}
		}
		return (T) new BinaryFormatter().Deserialize(stream);
	}

	// the platform's share sheet is a device service: the text goes out as a mail link
	public void share(int tech, int population) {
		string text = String.Format("My city has {0} people and a tech level of {1}.", population, tech);
		Application.OpenURL("mailto:?subject=" + WWW.EscapeURL("My city") + "&body=" + WWW.EscapeURL(text));
	}
}
