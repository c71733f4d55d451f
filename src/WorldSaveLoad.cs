using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

/// <summary>
/// Reads world files: JSON of a WorldSaveData, fields by name and enums by name.
/// </summary>
public static class WorldSaveLoad
{
	static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions {
		IncludeFields = true,
		Converters = { new JsonStringEnumConverter() }
	};

	/// <summary>
	/// Reads folder + fileName; a relative path missing from the working directory is looked up
	/// beside the program, where the build copies Assets/Resources. Null when it can't be read.
	/// Both flags are false at every call and change nothing here.
	/// </summary>
	public static WorldSaveData LoadFromFile(string fileName, bool fromCloud, string folder, bool editing)
	{
		string path = folder + fileName;
		if (!File.Exists(path))
		{
			path = Path.Combine(AppContext.BaseDirectory, path);
		}

		try
		{
			return JsonSerializer.Deserialize<WorldSaveData>(File.ReadAllText(path), sOptions);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Couldn't read world file " + path + ": " + e.Message);
			return null;
		}
	}

	public static void PostLoadWorldDef(WorldDefinition def, bool editing)
	{
		def.SortSpawnables();
	}

	/// <summary>
	/// A world scene would hand its objects to the definition here; there are no scene objects.
	/// </summary>
	public static WorldDefinition PostLoadWorldScene(WorldDefinition def)
	{
		def.SortSpawnables();
		return def;
	}
}
