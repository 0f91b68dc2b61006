// Stand-in for the maker's IxriNo.W3D chunk, objects database and surface effects models: plain
// in-memory models that a caller fills through their constructors, with only the members that
// the program reads. Nothing here parses a file.
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.W3D.Chunks
{
	public class ChunkedFile<TFactory>
	{
		public string Filename { get; }

		public IReadOnlyList<object> Children { get; }

		public ChunkedFile(string filename, IReadOnlyList<object> children)
		{
			this.Filename = filename;
			this.Children = children;
		}
	}

	public class MicroChunk
	{
		public int Id { get; }

		public MicroChunk(int id)
		{
			this.Id = id;
		}
	}

	public class StringMicroChunk : MicroChunk
	{
		public string Value { get; }

		public StringMicroChunk(int id, string value) : base(id)
		{
			this.Value = value;
		}
	}

	/// <summary>
	/// A chunk that holds micro chunks, such as a definition's variables.
	/// </summary>
	public class VariablesChunk
	{
		public IReadOnlyList<MicroChunk> MicroChunks { get; }

		public VariablesChunk(params MicroChunk[] microChunks)
		{
			this.MicroChunks = microChunks;
		}

		public MicroChunk FindMicroChunk(int id) => this.MicroChunks.FirstOrDefault(mc => mc.Id == id);

		public T FindMicroChunk<T>(int id) where T : MicroChunk => this.FindMicroChunk(id) as T;
	}
}

namespace IxriNo.W3D.Chunks.W3D
{
	public class W3DChunkFactory
	{
	}

	public class MeshChunk
	{
		public IReadOnlyList<string> TextureNames { get; }

		public MeshChunk(params string[] textureNames)
		{
			this.TextureNames = textureNames;
		}
	}

	public class EmitterChunk
	{
		public string Texture { get; }

		public EmitterChunk(string texture)
		{
			this.Texture = texture;
		}
	}

	public class SoundRenderObjChunk
	{
		public string Filename { get; }

		public SoundRenderObjChunk(string filename)
		{
			this.Filename = filename;
		}
	}

	public class AggregateChunk
	{
		public string ModelName { get; }

		public IReadOnlyList<string> SubObjectModelNames { get; }

		public AggregateChunk(string modelName, params string[] subObjectModelNames)
		{
			this.ModelName = modelName;
			this.SubObjectModelNames = subObjectModelNames;
		}
	}
}

namespace IxriNo.W3D.Chunks.DDB
{
	public class SubSystemFactory
	{
	}

	public class DefinitionChunk
	{
		public string DefinitionName { get; }

		public VariablesChunk Variables { get; }

		public DefinitionChunk(string definitionName, VariablesChunk variables)
		{
			this.DefinitionName = definitionName;
			this.Variables = variables;
		}
	}

	public class PersistedDataChunk
	{
		public IReadOnlyList<object> Children { get; }

		public PersistedDataChunk(params object[] children)
		{
			this.Children = children;
		}
	}

	public class WeaponVariablesChunk : VariablesChunk
	{
		public WeaponVariablesChunk(params MicroChunk[] microChunks) : base(microChunks)
		{
		}
	}

	public class WeaponVariables2Chunk : VariablesChunk
	{
		public WeaponVariables2Chunk(params MicroChunk[] microChunks) : base(microChunks)
		{
		}
	}

	public class WeaponDefinitionChunk : DefinitionChunk
	{
		public PersistedDataChunk PersistedData { get; }

		public WeaponDefinitionChunk(string definitionName, PersistedDataChunk persistedData) : base(definitionName, null)
		{
			this.PersistedData = persistedData;
		}
	}

	public class SoldierDefinitionChunk : DefinitionChunk
	{
		public DefinitionChunk DamagableGameObjectDefinition { get; }

		public DefinitionChunk PhysicalGameObjectDefinition { get; }

		public SoldierDefinitionChunk(string definitionName, VariablesChunk variables, DefinitionChunk damagableGameObjectDefinition, DefinitionChunk physicalGameObjectDefinition) : base(definitionName, variables)
		{
			this.DamagableGameObjectDefinition = damagableGameObjectDefinition;
			this.PhysicalGameObjectDefinition = physicalGameObjectDefinition;
		}
	}

	public class DefinitionSubSystem
	{
		public IReadOnlyList<WeaponDefinitionChunk> Weapons { get; }

		public IReadOnlyList<DefinitionChunk> AmmoDefinitions { get; }

		public IReadOnlyList<DefinitionChunk> ExplosionDefinitions { get; }

		public IReadOnlyList<DefinitionChunk> AudibleSounds { get; }

		public IReadOnlyList<SoldierDefinitionChunk> SoldierDefinitions { get; }

		public DefinitionSubSystem(IReadOnlyList<WeaponDefinitionChunk> weapons, IReadOnlyList<DefinitionChunk> ammoDefinitions, IReadOnlyList<DefinitionChunk> explosionDefinitions, IReadOnlyList<DefinitionChunk> audibleSounds, IReadOnlyList<SoldierDefinitionChunk> soldierDefinitions)
		{
			this.Weapons = weapons;
			this.AmmoDefinitions = ammoDefinitions;
			this.ExplosionDefinitions = explosionDefinitions;
			this.AudibleSounds = audibleSounds;
			this.SoldierDefinitions = soldierDefinitions;
		}
	}
}

namespace IxriNo.W3D.SurfaceEffects
{
	public class SurfaceEffectsModel
	{
		public IReadOnlyList<SurfaceType> SurfaceTypes { get; }

		public SurfaceEffectsModel(params SurfaceType[] surfaceTypes)
		{
			this.SurfaceTypes = surfaceTypes;
		}
	}

	public class SurfaceType
	{
		public IReadOnlyList<SurfaceHitter> Hitters { get; }

		public SurfaceType(params SurfaceHitter[] hitters)
		{
			this.Hitters = hitters;
		}
	}

	public class SurfaceHitter
	{
		public IReadOnlyList<string> Decals { get; }

		public IReadOnlyList<string> Emitters { get; }

		public SurfaceHitter(IReadOnlyList<string> decals, IReadOnlyList<string> emitters)
		{
			this.Decals = decals;
			this.Emitters = emitters;
		}
	}
}
